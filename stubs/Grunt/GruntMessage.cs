// Stand-in for the Grunt networking library (not available here): the message base class, the
// message factory interface, the library's exception, and the namespaces the game only names in
// using directives (each needs one type to exist).
using System;
using System.IO;

namespace GalneZa.Grunt
{
    /// <summary>
    /// MessageNumber names the type on the wire; the properties are the payload.
    /// </summary>
    public abstract class GruntMessage
    {
        public abstract int MessageNumber { get; }

        /// <summary>
        /// Writes MessageNumber as an Int32, then the message's properties.
        /// </summary>
        public void WriteAll(GruntWriter writer)
        {
            writer.WriteInt32(MessageNumber);
            writer.WriteObject(this);
        }
    }

    /// <summary>
    /// Reads the message number, then ReadObject of the matching type.
    /// </summary>
    public interface IGruntMessageFactory
    {
        GruntMessage ReadMessage(Stream stream);
    }

    public class GruntException : Exception
    {
        public GruntException(string message) : base(message)
        {
        }
    }
}

namespace GalneZa.Grunt.Messaging
{
    internal static class NamespaceMarker
    {
    }
}

namespace GalneZa.Grunt.Util
{
    internal static class NamespaceMarker
    {
    }
}
