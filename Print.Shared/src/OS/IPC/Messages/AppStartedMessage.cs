/*
 * A message carrying a process id; onDeserialize copies Pid from the object Json.NET parsed.
 */
using Print.Shared.Common.Serialization.Json;

namespace Print.Shared.OS.IPC.Messages
{
    public sealed class AppStartedMessage : JsonSerializable<AppStartedMessage>
    {
        public int Pid { get; set; }

        protected override void onDeserialize(AppStartedMessage result)
        {
            Pid = result.Pid;
        }
    }
}
