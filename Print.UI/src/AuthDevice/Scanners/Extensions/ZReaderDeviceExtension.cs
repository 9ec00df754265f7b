/*
 * Tracks a serial-port RFID reader through the ZRIntf native API and turns its card reports into
 * insert and removal events. Connect builds the notification settings that point at RdNotifyProc,
 * opens the port through connectImpl and starts a one-second timer. Each tick either probes the
 * open reader and closes it on a hard error, or retries opening it and feeds any card it finds
 * into RdNotifyProc as if the device had sent it. RdNotifyProc keeps mLastInserted and mLastCode,
 * which the timer also reads and clears on a lost reader, so a removal is only reported after an insert.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Print.Shared.Common.Generics;
using Print.Shared.Threading;
using Print.UI.Services.AuthDevice.Scanners.ZReader;

namespace Print.UI.Services.AuthDevice.Scanners.Extensions
{
    public sealed class ZReaderDeviceExtension : RFIDDeviceExtension
    {
        /// <summary>
        /// Fires every second once Connect starts it and is stopped only by Disconnect.
        /// </summary>
        private readonly ThreadPoolTimer mReconnectTimer;
        /// <summary>
        /// Assigned only in Connect and reused by every connectImpl call, so the timer must not run
        /// before Connect has set it.
        /// </summary>
        private ZR_RD_NOTIFY_SETTINGS mNotifySettings;
        private IntPtr mHandle;
        private string mPortName;
        private bool mIsConnected;
        /// <summary>
        /// True between a reported insert and the next reported removal; it gates every removal
        /// event so that none fires twice.
        /// </summary>
        private bool mLastInserted;
        /// <summary>
        /// Code from the last insert, with bytes past its length prefix zeroed; null after a
        /// removal.
        /// </summary>
        private byte[] mLastCode;

        public ZReaderDeviceExtension(AuthDeviceInfo parent, string portName) : base(parent, RFIDReaderType.ZReader)
        {
            mReconnectTimer = new ThreadPoolTimer("ZReaderDevice_Timer");
            mHandle = new IntPtr();
            mPortName = portName;
            mReconnectTimer.Interval = 1000;
            mReconnectTimer.OnElapsed += onReconnectTimer_OnElapsed;
        }

        private void onReconnectTimer_OnElapsed(object sender, TimerElapsedEventArgs e)
        {
            var code = new byte[16];
            var cardType = ZR_CARD_TYPE.ZR_CD_UNDEF;

            if (mIsConnected)//trying to detect card
            {
                // Only failure is checked here; the card data from this probe is not forwarded, so
                // inserts and removals while connected are left to RdNotifyProc.
                var result = ZRIntf.ZR_Rd_FindCard(mHandle, ref cardType, code);

                // Any negative result other than -103 is treated as a lost reader: the handle is
                // closed and the next tick takes the reconnect branch.
                if (result < 0 && result != -103)
                {
                    Singleton<Shared.Log.Logger>.Instance.Error("Failed to find card at reconnect", result);

                    ZRIntf.ZR_Rd_Close(mHandle);

                    if (mLastInserted)
                    {
                        Singleton<Shared.Log.Logger>.Instance.Info("Notify about card removing");
                        mLastInserted = false;
                        mLastCode = null;
                        onRFIDCardStateChanged(new RFIDCardStateChangedEventArgs(false, null));
                    }

                    mIsConnected = false;
                }
            }
            else
            {
                try
                {
                    // The probe below runs right after the open attempt, and any negative result,
                    // -103 included, ends the tick quietly.
                    mIsConnected = connectImpl();

                    var result = ZRIntf.ZR_Rd_FindCard(mHandle, ref cardType, code);

                    if (result < 0)
                        return;

                    var cardInfo = new ZR_CARD_INFO
                    {
                        nNum = code,
                        nType = cardType
                    };

                    // The card info is copied into unmanaged memory so RdNotifyProc can read it
                    // with PtrToStructure, the same way it reads device messages; the finally
                    // block frees it even if the call throws.
                    IntPtr intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(cardInfo));
                    try
                    {
                        Marshal.StructureToPtr(cardInfo, intPtr, false);
                        RdNotifyProc(100, intPtr, IntPtr.Zero);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(intPtr);
                    }
                }
                catch (Exception ex)
                {
                    Singleton<Shared.Log.Logger>.Instance.Warn("Failed to reconnect to zreader", ex);

                    // Leaves the next tick to try again.
                    mIsConnected = false;
                }
            }
        }

        private bool connectImpl()
        {
            Singleton<Shared.Log.Logger>.Instance.Info("Begin connectImpl to zreader");

            var info = new ZR_RD_INFO();
            var openParams = new ZR_RD_OPEN_PARAMS(ZP_PORT_TYPE.ZP_PORT_COM, mPortName, 0, ZR_RD_TYPE.ZR_RD_UNDEF, 0, 0);

            Singleton<Shared.Log.Logger>.Instance.Info("Prepare to open zreader on", mPortName);
            // mHandle is passed by ref and filled in by the open call; a negative result leaves
            // the reader unusable and skips notification setup.
            var result = ZRIntf.ZR_Rd_Open(ref mHandle, ref openParams, info);
            Singleton<Shared.Log.Logger>.Instance.Info("Result of openning", result);

            if (result < 0)
            {
                Singleton<Shared.Log.Logger>.Instance.Warn("Fail ZR_Rd_Open " + result);
                return false;
            }

            result = ZRIntf.ZR_Rd_SetNotification(mHandle, mNotifySettings);
            Singleton<Shared.Log.Logger>.Instance.Info("Result of set notification", result);

            if (result < 0)
            {
                Singleton<Shared.Log.Logger>.Instance.Warn("Fail ZR_Rd_SetNotification " + result);
                ZRIntf.ZR_Rd_Close(mHandle);
                return false;
            }

            Singleton<Shared.Log.Logger>.Instance.Info("End connectImpl to zreader");
            return true;
        }

        /// <summary>
        /// Always returns true, even when opening fails or throws, because the timer keeps
        /// retrying; mIsConnected holds the real state.
        /// </summary>
        public override bool Connect()
        {
            try
            {
                Singleton<Shared.Log.Logger>.Instance.Info("Begin connect to zreader");

                mNotifySettings = new ZR_RD_NOTIFY_SETTINGS(1, RdNotifyProc, 0, 0, 0);
                mIsConnected = connectImpl();

                Singleton<Shared.Log.Logger>.Instance.Info("Launch zreader reconnection timer");
                mReconnectTimer.Start();

                Singleton<Shared.Log.Logger>.Instance.Info("ZReader has been connected with result", mIsConnected);
                return true;
            }
            catch (Exception ex)
            {
                Singleton<Shared.Log.Logger>.Instance.Warn("Failed to connect to zreader", ex);

                mIsConnected = false;
                return true;
            }
        }

        public override void Disconnect()
        {
            try
            {
                Singleton<Shared.Log.Logger>.Instance.Info("Begin disconnection from zreader");

                // Stopped first so that no later tick probes the closed handle or reopens the
                // port.
                mReconnectTimer.Stop();
                Singleton<Shared.Log.Logger>.Instance.Info("Prepare to close handle of zreader");

                ZRIntf.ZR_Rd_Close(mHandle);

                Singleton<Shared.Log.Logger>.Instance.Info("Closed");
            }
            catch (Exception ex)
            {
                Singleton<Shared.Log.Logger>.Instance.Warn("Failed to disconnect from zreader", ex);
            }
        }

        /// <summary>
        /// Always returns true; exceptions are logged instead of being passed back to the native
        /// caller.
        /// </summary>
        public bool RdNotifyProc(uint nmsg, IntPtr nmsgparam, IntPtr puserdata)
        {
            try
            {
                Singleton<Shared.Log.Logger>.Instance.Info("Start RdNotifyProc");

                switch (nmsg)
                {
                    case 100:
                        ZR_CARD_INFO cardinfo = (ZR_CARD_INFO)Marshal.PtrToStructure(nmsgparam, typeof(ZR_CARD_INFO));
                        
                        // An undefined card type means there is no card, and a removal is reported
                        // only if an insert was reported before, so repeated empty reads stay
                        // silent.
                        if (cardinfo.nType == ZR_CARD_TYPE.ZR_CD_UNDEF)
                        {
                            if (mLastInserted)
                            {
                                Singleton<Shared.Log.Logger>.Instance.Info("Card has been removed from ZReader");

                                mLastInserted = false;
                                mLastCode = null;

                                onRFIDCardStateChanged(new RFIDCardStateChangedEventArgs(false, null));
                            }

                            return true;
                        }

                        mLastCode = cardinfo.nNum;

                        // The first byte is read as a length, and everything after it is zeroed,
                        // capped so that byte 15 is always cleared. For example, mLastCode[0]=4
                        // keeps bytes 0 to 4 and zeroes bytes 5 to 15, while mLastCode[0]=200 is
                        // capped to 14 and zeroes only byte 15. The loop writes up to index 15, so
                        // the array must hold 16 bytes.
                        for (int i = Math.Min(mLastCode[0], (byte)14) + 1; i < 16; i++)//trim!!!
                            mLastCode[i] = 0;

                        mLastInserted = true;
                        
                        if (mLastCode == null)
                        {
                            mLastCode = new byte[0];
                            mLastInserted = false;
                        }
                        else
                        {
                            // An insert is raised for every non-empty report, even when the same
                            // card is already in place.
                            Singleton<Shared.Log.Logger>.Instance.Info("Card has been inserted into ZReader");
                            onRFIDCardStateChanged(new RFIDCardStateChangedEventArgs(true, mLastCode));
                        }
                        break;

                    case 101:
                        // Uses the same guard as the empty-read case, so a removal message with no
                        // prior insert does nothing.
                        if (mLastInserted)
                        {
                            Singleton<Shared.Log.Logger>.Instance.Info("Card has been removed from ZReader by event");
                            
                            mLastInserted = false;
                            mLastCode = null;
                            
                            onRFIDCardStateChanged(new RFIDCardStateChangedEventArgs(false, null));
                        }
                        break;
                }
            }
            catch (Exception exception)
            {
                Singleton<Shared.Log.Logger>.Instance.Error("Failed to handle ZReader", exception);
            }

            return true;
        }
    }
}
