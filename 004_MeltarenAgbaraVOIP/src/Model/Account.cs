namespace Meltaren.AgbaraVOIP.Model
{
    /// <summary>An account of the REST API; AccountRepository hands one out to the configured credentials only.</summary>
    public class Account
    {
    }
}
