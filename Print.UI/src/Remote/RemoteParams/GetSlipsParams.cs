/*
 * Parameters for a slips request; RemoteServiceImpl sends only OfficeId and Timestamp from them,
 * with the session from AppConfig.
 */
namespace Print.UI.Services.Remote.RemoteParams
{
    public sealed class GetSlipsParams : AuthorizableRemoteParams
    {
        public GetSlipsParams(int accountId, string password, int officeId, ulong timestamp) :
            base(accountId, password, officeId)
        {
            Timestamp = timestamp;
        }

        public ulong Timestamp { get; private set; }
    }
}
