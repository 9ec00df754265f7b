/*
 * A message carrying a file path; Deserialize copies Path from the parsed object into this one.
 */
using Print.Shared.Common.Serialization.Json;

namespace Print.Shared.OS.IPC.Messages
{
    public sealed class UpdatesReceivedMessage : JsonSerializable<UpdatesReceivedMessage>
    {
        public string Path { get; set; }

        protected override void onDeserialize(UpdatesReceivedMessage result)
        {
            Path = result.Path;
        }
    }
}
