/*
 * Holds the login uuid read from an XML file whose root element is AuthConfig. Load always returns
 * an object, so callers check IsValid, which is false when the file was missing, unreadable or had
 * no Uuid.
 */
using Print.Shared.Common.IO.Loaders;

namespace Print.Shared.Config.Auth {
    /// <summary>
    /// The cashier's auth file: the uuid the client logs in with.
    /// </summary>
    public sealed class AuthConfig : XmlConfigLoader<AuthConfig> {
        public AuthConfig() {
            RootName = "AuthConfig";
        }
        public string Uuid { get; set; }
        public bool IsValid => !string.IsNullOrEmpty(Uuid);

        public static AuthConfig Load(string path) {
            var config = new AuthConfig();
            // The result of LoadFrom is ignored, so a failed load leaves Uuid null.
            config.LoadFrom(path);
            return config;
        }
        protected override void onDeserialize(AuthConfig result) {
            Uuid = result.Uuid;
        }
        protected override void onPostSerialize() {
        }
        protected override bool onPreSerialize() => true;
    }
}
