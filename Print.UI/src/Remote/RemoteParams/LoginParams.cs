/*
 * Login credentials plus WithDelay, which makes RemoteServiceImpl.Login wait ten seconds on the
 * pool thread before sending.
 */
namespace Print.UI.Services.Remote.RemoteParams
{
    public sealed class LoginParams : AuthorizableRemoteParams
    {
        public LoginParams(int accountId, string password, int officeId, bool withDelay) :
            base(accountId, password, officeId)
        {
            WithDelay = withDelay;
        }

        public bool WithDelay { get; private set; }
    }
}
