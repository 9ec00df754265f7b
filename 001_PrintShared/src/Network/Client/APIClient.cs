using System;
using Print.Shared.Network.Responses;

namespace Print.Shared.Network.Client
{
    /// <summary>
    /// Calls of the print server. Each returns false when the request could not be made or answered.
    /// </summary>
    public sealed class APIClient
    {
        public bool Login(string uuid, int timeout, Action<LoginResponse> callback)
        {
            return false;
        }

        public bool Login(int accountId, int officeId, string password, int timeout, Action<LoginResponse> callback)
        {
            return false;
        }

        public bool GetSlips(int officeId, ulong timestamp, string session, int timeout, Action<SlipsResponse> callback)
        {
            return false;
        }

        public bool PushCardEvent(bool isInserted, byte[] data, int accountId, string password, int officeId, Action<bool> callback)
        {
            return false;
        }

        public bool GetUpdates(string language, string appName, string version, int accountId, Action<UpdateItem> callback)
        {
            return false;
        }

        public bool GetUpdatesData(string remotePath, string localPath, ref double percents)
        {
            return false;
        }
    }
}
