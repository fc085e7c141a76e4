namespace Meltaren.AgbaraVOIP.Model
{
    /// <summary>An account of the REST API; AccountRepository hands out empty ones.</summary>
    public class Account
    {
    }
}
