// Stand-in for the Grunt networking library (not available here): GruntWriter writes objects as
// little-endian binary, property by property; GruntReader reads them back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace GalneZa.Grunt
{
    /// <summary>
    /// Writes straight through to the stream (nothing is buffered); Dispose leaves it open.
    /// </summary>
    public class GruntWriter : IDisposable
    {
        private readonly BinaryWriter writer;

        public GruntWriter(Stream stream)
        {
            writer = new BinaryWriter(stream, Encoding.UTF8, true);
        }

        public void WriteInt32(int value)
        {
            writer.Write(value);
        }

        /// <summary>
        /// Writes the object's Properties, each by its declared type.
        /// </summary>
        public void WriteObject(object obj)
        {
            WriteProperties(obj.GetType(), obj);
        }

        public void Dispose()
        {
            writer.Dispose();
        }

        /// <summary>
        /// Public instance properties with a public getter and setter, in declaration order.
        /// </summary>
        internal static PropertyInfo[] Properties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .OrderBy(p => p.MetadataToken)
                .ToArray();
        }

        internal static bool IsGeneric(Type type, Type definition)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == definition;
        }

        /// <summary>
        /// Value types as themselves (enums as Int32); a reference gets a presence flag first.
        /// </summary>
        private void Write(Type type, object value)
        {
            if (type.IsEnum)
            {
                writer.Write(Convert.ToInt32(value));
                return;
            }
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Int32: writer.Write((int)value); return;
                case TypeCode.Int64: writer.Write((long)value); return;
                case TypeCode.Int16: writer.Write((short)value); return;
                case TypeCode.Byte: writer.Write((byte)value); return;
                case TypeCode.Single: writer.Write((float)value); return;
                case TypeCode.Double: writer.Write((double)value); return;
                case TypeCode.Boolean: writer.Write((bool)value); return;
                case TypeCode.DateTime:
                    writer.Write(((DateTime)value).Ticks);
                    writer.Write((byte)((DateTime)value).Kind);
                    return;
            }
            if (!type.IsClass || type.IsArray)
            {
                throw new GruntException("Cannot write type " + type.FullName);
            }
            writer.Write(value != null);
            if (value == null)
            {
                return;
            }
            Type[] arguments = type.GetGenericArguments();
            if (type == typeof(string))
            {
                writer.Write((string)value);
            }
            else if (IsGeneric(type, typeof(List<>)))
            {
                writer.Write(((IList)value).Count);
                foreach (object item in (IList)value)
                {
                    Write(arguments[0], item);
                }
            }
            else if (IsGeneric(type, typeof(Dictionary<,>)))
            {
                writer.Write(((IDictionary)value).Count);
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    Write(arguments[0], entry.Key);
                    Write(arguments[1], entry.Value);
                }
            }
            else
            {
                WriteProperties(type, value);
            }
        }

        private void WriteProperties(Type type, object obj)
        {
            foreach (PropertyInfo property in Properties(type))
            {
                Write(property.PropertyType, property.GetValue(obj));
            }
        }
    }

    /// <summary>
    /// Mirror of GruntWriter; Dispose leaves the stream open.
    /// </summary>
    public class GruntReader : IDisposable
    {
        private readonly BinaryReader reader;

        public GruntReader(Stream stream)
        {
            reader = new BinaryReader(stream, Encoding.UTF8, true);
        }

        public int ReadInt32()
        {
            return reader.ReadInt32();
        }

        /// <summary>
        /// Creates the instance (non-public constructor allowed) and reads its properties; nested
        /// objects and collections replace those the constructor made.
        /// </summary>
        public object ReadObject(Type type)
        {
            object obj = Activator.CreateInstance(type, true);
            foreach (PropertyInfo property in GruntWriter.Properties(type))
            {
                property.SetValue(obj, Read(property.PropertyType));
            }
            return obj;
        }

        public void Dispose()
        {
            reader.Dispose();
        }

        private object Read(Type type)
        {
            if (type.IsEnum)
            {
                return Enum.ToObject(type, reader.ReadInt32());
            }
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Int32: return reader.ReadInt32();
                case TypeCode.Int64: return reader.ReadInt64();
                case TypeCode.Int16: return reader.ReadInt16();
                case TypeCode.Byte: return reader.ReadByte();
                case TypeCode.Single: return reader.ReadSingle();
                case TypeCode.Double: return reader.ReadDouble();
                case TypeCode.Boolean: return reader.ReadBoolean();
                case TypeCode.DateTime:
                    long ticks = reader.ReadInt64();
                    return new DateTime(ticks, (DateTimeKind)reader.ReadByte());
            }
            if (!type.IsClass || type.IsArray)
            {
                throw new GruntException("Cannot read type " + type.FullName);
            }
            if (!reader.ReadBoolean())
            {
                return null;
            }
            Type[] arguments = type.GetGenericArguments();
            if (type == typeof(string))
            {
                return reader.ReadString();
            }
            if (GruntWriter.IsGeneric(type, typeof(List<>)))
            {
                IList list = (IList)Activator.CreateInstance(type);
                for (int i = reader.ReadInt32(); i > 0; i--)
                {
                    list.Add(Read(arguments[0]));
                }
                return list;
            }
            if (GruntWriter.IsGeneric(type, typeof(Dictionary<,>)))
            {
                IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
                for (int i = reader.ReadInt32(); i > 0; i--)
                {
                    object key = Read(arguments[0]);
                    dictionary[key] = Read(arguments[1]);
                }
                return dictionary;
            }
            return ReadObject(type);
        }
    }
}
