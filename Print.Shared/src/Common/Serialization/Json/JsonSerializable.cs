using Newtonsoft.Json;

namespace Print.Shared.Common.Serialization.Json
{
    /// <summary>
    /// JSON form of T's public properties; deserializing hands the parsed object to onDeserialize.
    /// </summary>
    public abstract class JsonSerializable<T> : ISerializable where T : JsonSerializable<T>
    {
        protected abstract void onDeserialize(T result);

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public void Deserialize(string data)
        {
            onDeserialize(JsonConvert.DeserializeObject<T>(data));
        }
    }
}
