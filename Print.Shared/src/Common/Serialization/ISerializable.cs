namespace Print.Shared.Common.Serialization
{
    /// <summary>
    /// An object that turns itself into text and fills itself from text.
    /// </summary>
    public interface ISerializable
    {
        string Serialize();
        void Deserialize(string data);
    }
}
