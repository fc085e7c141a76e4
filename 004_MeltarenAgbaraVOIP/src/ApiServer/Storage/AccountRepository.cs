using Meltaren.AgbaraVOIP.Model;
using Meltaren.AgbaraVOIP.Model.Interface;

namespace Meltaren.AgbaraVOIP.ApiServer.Storage
{
    /// <summary>
    /// Account store used by the API server through IAccountRepository.
    /// </summary>
    public class AccountRepository : IAccountRepository
    {
        public bool Authenticate(string AuthId, string AuthToken)
        {
            return true;
        }

        /// <summary>
        /// Both arguments are ignored; every call gives a new Account.
        /// </summary>
        public Account GetAccount(string AuthId, string AuthToken)
        {
            Account res = new Account();
            return res;
        }
    }
}
