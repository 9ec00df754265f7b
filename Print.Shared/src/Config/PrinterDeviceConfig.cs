/*
 * Holds one printer's saved settings, listed in AppConfigImpl.PrinterDevices and looked up by Id.
 * The empty constructor lets XmlSerializer build it.
 */
namespace Print.Shared.Config
{
    /// <summary>
    /// Saved driver settings of one printer.
    /// </summary>
    public sealed class PrinterDeviceConfig
    {
        public PrinterDeviceConfig()
        {
        }

        public PrinterDeviceConfig(string id, string name, byte[] data)
        {
            Id = id;
            Name = name;
            Data = data;
        }

        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// XmlSerializer writes this array as base64 text.
        /// </summary>
        public byte[] Data { get; set; }
    }
}
