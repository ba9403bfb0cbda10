/*
 * Maps message numbers to message types once, when the static Instance is first used, by scanning
 * this assembly for every concrete GruntMessage subclass. ReadMessage then reads a 32-bit number
 * from the stream and lets the reader build an object of the matching type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalneZa.Grunt;

namespace GalneZa.Pebble.GameServerNotifications.Messages
{
    /// <summary>
    /// Reads the messages of this assembly back from the wire, by their message number.
    /// </summary>
    public class MessageFactory : IGruntMessageFactory
    {
        public static readonly MessageFactory Instance = new MessageFactory();

        private readonly Dictionary<int, Type> messageTypes = new Dictionary<int, Type>();

        private MessageFactory()
        {
            foreach (Type type in typeof(MessageFactory).Assembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(GruntMessage)) && !type.IsAbstract)
                {
                    // Each message type needs a parameterless constructor to be created here, and
                    // Add throws on a repeated number, so two types sharing a number make the type
                    // initializer of MessageFactory fail.
                    GruntMessage message = (GruntMessage)Activator.CreateInstance(type);
                    messageTypes.Add(message.MessageNumber, type);
                }
            }
        }

        public GruntMessage ReadMessage(Stream stream)
        {
            using (GruntReader reader = new GruntReader(stream))
            {
                int messageNumber = reader.ReadInt32();
                Type type;
                if (!messageTypes.TryGetValue(messageNumber, out type))
                {
                    throw new GruntException("Unknown message number " + messageNumber);
                }
                return (GruntMessage)reader.ReadObject(type);
            }
        }
    }
}
