/*
 * Client of the print server's HTTP API. Each call builds an anonymous object, sends it as a JSON
 * POST to an address from DevConfig, and parses the reply into the callback's type. post returns
 * false and skips the callback on any failure in sending, receiving or parsing; otherwise the
 * callback runs on the calling thread. Login and GetSlips take their timeout from the caller,
 * while the card and update calls use AppConfig's NetworkTimeout. GetUpdatesData instead downloads
 * a file and reports progress.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Print.Shared.Config;
using Print.Shared.Log;
using Print.Shared.Network.Responses;

namespace Print.Shared.Network.Client
{
    /// <summary>
    /// Calls of the print server: JSON over HTTP POST to the DevConfig addresses. Each returns false when
    /// the request could not be made or answered; otherwise it hands the server's answer to the callback.
    /// </summary>
    public sealed class APIClient
    {
        public bool Login(string uuid, int timeout, Action<LoginResponse> callback)
        {
            // Sends method "login" with only the uuid. The other overload sends account, office
            // and password under the same method name.
            return post(DevConfig.Instance.Default.ProtoApiUrl, new { Method = "login", Uuid = uuid }, timeout, callback);
        }

        public bool Login(int accountId, int officeId, string password, int timeout, Action<LoginResponse> callback)
        {
            return post(DevConfig.Instance.Default.ProtoApiUrl,
                        new { Method = "login", AccountId = accountId, OfficeId = officeId, Password = password },
                        timeout, callback);
        }

        public bool GetSlips(int officeId, ulong timestamp, string session, int timeout, Action<SlipsResponse> callback)
        {
            return post(DevConfig.Instance.Default.ProtoApiUrl,
                        new { Method = "slips", OfficeId = officeId, TimeStamp = timestamp, Session = session },
                        timeout, callback);
        }

        public bool PushCardEvent(bool isInserted, byte[] data, int accountId, string password, int officeId, Action<bool> callback)
        {
            var config = DevConfig.Instance.Default;
            // Whether the card was inserted picks the address: CardInApiUrl if so, CardOutApiUrl
            // if not. Json.NET sends data as base64, and the callback gets the reply parsed as a
            // JSON boolean.
            return post(isInserted ? config.CardInApiUrl : config.CardOutApiUrl,
                        new { AccountId = accountId, Password = password, OfficeId = officeId, Data = data },
                        AppConfig.Instance.Default.NetworkTimeout, callback);
        }

        /// <summary>
        /// The callback gets null when the server has no update for this version.
        /// </summary>
        public bool GetUpdates(string language, string appName, string version, int accountId, Action<UpdateItem> callback)
        {
            return post(DevConfig.Instance.Default.UpdateApiUrl,
                        new { Language = language, AppName = appName, Version = version, AccountId = accountId },
                        AppConfig.Instance.Default.NetworkTimeout, callback);
        }

        /// <summary>
        /// Streams the file at remotePath to localPath in 8 KB chunks, updating percents after each
        /// chunk. On success percents ends at 100; on failure it stays where it stopped.
        /// </summary>
        public bool GetUpdatesData(string remotePath, string localPath, ref double percents)
        {
            percents = 0;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(remotePath);
                request.Timeout = request.ReadWriteTimeout = AppConfig.Instance.Default.NetworkTimeout;
                using (var response = request.GetResponse())
                using (var input = response.GetResponseStream())
                using (var output = File.Create(localPath))
                {
                    var buffer = new byte[8192];
                    long total = 0;
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        total += read;
                        // When the length is unknown (ContentLength -1), percents stays 0 until
                        // the end. For example, 4096 of 16384 bytes gives 25.
                        if (response.ContentLength > 0)
                            percents = Math.Min(100.0, total * 100.0 / response.ContentLength);
                    }
                }
                percents = 100;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Warn("Failed to download", remotePath, ex.Message);
                return false;
            }
        }

        private static bool post<T>(string url, object body, int timeout, Action<T> callback)
        {
            T answer;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json";
                // The timeout covers both waiting for the response and each read or write on the
                // streams.
                request.Timeout = request.ReadWriteTimeout = timeout;
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                using (var stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
                // An error status makes GetResponse throw, so it is logged and returns false like
                // a network error.
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    answer = JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                Logger.Instance.Warn("Request failed", url, ex.Message);
                return false;
            }
            // The callback runs outside the try, so an exception it throws reaches the caller
            // instead of being logged as a failed request. A reply of JSON null passes null.
            callback(answer);
            return true;
        }
    }
}
