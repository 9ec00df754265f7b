/*
 * A message with no fields, serialized as {}; deserializing has nothing to copy.
 */
using Print.Shared.Common.Serialization.Json;

namespace Print.Shared.OS.IPC.Messages
{
    public sealed class AppExitedMessage : JsonSerializable<AppExitedMessage>
    {
        protected override void onDeserialize(AppExitedMessage result)
        {
        }
    }
}
