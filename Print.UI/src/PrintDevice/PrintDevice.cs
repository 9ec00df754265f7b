/*
 * Wraps one installed printer, identified by its name and by an Id computed from that name, and
 * keeps one PrinterSettings object bound to it. Saved configurations carry the printer's raw
 * DEVMODE bytes in PrinterDeviceConfig.Data. ApplyConfig loads such bytes into the settings.
 * ShowSettings opens the driver's settings window seeded with them and writes the resulting bytes
 * back into the config. Both paths ask DocumentProperties for the driver's DEVMODE size, reuse
 * stored bytes only when their length matches it, and change the same mPrintSettings instance.
 */
namespace Print.UI.Services.PrintDevice
{
    using System;
    using System.Drawing.Printing;
    using System.Runtime.InteropServices;
    using Print.Shared.Common.Generics;
    using Print.Shared.Common.Security;
    using Print.Shared.Config;
    using Print.Shared.Native;
    using Print.Shared.Log;

    public sealed class PrintDevice
    {
        #region Fields

        /// <summary>
        /// Bound to Name in the constructor; ApplyConfig returns this same instance and
        /// ShowSettings updates it, so all callers share one object per device.
        /// </summary>
        private PrinterSettings mPrintSettings;

        #endregion // Fields

        public PrintDevice(string name)
        {
            // The Id depends on the name alone, so the same printer name gives the same Id each
            // time a device is created.
            Id   = Hash.GetMD5Hash(name);
            Name = name;

            mPrintSettings = new PrinterSettings();
            mPrintSettings.PrinterName = Name;
        }

        public PrinterDeviceConfig GenerateConfig()
        {
            // Data starts empty, which setupPrinterSettings rejects as too short and
            // showPrinterSettings does not copy, so the printer's current settings stay in effect.
            var settings = new PrinterDeviceConfig(Id, Name, new byte[0]);
            return settings;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        #region Private

        /// <summary>
        /// Loads a stored DEVMODE blob only when it matches the driver: its length must equal the
        /// size DocumentProperties reports, and its own dmSize plus dmDriverExtra must equal that
        /// size too. For example, with a reported size of 1200, a 1200-byte blob whose header gives
        /// 220 + 980 is applied, while a 1100-byte blob leaves the settings unchanged.
        /// </summary>
        private void setupPrinterSettings(IntPtr handle, byte[] config, PrinterSettings settings)
        {
            // A blob shorter than DEVMODE can't hold the header read below, so it is skipped; this
            // covers the empty Data of a fresh config.
            if (config.Length < Marshal.SizeOf(typeof(WinSpool.DEVMODE)))
                return;

            // The array is pinned only long enough to read the header fields out of it.
            var pin = GCHandle.Alloc(config, GCHandleType.Pinned);
            var devMode = (WinSpool.DEVMODE)Marshal.PtrToStructure(pin.AddrOfPinnedObject(), typeof(WinSpool.DEVMODE));
            pin.Free();
            // A global handle holding the current settings' DEVMODE; it is locked for a writable
            // pointer and is unlocked and freed on both exits below.
            var devModeHandle = settings.GetHdevmode(settings.DefaultPageSettings);
            var devModePtr = Kernel32.GlobalLock(devModeHandle);
            // With no output buffer, this call returns the number of bytes the driver's full
            // DEVMODE needs, driver-private data included.
            int sz = WinSpool.DocumentProperties(handle, IntPtr.Zero, settings.PrinterName, IntPtr.Zero, IntPtr.Zero, 0);
            if (config.Length != sz || devMode.dmSize + devMode.dmDriverExtra != sz)
            {
                Kernel32.GlobalUnlock(devModeHandle);
                Kernel32.GlobalFree(devModeHandle);
                return;
            }

            // The locked buffer is overwritten with the stored bytes and handed to the driver as
            // input, then loaded into both the printer settings and the default page settings.
            Marshal.Copy(config, 0, devModePtr, config.Length);
            WinSpool.DocumentProperties(handle, IntPtr.Zero, settings.PrinterName, IntPtr.Zero, devModePtr, 1);
            settings.SetHdevmode(devModePtr);
            settings.DefaultPageSettings.SetHdevmode(devModePtr);
            Kernel32.GlobalUnlock(devModeHandle);
            Kernel32.GlobalFree(devModeHandle);
        }

        #endregion // Private

        public PrinterSettings ApplyConfig(IntPtr handle, PrinterDeviceConfig config)
        {
            setupPrinterSettings(handle, config.Data, mPrintSettings);
            return mPrintSettings;
        }

        /// <summary>
        /// Returns true once config.Data holds the bytes from the settings window, or the bytes it
        /// had if the window was not confirmed; returns false, with a log entry, when the settings
        /// are invalid or anything throws.
        /// </summary>
        public bool ShowSettings(IntPtr handle, PrinterDeviceConfig config)
        {
            Logger.Instance.Info("Show settings for printer", Name, "id", Id);
            try
            {
                var newData = new byte[0];
                // A null config is replaced by a local one with empty Data, so the window still
                // opens with the printer's current settings.
                if (config == null)
                {
                    Logger.Instance.Info("Print device config is null, use default");
                    config = new PrinterDeviceConfig(Id, Name, newData);
                }

                // Settings that aren't valid are never shown; the config's Data is cleared
                // instead.
                if (!mPrintSettings.IsValid)
                {
                    Logger.Instance.Warn("Print settings is not valid!");
                    config.Data = newData;
                    return false;
                }

                Logger.Instance.Info("Prepare for showing of native settings window");
                var printSettings = showPrinterSettings(handle, config.Data, ref mPrintSettings);
                Logger.Instance.Info("Done");
                config.Data = printSettings;
                Logger.Instance.Info("Config has been updated");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Warn("Failed to show settings for printer", Id, ":", Name, "exception", ex);
                return false;
            }
        }

        // ref: http://www.codeproject.com/Articles/18536/Store-and-Restore-PrinterSettings-and-PageSettings
        private byte[] showPrinterSettings(IntPtr handle, byte[] config, ref PrinterSettings settings)
        {
            var devModeHandle = settings.GetHdevmode(settings.DefaultPageSettings);
            var devModePtr = Kernel32.GlobalLock(devModeHandle);
            var sz = WinSpool.DocumentProperties(handle, IntPtr.Zero, settings.PrinterName, IntPtr.Zero, IntPtr.Zero, 0);
            var info = Marshal.AllocHGlobal(sz);
            // Stored bytes seed the window only when their length equals sz; otherwise the current
            // settings' DEVMODE is used as is.
            if (config != null && config.Length == sz)
            {
                Marshal.Copy(config, 0, devModePtr, config.Length);
            }

            // Only an IDOK result copies the output buffer into a new array and loads it into the
            // settings; any other result leaves the settings alone and returns the array that was
            // passed in.
            if (WinSpool.DocumentProperties(handle, IntPtr.Zero, settings.PrinterName, info, devModePtr, 14) == WinSpool.IDOK)
            {
                config = new byte[sz];
                Marshal.Copy(info, config, 0, sz);
                settings.SetHdevmode(info);
                settings.DefaultPageSettings.SetHdevmode(info);
            }
            Kernel32.GlobalUnlock(devModeHandle);
            Kernel32.GlobalFree(devModeHandle);
            Marshal.FreeHGlobal(info);
            return config;
        }
    }
}
