/*
 * Stand-in for the PC/SC library: where its readers and cards come from.
 *
 * The folder named by the environment variable PCSC_STUB_DIR holds one subfolder per reader (the
 * subfolder's name is the reader's name). While a card is on a reader, the file "card" in its
 * subfolder holds the card's UID in hex (e.g. "04A1B2C3", whitespace ignored); a missing, empty or
 * unreadable file means no card. Unset or missing folder: no readers.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace PCSC
{
    internal static class StubDevices
    {
        public const string DirectoryVariable = "PCSC_STUB_DIR";
        public const string CardFileName = "card";

        public static string[] GetReaderNames()
        {
            var root = getRoot();
            if (root == null)
                return new string[0];

            return Directory.GetDirectories(root)
                .Select(Path.GetFileName)
                .OrderBy(name => name, StringComparer.Ordinal)
                .ToArray();
        }

        public static bool ReaderExists(string readerName)
        {
            var path = getReaderPath(readerName);
            return path != null && Directory.Exists(path);
        }

        /// <summary>
        /// A card is present while its file holds a UID (an empty or unreadable file counts as none).
        /// </summary>
        public static bool IsCardPresent(string readerName)
        {
            return ReadCardUid(readerName) != null;
        }

        /// <summary>
        /// The UID of the card on the reader, or null when there is none or it can not be read.
        /// </summary>
        public static byte[] ReadCardUid(string readerName)
        {
            var path = getReaderPath(readerName);
            if (path == null)
                return null;

            var file = Path.Combine(path, CardFileName);
            if (!File.Exists(file))
                return null;

            try
            {
                var uid = parseHex(File.ReadAllText(file));
                return uid != null && uid.Length > 0 ? uid : null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        private static string getRoot()
        {
            var root = Environment.GetEnvironmentVariable(DirectoryVariable);
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
                return null;
            return root;
        }

        private static string getReaderPath(string readerName)
        {
            var root = getRoot();
            if (root == null || string.IsNullOrEmpty(readerName)
                || readerName.IndexOfAny(new[] { '/', '\\' }) >= 0 || readerName == "." || readerName == "..")
                return null;
            return Path.Combine(root, readerName);
        }

        private static byte[] parseHex(string text)
        {
            var hex = new StringBuilder();
            foreach (var c in text)
            {
                if (!char.IsWhiteSpace(c))
                    hex.Append(c);
            }

            if (hex.Length % 2 != 0)
                return null;

            var result = new byte[hex.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                if (!byte.TryParse(hex.ToString(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result[i]))
                    return null;
            }
            return result;
        }
    }
}
