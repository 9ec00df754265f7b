/*
 * Holds one shared DevConfigImpl, built when the singleton is first constructed.
 */
using Print.Shared.Common.Generics;
namespace Print.Shared.Config {
    public sealed class DevConfig : Singleton<DevConfig> {
        static DevConfig() {
            Factory = () => new DevConfig();
        }

        private DevConfig() {
            // Starts with default property values; nothing here loads it.
            Default = new DevConfigImpl();
        }

        public DevConfigImpl Default { get; private set; }

    }
}
