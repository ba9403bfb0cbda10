// Stand-in for the Grunt networking library (not available here): the wire format. One message is
// [Int32 length, little-endian][wrapper.WrapOut(bytes of GruntMessage.WriteAll)].
using System.Buffers.Binary;
using System.IO;

namespace GalneZa.Grunt
{
    /// <summary>
    /// Writes and reads frames, the format of GameStatePersistence.SaveGruntMessage.
    /// </summary>
    public static class GruntFrame
    {
        /// <summary>
        /// Writes the whole frame in one Write call, then flushes.
        /// </summary>
        public static void Write(Stream stream, GruntMessage message, XORConnectionWrapper wrapper)
        {
            MemoryStream body = new MemoryStream();
            using (GruntWriter writer = new GruntWriter(body))
            {
                message.WriteAll(writer);
            }
            byte[] wrapped = wrapper.WrapOut(body.ToArray());
            byte[] frame = new byte[4 + wrapped.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, wrapped.Length);
            wrapped.CopyTo(frame, 4);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>
        /// Returns null at a clean end of stream; a cut frame throws EndOfStreamException.
        /// </summary>
        public static GruntMessage Read(Stream stream, IGruntMessageFactory factory, XORConnectionWrapper wrapper)
        {
            byte[] header = new byte[4];
            int first = stream.Read(header, 0, 4);
            if (first == 0)
            {
                return null;
            }
            stream.ReadExactly(header, first, 4 - first);
            byte[] wrapped = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
            stream.ReadExactly(wrapped, 0, wrapped.Length);
            return factory.ReadMessage(new MemoryStream(wrapper.WrapIn(wrapped)));
        }
    }

    /// <summary>
    /// XORs the bytes with a fixed 8-byte key; WrapOut and WrapIn undo each other and return new
    /// arrays.
    /// </summary>
    public class XORConnectionWrapper
    {
        private static readonly byte[] key = { 0x5A, 0x3C, 0xA7, 0x19, 0xE2, 0x4D, 0x81, 0x66 };

        public byte[] WrapOut(byte[] data)
        {
            return Xor(data);
        }

        public byte[] WrapIn(byte[] data)
        {
            return Xor(data);
        }

        private static byte[] Xor(byte[] data)
        {
            byte[] result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = (byte)(data[i] ^ key[i % key.Length]);
            }
            return result;
        }
    }
}
