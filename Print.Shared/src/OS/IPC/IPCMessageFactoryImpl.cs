using System;
using System.Collections.Generic;
using System.Linq;
using Print.Shared.Common.Serialization;
using Print.Shared.OS.IPC.Messages;

namespace Print.Shared.OS.IPC
{
    /// <summary>
    /// A name for each message type, and the message for a name; a line on the pipe is "name json".
    /// </summary>
    public sealed class IPCMessageFactoryImpl
    {
        private static readonly Dictionary<string, Type> mTypes = new Dictionary<string, Type>
        {
            { "AppStarted", typeof(AppStartedMessage) },
            { "AppExited", typeof(AppExitedMessage) },
            { "UpdatesReceived", typeof(UpdatesReceivedMessage) },
        };

        /// <summary>
        /// The message's name; a type without one (e.g. a probe) goes by its type name.
        /// </summary>
        public string GetName(ISerializable message)
        {
            return mTypes.FirstOrDefault(pair => pair.Value == message.GetType()).Key ?? message.GetType().Name;
        }

        /// <summary>
        /// An empty message for the name, or null for an unknown name.
        /// </summary>
        public ISerializable Create(string name)
        {
            Type type;
            return mTypes.TryGetValue(name, out type) ? (ISerializable)Activator.CreateInstance(type) : null;
        }

        /// <summary>
        /// The message a line holds, or null when its name is unknown.
        /// </summary>
        public ISerializable Parse(string line)
        {
            var parts = line.Split(new[] { ' ' }, 2);
            var message = Create(parts[0]);
            message?.Deserialize(parts.Length > 1 ? parts[1] : "{}");
            return message;
        }
    }
}
