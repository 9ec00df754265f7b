using System;
using System.IO;
using System.Xml.Serialization;

namespace Print.Shared.Common.IO.Loaders
{
    /// <summary>
    /// Loads and saves the public properties of T as an XML file whose root element is RootName.
    /// </summary>
    public abstract class XmlConfigLoader<T> where T : XmlConfigLoader<T>
    {
        [XmlIgnore]
        public string RootName { get; protected set; }

        protected abstract void onDeserialize(T result);
        protected abstract void onPostSerialize();
        protected abstract bool onPreSerialize();

        private XmlSerializer createSerializer()
        {
            return new XmlSerializer(typeof(T), new XmlRootAttribute(RootName));
        }

        /// <summary>
        /// Reads the file at path into this object; false when it is missing or unreadable.
        /// </summary>
        public bool LoadFrom(string path)
        {
            if (!File.Exists(path))
                return false;

            try
            {
                using (var stream = File.OpenRead(path))
                    onDeserialize((T)createSerializer().Deserialize(stream));
                return true;
            }
            catch (Exception ex)
            {
                Log.Logger.Instance.Warn("Failed to load config", path, ex);
                return false;
            }
        }

        /// <summary>
        /// Writes this object to the file at path.
        /// </summary>
        public bool SaveTo(string path)
        {
            if (!onPreSerialize())
                return false;

            try
            {
                var folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder))
                    Directory.CreateDirectory(folder);
                using (var stream = File.Create(path))
                    createSerializer().Serialize(stream, this);
                onPostSerialize();
                return true;
            }
            catch (Exception ex)
            {
                Log.Logger.Instance.Warn("Failed to save config", path, ex);
                return false;
            }
        }
    }
}
