/*
 * Reads and writes collections of IBinarySerializable items in a length-prefixed binary format.
 * Writers emit an Int32 count and then each item's own Write output. Readers read the count,
 * create each item with new T() and let it Read its fields in the same order. No type information
 * is stored, so every read must use the same item type as the matching write.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;

namespace PhotoWeather.Classes
{
    public interface IBinarySerializable
    {
        void Write(BinaryWriter writer);
        void Read(BinaryReader reader);
    }
    public static class BinarySerializerExtensions
    {
        public static List<T> ReadList<T>(this BinaryReader reader) where T : IBinarySerializable, new()
        {
            var count = reader.ReadInt32();
            // A count of zero or less returns null rather than an empty list. A null or empty list
            // written by WriteList therefore reads back as null.
            if (count > 0)
            {
                var result = new List<T>();
                for (int i = 0; i < count; i++)
                {
                    var item = new T();
                    item.Read(reader);
                    result.Add(item);
                }
                return result;
            }
            return null;
        }


        /// <summary>
        /// Uses the same format as ReadList; only the collection type differs, so data written by
        /// either WriteList overload can be read by either reader.
        /// </summary>
        public static ObservableCollection<T> ReadObservableCollection<T>(this BinaryReader reader) where T : IBinarySerializable, new()
        {
            var count = reader.ReadInt32();
            if (count > 0)
            {
                var result = new ObservableCollection<T>();
                for (int i = 0; i < count; i++)
                {
                    var item = new T();
                    item.Read(reader);
                    result.Add(item);
                }
                return result;
            }
            return null;
        }

        public static void WriteList<T>(this BinaryWriter writer, List<T> list) where T : IBinarySerializable
        {
            if (list != null)
            {
                writer.Write(list.Count);
                foreach (var item in list)
                {
                    item.Write(writer);
                }
            }
            else
            {
                // Null is written as count 0, so it cannot be told apart from an empty list.
                writer.Write(0);
            }
        }
        public static void WriteList<T>(this BinaryWriter writer, ObservableCollection<T> list) where T : IBinarySerializable
        {
            if (list != null)
            {
                writer.Write(list.Count);
                foreach (var item in list)
                {
                    item.Write(writer);
                }
            }
            else
            {
                writer.Write(0);
            }
        }

    }
}
