// Stand-in for MsgPack.Cli (MessagePack for CLI), the part NetworkManager calls: unpacking one
// MessagePack object from a stream into a MessagePackObject whose ToString is its JSON text.
// The work is done by the MessagePack package (MessagePack-CSharp).
using System.IO;

namespace MsgPack
{
    public struct MessagePackObject
    {
        readonly string _json;

        internal MessagePackObject(string json) { _json = json; }

        public override string ToString() { return _json ?? "null"; }
    }
}

namespace MsgPack.Serialization
{
    public static class MessagePackSerializer
    {
        /// <summary>Reads the first MessagePack object in the stream; throws on data that is not MessagePack.</summary>
        public static MessagePackObject UnpackMessagePackObject(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            if (buffer.Length == 0) throw new EndOfStreamException("No MessagePack object in the stream.");
            return new MessagePackObject(global::MessagePack.MessagePackSerializer.ConvertToJson(buffer.ToArray()));
        }
    }
}
