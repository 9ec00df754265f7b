namespace Print.UI.Services.AuthDevice.Scanners.Extensions
{
    /// <summary>
    /// How an RFID reader is reached: through PC/SC or through the ZReader library on a serial port.
    /// </summary>
    public enum RFIDReaderType
    {
        SCard,
        ZReader
    }
}
