/*
 * Holds the account id, password and office id that authorize a remote call; a derived constructor
 * sets them once and they can't change afterward.
 */
namespace Print.UI.Services.Remote.RemoteParams
{
    public abstract class AuthorizableRemoteParams
    {
        protected AuthorizableRemoteParams(int accountId, string password, int officeId)
        {
            AccountId = accountId;
            Password = password;
            OfficeId = officeId;
        }

        public int AccountId { get; private set; }

        public string Password { get; private set; }

        public int OfficeId { get; private set; }
    }
}
