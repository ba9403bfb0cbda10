/*
 * Saves and loads the game state as data.sav under Unity's persistent data path. SaveState
 * snapshots the GameState into GameStateSerializedData and writes it with BinaryFormatter.
 * LoadState reads the file back, restores it into the given state and reports success. The message
 * helpers write a length-prefixed byte block that passes through an XORConnectionWrapper when
 * written and again when read.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using GalneZa.Pebble.Client.State;
using UnityEngine;
using GalneZa.Pebble.Client.Assets.Code.State;
using GalneZa.Pebble.GameServerNotifications.Messages;
using GalneZa.Grunt;

namespace GalneZa.Pebble.Client.State
{
    public static class GameStatePersistence
    {
        private static readonly String SAVE_FILENAME = "data.sav";
        /// <summary>
        /// One shared wrapper serves both directions: WrapOut before writing and WrapIn after
        /// reading.
        /// </summary>
        private static XORConnectionWrapper wrapper = new XORConnectionWrapper();

        public static void SaveState(GameState state)
        {
            GameStateSerializedData data = new GameStateSerializedData(state);
            SaveSerializableObject(data, SAVE_FILENAME);
        }

        /// <summary>
        /// Any exception from opening, deserializing, casting or restoring is logged and becomes
        /// false. A failure inside toState can leave the state's User or StarterEmpire already
        /// replaced.
        /// </summary>
        public static bool LoadState(GameState state)
        {
            try
            {
                GameStateSerializedData data = (GameStateSerializedData)LoadSerializableObject(SAVE_FILENAME);
                data.toState(state);
                return true;
            }
            catch( Exception ex )
            {
                Debug.LogError( ex );
                // A missing file or an isolated storage error counts as having no save yet; any
                // other failure copies the save file beside itself with a .backup suffix.
                if( !(ex is FileNotFoundException) && !(ex is IsolatedStorageException) )
                {
                    // Try to copy an error backup for later analysis.
                    try
                    {
                        String savePath = Application.persistentDataPath + "/" + SAVE_FILENAME;
                        File.Copy( savePath, savePath+".backup" );
                    }
                    catch( Exception copyEx )
                    {
                        Debug.LogError( copyEx );
                    }
                }
            }
            return false;
        }

        private static void SaveSerializableObject( object obj, String filename )
        {
            IFormatter formatter = new BinaryFormatter();
            // File.Create overwrites any existing save file at that path.
            using( Stream stream = File.Create( Application.persistentDataPath + "/" + filename ) )
            {
                formatter.Serialize( stream, obj );
            }
        }

        private static object LoadSerializableObject( String filename )
        {
            IFormatter formatter = new BinaryFormatter();
            using( Stream stream = File.OpenRead( Application.persistentDataPath + "/" + filename ) )
            {
                return formatter.Deserialize( stream );
            }
        }

        private static void SaveGruntMessage( GruntMessage message, String filename )
        {
            using( MemoryStream memoryStream = new MemoryStream() )
            using( GruntWriter gw = new GruntWriter( memoryStream ) )
            {
                message.WriteAll( gw );
                byte[] objBytes = memoryStream.ToArray();
                using( Stream stream = File.Create( Application.persistentDataPath + "/" + filename ) )
                using( BinaryWriter bw = new BinaryWriter( stream ) )
                {
                    byte[] wrapped = wrapper.WrapOut( objBytes );
                    // The wrapped length is written first as a 4-byte int so that the reader knows
                    // how many bytes follow.
                    bw.Write( wrapped.Length );
                    bw.Write( wrapped );
                }
            }
        }

        private static GruntMessage LoadGruntMessage(String filename)
        {
            using( Stream stream = File.OpenRead( Application.persistentDataPath + "/" + filename ) )
            using( BinaryReader br = new BinaryReader( stream ) )
            {
                // Reads the length prefix that SaveGruntMessage wrote; ReadBytes returns fewer
                // bytes if the file ends early.
                int wrappedLength = br.ReadInt32();
                byte[] wrapped = br.ReadBytes( wrappedLength );

                // Unwrap and parse the data.
                byte[] unwrapped = wrapper.WrapIn( wrapped );
                using( MemoryStream m = new MemoryStream( unwrapped ) )
                {
                    // The unwrapped bytes are parsed from an in-memory stream.
                    return MessageFactory.Instance.ReadMessage( m );
                }
            }
        }
    }
}
