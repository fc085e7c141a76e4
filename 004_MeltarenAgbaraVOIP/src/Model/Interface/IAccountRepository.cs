namespace Meltaren.AgbaraVOIP.Model.Interface
{
    public interface IAccountRepository
    {
        bool Authenticate(string AuthId, string AuthToken);
        Account GetAccount(string AuthId, string AuthToken);
    }
}
