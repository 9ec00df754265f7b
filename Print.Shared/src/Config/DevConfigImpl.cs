/*
 * Developer settings: an enable flag, a build name and four API URLs, handled by an XML loader
 * base under the root name set in the constructor.
 */
using Print.Shared.Common.IO.Loaders;

namespace Print.Shared.Config {
    public sealed class DevConfigImpl : XmlConfigLoader<DevConfigImpl> {
        public DevConfigImpl() {
            RootName = "PrintApplicationConfiguration";
        }
        public bool    Enabled       { get; set; }
        public string  BuildName     { get; set; }
        public string  ProtoApiUrl   { get; set; }
        public string  CardInApiUrl  { get; set; }
        public string  CardOutApiUrl { get; set; }
        public string  UpdateApiUrl  { get; set; }
        /// <summary>
        /// Copies each deserialized value onto this instance, so existing references see the loaded
        /// settings; a new property left out here keeps its default.
        /// </summary>
        protected override void onDeserialize(DevConfigImpl result) {
            Enabled       = result.Enabled;
            BuildName     = result.BuildName;
            ProtoApiUrl   = result.ProtoApiUrl;
            CardInApiUrl  = result.CardInApiUrl;
            CardOutApiUrl = result.CardOutApiUrl;
            UpdateApiUrl  = result.UpdateApiUrl;
        }
        protected override void onPostSerialize() {
        }
        /// <summary>
        /// Always returns true, with no check.
        /// </summary>
        protected override bool onPreSerialize() => true;
    }
}
