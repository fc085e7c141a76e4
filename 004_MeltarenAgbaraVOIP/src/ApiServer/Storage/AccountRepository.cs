/*
 * Accepts an AuthId and AuthToken only when they equal the Rest_AuthId and Rest_AuthToken
 * application settings, and then returns a new Account.
 */
using System.Configuration;
using Meltaren.AgbaraVOIP.Model;
using Meltaren.AgbaraVOIP.Model.Interface;

namespace Meltaren.AgbaraVOIP.ApiServer.Storage
{
    /// <summary>The account is the one of the Rest_AuthId and Rest_AuthToken settings; with none set, no caller is one.</summary>
    public class AccountRepository : IAccountRepository
    {
        public bool Authenticate(string AuthId, string AuthToken)
        {
            var settings = ConfigurationManager.AppSettings;
            // A null or empty AuthId fails at once, so an unset Rest_AuthId can't be matched by a
            // missing id.
            return !string.IsNullOrEmpty(AuthId) && AuthId == settings["Rest_AuthId"] && AuthToken == settings["Rest_AuthToken"];
        }

        public Account GetAccount(string AuthId, string AuthToken)
        {
            Account res = Authenticate(AuthId, AuthToken) ? new Account() : null;
            return res;
        }
    }
}
