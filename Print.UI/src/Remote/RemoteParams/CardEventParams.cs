/*
 * Parameters for posting a card event: the inherited authorization values plus the insertion flag
 * and raw card data, all passed to PushCardEvent.
 */
namespace Print.UI.Services.Remote.RemoteParams
{
    public sealed class CardEventParams : AuthorizableRemoteParams
    {
        public CardEventParams(int accountId, string password, int officeId, bool isInserted, byte[] data) : 
            base(accountId, password, officeId)
        {
            IsInserted = isInserted;
            Data = data;
        }

        public bool IsInserted { get; private set; }

        public byte[] Data { get; private set; }
    }
}
