/*
 * Connects a PC/SC smart-card reader to the RFID device model and turns card insertions into RFID
 * state events. Connect creates a system-scope context and a monitor, subscribes the insert and
 * remove handlers, and starts watching the reader named by the parent device. On insertion the
 * handler opens a shared connection, sends a GET DATA command inside a transaction, and raises
 * onRFIDCardStateChanged with a 16-byte buffer of the returned bytes. Removal raises the same
 * event with false and null. The context and monitor fields are shared by Connect, the handlers
 * and Disconnect.
 */
using System;
using Print.Shared.Common.Generics;
using PCSC;
using PCSC.Iso7816;

using Logger = Print.Shared.Log.Logger;

namespace Print.UI.Services.AuthDevice.Scanners.Extensions
{
    public class SmartCardDeviceExtension : RFIDDeviceExtension
    {
        /// <summary>
        /// Set by initCardReader and reset to null if it fails. Connect reads status through it,
        /// processCardInserted builds its readers on it, and Disconnect releases it.
        /// </summary>
        private SCardContext mContext;
        private SCardMonitor mMonitor;

        public SmartCardDeviceExtension(AuthDeviceInfo parent)
            : base(parent, RFIDReaderType.SCard)
        {

        }

        /// <summary>
        /// The context must be established before the monitor is built on it and the handlers are
        /// attached. On any exception both fields are reset to null and false is returned, so
        /// Connect stops early.
        /// </summary>
        private bool initCardReader()
        {
            try
            {
                Singleton<Logger>.Instance.Info("Prepare for creation of SmartCard objects");
                mContext = new SCardContext();
                Singleton<Logger>.Instance.Info("Context has been created, connection to SmartCard service...");
                mContext.Establish(SCardScope.System);
                Singleton<Logger>.Instance.Info("Ok, connected, creation of monitor");
                mMonitor = new SCardMonitor(mContext, SCardScope.System, true);
                Singleton<Logger>.Instance.Info("Ok, connected, map events");

                mMonitor.CardInserted += onMonitor_CardInserted;
                mMonitor.CardRemoved += onMonitor_CardRemoved;
                Singleton<Logger>.Instance.Info("Events has been mapped, initialization has been done successfully");
                return true;
            }
            catch(Exception ex)
            {
                Singleton<Logger>.Instance.Warn("Failed to init card reader", ex);
                mContext = null;
                mMonitor = null;
                Singleton<Logger>.Instance.Info("Initialization has been failed");
                return false;
            }
        }

        /// <summary>
        /// A failed init returns false without calling Disconnect. An exception after init runs
        /// Disconnect, which detaches the handlers and releases the context. The status query only
        /// feeds the log: a null status does not stop the monitor from starting.
        /// </summary>
        public override bool Connect()
        {
            try
            {
                Singleton<Logger>.Instance.Info("Begin connection procedure for", mParent.Name);
                if(!initCardReader())
                {
                    Singleton<Logger>.Instance.Info("Failed to init card reader");
                    return false;
                }

                Singleton<Logger>.Instance.Info("Card reader has been initialized, request for status");
                // The parent's Name is the reader name used here, by the monitor and by each card
                // connection, so all three must refer to the same reader.
                SCardReaderState readerState = mContext.GetReaderStatus(mParent.Name);
                Singleton<Logger>.Instance.Info("Status has been requested");
                if(readerState == null)
                {
                    Singleton<Logger>.Instance.Info("Status is null");
                }
                else
                {
                    Singleton<Logger>.Instance.Info("Status is not null");
                    Singleton<Logger>.Instance.Debug("RFID name from status", readerState.ReaderName);
                    Singleton<Logger>.Instance.Debug("Current state from status", readerState.CurrentState);
                    Singleton<Logger>.Instance.Debug("Current state value from status", readerState.CurrentStateValue);
                    Singleton<Logger>.Instance.Debug("Current event status from status", readerState.EventState);
                    Singleton<Logger>.Instance.Debug("Current event value from status", readerState.EventStateValue);
                    Singleton<Logger>.Instance.Debug("Usr data", readerState.UserData);
                }

                Singleton<Logger>.Instance.Info("Prepare for start of monitor");
                mMonitor.Start(mParent.Name);
                Singleton<Logger>.Instance.Info("Ok, has been started");
                return true;
            }
            catch (Exception ex)
            {
                Singleton<Logger>.Instance.Info("Failed to connect to device", ex);
                Disconnect();
                return false;
            }
        }

        private void onMonitor_CardRemoved(object sender, CardStatusEventArgs e)
        {
            Singleton<Logger>.Instance.Info("RFID card has been removed from reader", e.ReaderName, "state", e.State);
            // A removal event carries no card data.
            onRFIDCardStateChanged(new RFIDCardStateChangedEventArgs(false, null));
        }

        private void onMonitor_CardInserted(object sender, CardStatusEventArgs e)
        {
            Singleton<Logger>.Instance.Info("RFID card has been inserted from reader", e.ReaderName, "state", e.State);
            // These defaults are replaced only when processCardInserted reads data. The flag stays
            // false for any other outcome.
            bool inserted = false;
            byte[] data = new byte[16];

            bool result = false;
            try
            {
                Singleton<Logger>.Instance.Info("Prepare for processing of card inserted");
                result = processCardInserted(ref inserted, ref data);
                Singleton<Logger>.Instance.Info("Result, is inserted", inserted, "data", data);
            }
            catch(Exception ex)
            {
                Singleton<Logger>.Instance.Warn("Failed to processing card insert", ex);
                result = false;
            }

            // The event fires only when the exchange succeeded and the card returned data.
            // Connect, transaction or transmit errors, exceptions and empty responses raise
            // nothing.
            if(result)
            {
                Singleton<Logger>.Instance.Info("Processing of card insert has been finished with success");
                if(inserted)
                    onRFIDCardStateChanged(new RFIDCardStateChangedEventArgs(inserted, data));
            }
        }

