/*
 * Turns an object graph into a JSON string without outside libraries. GetJsonString builds a fresh
 * serializer, and its SerializeObject picks a writer by runtime type. It recurses through
 * dictionaries and sequences, all appending to one StringBuilder. A depth counter shared by the
 * recursion stops graphs nested more than 50 levels deep, and unrecognized types are written as
 * their string form in quotes.
 */
namespace AudioNote.Util
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// A simple, dependency-free JSON serialization class
    /// </summary>
    internal class SimpleJsonSerializer
    {
        /// <summary>
        /// The top-level value counts as level 1, so a value nested 51 levels deep throws.
        /// </summary>
        private const int MAX_RECURSION_LEVEL = 50;

        /// <summary>
        /// Return a JSON representation of the passed object.
        /// </summary>
        /// <returns>The JSON string.</returns>
        /// <param name="obj">The object to convert to JSON.</param>
        public static string GetJsonString(object obj)
        {
            SimpleJsonSerializer serializer = new SimpleJsonSerializer();

            serializer.SerializeObject(obj);

            return serializer.sb.ToString();
        }

        /// <summary>
        /// The constructor is private, so each serialization gets its own builder and depth counter
        /// through GetJsonString.
        /// </summary>
        private SimpleJsonSerializer()
        {
            sb = new StringBuilder();
            recursionLevel = 0;
        }

        private void SerializeObject(object obj)
        {
            recursionLevel++;
            if (recursionLevel > MAX_RECURSION_LEVEL)
            {
                throw new ArgumentException("Maximum recursion level reached");
            }

            if (obj == null)
            {
                sb.Append("null");
            }
            else
            {
                // Signed integers widen to long and unsigned ones to ulong, so each value prints
                // exactly. byte and sbyte are not listed here and fall through to the
                // quoted-string branch.
                if (obj is short || obj is int || obj is long)
                {
                    SerializeInt(Convert.ToInt64(obj));
                }
                else if (obj is ushort || obj is uint || obj is ulong)
                {
                    SerializeInt(Convert.ToUInt64(obj));
                }
                else if (obj is float || obj is double)
                {
                    SerializeFloat(Convert.ToDouble(obj));
                }
                else if (obj is bool)
                {
                    SerializeBool((bool)obj);
                }
                else if (obj is string)
                {
                    SerializeString((string) obj);
                }
                else if (obj is IDictionary)
                {
                    SerializeDictionary((IDictionary) obj);
                }
                else if (obj is IEnumerable)
                {
                    // This branch is reached only after the string and dictionary checks. Both of
                    // those types implement IEnumerable and would otherwise be written as arrays
                    // of characters or of entries.
                    SerializeArray((IEnumerable) obj);
                }
                else
                {
                    // Anything else, such as a decimal or a char, is written as a JSON string, so
                    // the char x becomes "x".
                    SerializeString(Convert.ToString(obj));
                }
            }
            recursionLevel--;
        }

        private void SerializeString(string str)
        {
            sb.Append('\"');

            foreach (char c in str)
            {
                if (char.IsControl(c))
                {
                    sb.Append(String.Format("\\u{0:x4}", (int)c));
                }
                else if (Array.IndexOf(ESCAPED_CHARS, c) >= 0)
                {
                    sb.Append('\\');
                    sb.Append(c);
                }
                else
                {
                    sb.Append(c);
                }
            }
            sb.Append('\"');
        }

        private void SerializeDictionary(IDictionary dict)
        {
            sb.Append('{');

            bool first = true;
            foreach (DictionaryEntry entry in dict)
            {
                if (!first)
                {
                    sb.Append(',');
                }
                else
                {
                    first = false;
                }
                // Keys are turned into strings, so the keys 1 and "1" both produce the name "1",
                // and the output repeats it.
                SerializeString(Convert.ToString(entry.Key));
                sb.Append(':');
                SerializeObject(entry.Value);
            }
            sb.Append('}');
        }

        private void SerializeArray(IEnumerable array)
        {
            sb.Append('[');

            bool first = true;
            foreach (object obj in array)
            {
                // A comma goes before every element but the first, so a list of 1 and 2 becomes
                // [1,2] and an empty list becomes [].
                if (!first)
                {
                    sb.Append(',');
                }
                else
                {
                    first = false;
                }
                SerializeObject(obj);
            }
            sb.Append(']');
        }

        private void SerializeInt(long value)
        {
            sb.Append(value.ToString("D", CultureInfo.InvariantCulture));
        }

        private void SerializeInt(ulong value)
        {
            sb.Append(value.ToString("D", CultureInfo.InvariantCulture));
        }

        private void SerializeFloat(double value)
        {
            // Invariant culture keeps the decimal point as '.' whatever the device locale, so 0.5
            // is written as 0.5.
            sb.Append(value.ToString("G", CultureInfo.InvariantCulture));
        }

        private void SerializeBool(bool value)
        {
            sb.Append(value ? "true" : "false");
        }

        private static readonly char[] ESCAPED_CHARS = new [] { '"', '\\', '\b', '\f', '\n', '\r', '\t' };

        private StringBuilder sb;
        private int recursionLevel;
    }

}
