/*
 * Both readPlist overloads hand raw bytes to PropertyListParser, which accepts either format, and
 * pass the root object to ToValue. ToValue descends recursively through dictionaries and arrays.
 * writeXml and writeBinary go the other way through ToNSObject, which rebuilds the tree before it
 * is serialized. A round trip is not exact: UID values come back as byte[] and are written as
 * data, every integer is stored as a 64-bit number, and decimal passes through double.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Claunia.PropertyList;

namespace ToolsHelper.Plist
{
    /// <summary>
    /// Reads XML or binary property lists into plain .NET values and writes them back:
    /// dict = Dictionary&lt;string, object&gt;, array = List&lt;object&gt;, string, int (long when larger),
    /// double, bool, DateTime, data = byte[].
    /// </summary>
    public static class PListReadWrite
    {
        public static object readPlist(string path)
        {
            // The whole file is read into memory first; a missing file throws from
            // File.ReadAllBytes.
            return ToValue(PropertyListParser.Parse(File.ReadAllBytes(path)));
        }

        public static object readPlist(byte[] data)
        {
            return ToValue(PropertyListParser.Parse(data));
        }

        public static string writeXml(object value)
        {
            return ToNSObject(value).ToXmlPropertyList();
        }

        public static void writeBinary(object value, string path)
        {
            File.WriteAllBytes(path, BinaryPropertyListWriter.WriteToArray(ToNSObject(value)));
        }

        /// <summary>
        /// A null node gives null, the only way a null can appear in the result.
        /// </summary>
        private static object ToValue(NSObject obj)
        {
            if (obj == null)
            {
                return null;
            }
            NSDictionary dict = obj as NSDictionary;
            if (dict != null)
            {
                Dictionary<string, object> result = new Dictionary<string, object>();
                foreach (KeyValuePair<string, NSObject> pair in dict)
                {
                    // Nested dictionaries and arrays are converted by the same method, so the
                    // whole tree becomes plain values.
                    result[pair.Key] = ToValue(pair.Value);
                }
                return result;
            }
            NSArray array = obj as NSArray;
            if (array != null)
            {
                List<object> result = new List<object>();
                foreach (NSObject item in array)
                {
                    result.Add(ToValue(item));
                }
                return result;
            }
            NSNumber number = obj as NSNumber;
            if (number != null)
            {
                // Booleans are tested first so that they come out as bool rather than as a number.
                if (number.isBoolean())
                {
                    return number.ToBool();
                }
                if (number.isInteger())
                {
                    long l = number.ToLong();
                    // For example, 42 comes back as int 42, while 5000000000 is above int.MaxValue
                    // (2147483647) and comes back as long.
                    if (l >= int.MinValue && l <= int.MaxValue)
                    {
                        return (int)l;
                    }
                    return l;
                }
                // A number that is neither boolean nor integer is returned as a double.
                return number.ToDouble();
            }
            NSString str = obj as NSString;
            if (str != null)
            {
                return str.Content;
            }
            NSDate date = obj as NSDate;
            if (date != null)
            {
                return date.Date;
            }
            NSData data = obj as NSData;
            if (data != null)
            {
                return data.Bytes;
            }
            UID uid = obj as UID;
            if (uid != null)
            {
                // The UID's raw bytes are returned, so writing this value back produces data, not
                // a UID.
                return uid.Bytes;
            }
            // Any other node type is returned as its ToString text.
            return obj.ToString();
        }

        private static NSObject ToNSObject(object value)
        {
            if (value == null)
            {
                // This also throws for a null inside a dictionary or list, because the recursion
                // reaches this check.
                throw new ArgumentNullException("value", "A property list has no null value.");
            }
            // An NSObject passes through unchanged, so values that are already built can be mixed
            // with plain ones.
            NSObject ns = value as NSObject;
            if (ns != null)
            {
                return ns;
            }
            // string is tested before IEnumerable; otherwise it would be treated as a sequence of
            // characters and become an array.
            if (value is string)
            {
                return new NSString((string)value);
            }
            if (value is bool)
            {
                return new NSNumber((bool)value);
            }
            // Each of these widens to Int64. ulong, ushort and sbyte are not listed and reach the
            // final exception.
            if (value is int || value is short || value is byte || value is long || value is uint)
            {
                return new NSNumber(Convert.ToInt64(value));
            }
            if (value is double || value is float || value is decimal)
            {
                return new NSNumber(Convert.ToDouble(value));
            }
            if (value is DateTime)
            {
                return new NSDate((DateTime)value);
            }
            // byte[] must come before the IEnumerable test, or it would become an array of numbers
            // instead of data.
            if (value is byte[])
            {
                return new NSData((byte[])value);
            }
            IDictionary dict = value as IDictionary;
            if (dict != null)
            {
                NSDictionary result = new NSDictionary();
                foreach (DictionaryEntry entry in dict)
                {
                    // Keys become text through ToString, since property list keys are strings.
                    result.Add(entry.Key.ToString(), ToNSObject(entry.Value));
                }
                return result;
            }
            // Any other sequence, including the List<object> that ToValue produces, becomes an
            // array.
            IEnumerable list = value as IEnumerable;
            if (list != null)
            {
                NSArray result = new NSArray();
                foreach (object item in list)
                {
                    result.Add(ToNSObject(item));
                }
                return result;
            }
            // Any other type, such as a custom class, is rejected, and its full type name is given
            // in the message.
            throw new ArgumentException("No property list type for " + value.GetType().FullName);
        }
    }
}
