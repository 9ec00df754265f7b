/*
 * Stand-in for the PC/SC library: building a command APDU and reading a response APDU (ISO 7816-4),
 * only the short case 2 (command with an expected answer, no command data) its callers use.
 */
using System;

namespace PCSC.Iso7816
{
    public enum IsoCase
    {
        Case2Short
    }

    public enum InstructionCode : byte
    {
        GetData = 0xCA
    }

    public class CommandApdu
    {
        public CommandApdu(IsoCase isoCase, SCardProtocol protocol)
        {
        }

        public byte CLA { get; set; }
        public InstructionCode Instruction { get; set; }
        public byte P1 { get; set; }
        public byte P2 { get; set; }

        /// <summary>
        /// Expected answer length; 0 asks for up to 256 bytes.
        /// </summary>
        public int Le { get; set; }

        public byte[] ToArray()
        {
            return new byte[] { CLA, (byte)Instruction, P1, P2, (byte)Le };
        }
    }

    public class ResponseApdu
    {
        private readonly byte[] mResponse;

        /// <summary>
        /// response: the answer's data bytes followed by the status bytes SW1 SW2.
        /// </summary>
        public ResponseApdu(byte[] response, IsoCase isoCase, SCardProtocol protocol)
        {
            mResponse = response ?? new byte[0];
        }

        public bool HasData
        {
            get { return mResponse.Length > 2; }
        }

        public byte[] GetData()
        {
            if (!HasData)
                return null;

            var data = new byte[mResponse.Length - 2];
            Array.Copy(mResponse, data, data.Length);
            return data;
        }
    }
}
