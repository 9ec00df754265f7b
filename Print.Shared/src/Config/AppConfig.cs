/*
 * Holds the process-wide AppConfigImpl. The static constructor gives Singleton a Factory that
 * calls the private constructor.
 */
using Print.Shared.Common.Generics;
namespace Print.Shared.Config {
    public sealed class AppConfig : Singleton<AppConfig> {
        static AppConfig() {
            Factory = () => new AppConfig();
        }

        private AppConfig() {
            Default = new AppConfigImpl();
        }

        public AppConfigImpl Default { get; private set; }

    }
}
