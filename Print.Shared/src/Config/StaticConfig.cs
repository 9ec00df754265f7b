/*
 * Holds fixed names, command-line flags and file paths for the app. Every path lies in a
 * PrintClient folder under the user's roaming application data folder. Each path is computed anew
 * on every read, and only CachePath creates its folder. The flags stay false unless
 * ParseCommandLine sees a matching argument.
 */
using System;
using System.IO;

namespace Print.Shared.Config
{
    /// <summary>
    /// Command-line flags and the paths of the files in the data folder.
    /// </summary>
    public static class StaticConfig
    {
        public const string ClientApplicationName = "Print.UI";
        public const string PipeName = "PrintLocalService";

        public static bool ForceRfid { get; set; }
        public static bool NoUpdate { get; set; }
        public static bool ForceDebug { get; set; }

        public static string DataPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrintClient"); }
        }

        public static string AppConfigPath { get { return Path.Combine(DataPath, "AppConfig.xml"); } }
        public static string DevConfigPath { get { return Path.Combine(DataPath, "PrintApplicationConfiguration.xml"); } }
        public static string AuthConfigPath { get { return Path.Combine(DataPath, "AuthConfig.xml"); } }
        public static string DatabasePath { get { return Path.Combine(DataPath, "Slips.xml"); } }
        public static string UpdatePackedPath { get { return Path.Combine(DataPath, "Update.pkg"); } }
        public static string LogPath { get { return Path.Combine(DataPath, "Print.log"); } }

        public static string CachePath
        {
            get
            {
                var path = Path.Combine(DataPath, "Cache");
                // The folder is created on every read; CreateDirectory does nothing when it
                // already exists.
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Reads the flags -noupdate, -forcerfid and -debug.
        /// </summary>
        public static void ParseCommandLine(string[] args)
        {
            foreach (var arg in args)
            {
                // Leading dashes and slashes are stripped and case is ignored, so -NoUpdate,
                // /noupdate and --noupdate all match. Unknown arguments are skipped without error.
                switch (arg.TrimStart('-', '/').ToLowerInvariant())
                {
                    case "noupdate": NoUpdate = true; break;
                    case "forcerfid": ForceRfid = true; break;
                    case "debug": ForceDebug = true; break;
                }
            }
        }
    }
}
