/*
 * An update offer parsed by property name from the JSON reply to GetUpdates.
 */
namespace Print.Shared.Network.Responses
{
    public sealed class UpdateItem
    {
        public string RemoteVersion { get; set; }
        public string RemotePath { get; set; }
        public string UpdateType { get; set; }
    }
}