        /// <summary>
        /// Returns true once the exchange completes, even when the card returned no data.
        /// isInserted separately reports whether data was read. Returns false on connect,
        /// transaction or transmit errors.
        /// </summary>
        private bool processCardInserted(ref bool isInserted, ref byte[] data)
        {
            isInserted = false;

            Singleton<Logger>.Instance.Info("Creation of card reader");
            SCardReader reader = new SCardReader(mContext);
            Singleton<Logger>.Instance.Info("Creationof connection via reader");
            // Shared mode leaves the reader open to other applications. With SCardProtocol.Any the
            // driver picks the protocol, which later steps read back from ActiveProtocol.
            SCardError err = reader.Connect(mParent.Name, SCardShareMode.Shared, SCardProtocol.Any);

            Singleton<Logger>.Instance.Info("Connection status", err);
            if (err != SCardError.Success)
            {
                Singleton<Logger>.Instance.Warn("Could not connect to reader: " + SCardHelper.StringifyError(err));
                return false;
            }

            Singleton<Logger>.Instance.Info("Creation of command for transaction");
            // Case 2 short sends no command data and expects a response. Le 0 allows up to 256
            // bytes. Class 0xFF with GET DATA and P1 and P2 of zero is the PC/SC reader command
            // for the card identifier.
            CommandApdu apdu = new CommandApdu(IsoCase.Case2Short, reader.ActiveProtocol)
            {
                CLA = 0xFF,
                Instruction = InstructionCode.GetData,
                P1 = 0x00,
                P2 = 0x00,
                Le = 0x00
            };

            Singleton<Logger>.Instance.Info("Prepare for begin transaction");
            err = reader.BeginTransaction();
            Singleton<Logger>.Instance.Info("Transcation status", err);
            if (err != SCardError.Success)
            {
                Singleton<Logger>.Instance.Warn("Could not begin transaction");
                // The card is reset before returning, so the connection does not stay open when
                // the transaction could not start.
                reader.Disconnect(SCardReaderDisposition.Reset);
                return false;
            }

            try
            {
                Singleton<Logger>.Instance.Info("Prepare for PCI reading");
                SCardPCI sendPci = new SCardPCI();
                // The protocol PCI from GetPci goes in Transmit's first argument, and the new
                // SCardPCI object goes in the third.
                IntPtr receivePci = SCardPCI.GetPci(reader.ActiveProtocol);
                Singleton<Logger>.Instance.Info("PCI has been read");

                byte[] receiveBuffer = new byte[256];
                byte[] command = apdu.ToArray();

                Singleton<Logger>.Instance.Info("Prepare for transmition");
                err = reader.Transmit(
                    receivePci,
                    command,
                    sendPci,
                    ref receiveBuffer
                );
                Singleton<Logger>.Instance.Info("Result of transmition", err);

                if (err != SCardError.Success)
                {
                    Singleton<Logger>.Instance.Warn("Error: " + SCardHelper.StringifyError(err));
                    return false;
                }

                // ResponseApdu splits the trailing status word from the payload. HasData tells
                // whether any bytes came before it.
                ResponseApdu response = new ResponseApdu(receiveBuffer, IsoCase.Case2Short, reader.ActiveProtocol);

                if (response.HasData)
                {
                    Singleton<Logger>.Instance.Info("Apdu has been parsed, extract data");

                    byte[] parsedData = response.GetData();
                    // Byte 0 holds the payload length and the payload starts at byte 1. For
                    // example, a 7-byte identifier gives data[0] = 7, data[1..7] = the identifier,
                    // and bytes 8 to 15 stay zero. A payload longer than 15 bytes makes CopyTo
                    // throw. The finally block still closes the reader, and the handler's catch
                    // logs the error, so no event is raised.
                    data = new byte[16];
                    data[0] = (byte)parsedData.Length;
                    parsedData.CopyTo(data, 1);

                    Singleton<Logger>.Instance.Info("Data extracted and copied");
                    isInserted = true;
                }
                else
                {
                    Singleton<Logger>.Instance.Info("Apdu has been parsed but it is empty");
                    isInserted = false;
                    Singleton<Logger>.Instance.Warn("Card reader has no data");
                }
            }
            finally
            {
                Singleton<Logger>.Instance.Info("Prepare for end of transaction");
                // This runs on every exit from the try block, including the error return and
                // exceptions. It ends the transaction without changing the card, then disconnects
                // with a reset.
                reader.EndTransaction(SCardReaderDisposition.Leave);
                Singleton<Logger>.Instance.Info("Prepare for disconnection");
                reader.Disconnect(SCardReaderDisposition.Reset);
                Singleton<Logger>.Instance.Info("Done");
            }

            return true;
        }

        /// <summary>
        /// The handlers are detached before the monitor is cancelled, so events during shutdown no
        /// longer reach them. Any exception is logged and swallowed, including the one thrown when
        /// init failed and the fields are null.
        /// </summary>
        public override void Disconnect()
        {
            Singleton<Logger>.Instance.Info("Prepare for disconnection of RFID");
            try
            {
                Singleton<Logger>.Instance.Info("Unmap events from monitor");
                mMonitor.CardInserted -= onMonitor_CardInserted;
                mMonitor.CardRemoved -= onMonitor_CardRemoved;
                Singleton<Logger>.Instance.Info("Cancel monitor and release context");
                mMonitor.Cancel();
                mContext.Release();
                Singleton<Logger>.Instance.Info("Finished");
            }
            catch(Exception ex)
            {
                Singleton<Logger>.Instance.Warn("Failed to process disconnection", ex);
            }
        }
    }
}
