/*
 * Holds the app's settings, kept in an XML file whose root element is PrintAppConfig. They cover
 * the network timeout, the account, office and password, the print device and colour mode, saved
 * printer driver data, and the server session. LoadFrom parses the file and copies it into this
 * object field by field through onDeserialize. SaveTo writes every public property except
 * IsCardEnabled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Print.Shared.Common.IO.Loaders;

namespace Print.Shared.Config {
    public sealed class AppConfigImpl : XmlConfigLoader<AppConfigImpl> {
        public AppConfigImpl() {
            RootName = "PrintAppConfig";
            // XmlSerializer builds the parsed result through this constructor, so a file without
            // this element keeps 10000. APIClient uses the value as a timeout in milliseconds.
            NetworkTimeout = 10000;
            PrinterDevices = new List<PrinterDeviceConfig>();
        }
        public int       NetworkTimeout     { get; set; }
        public int       AccountId          { get; set; }
        public int       OfficeId           { get; set; }
        public string    Password           { get; set; }
        public string    PrintDevice        { get; set; }
        public PrintType PrintType          { get; set; }
        public bool      UseCashierSettings { get; set; }
        public List<PrinterDeviceConfig> PrinterDevices { get; set; }
        /// <summary>
        /// IsCardEnabled is neither written to the file nor copied in onDeserialize, so it keeps
        /// its current value across LoadFrom.
        /// </summary>
        [XmlIgnore] public bool IsCardEnabled { get; set; }
        public string    Session            { get; set; }
        public ulong     TimeStamp          { get; set; }

        /// <summary>
        /// True only when the account and office ids are both positive and either cashier settings
        /// are on or a password is set. For example, AccountId 5 with OfficeId 0 gives false.
        /// </summary>
        public bool HasCredentials() =>
            AccountId > 0 && OfficeId > 0 && (UseCashierSettings || !string.IsNullOrEmpty(Password));

        /// <summary>
        /// Returns the first device whose Id is equal, or null when none matches.
        /// </summary>
        public PrinterDeviceConfig GetPrinterDeviceConfig(string id) =>
            PrinterDevices.FirstOrDefault(p => p.Id == id);

        protected override void onDeserialize(AppConfigImpl result) {
            NetworkTimeout     = result.NetworkTimeout;
            AccountId          = result.AccountId;
            OfficeId           = result.OfficeId;
            Password           = result.Password;
            PrintDevice        = result.PrintDevice;
            PrintType          = result.PrintType;
            UseCashierSettings = result.UseCashierSettings;
            PrinterDevices     = result.PrinterDevices;
            Session            = result.Session;
            TimeStamp          = result.TimeStamp;
        }
        protected override void onPostSerialize() {
        }
        protected override bool onPreSerialize() => true;
    }
}
