/*
 * Holds string-keyed values for passing test parameters and results remotely, in two forms.
 * ToString builds pipe-delimited key|type|value text and the string constructor parses it back.
 * GetObjectData writes numbered Key/Type/Value entries and the protected constructor reads them.
 * Both forms carry each value as text with a type tag, convert it back by that tag and use the
 * invariant culture for numbers. The two derived classes add no members and only pass each
 * constructor through to this base.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;

namespace VALVAVEL.Core.Diagnostics.RemoteTestingV4
{
    /// <summary>
    /// Used for remote test passing of test parameters data
    /// </summary>
    [Serializable]
    public class RemoteTestDictionary : Dictionary<string, object>, ISerializable
    {
        public RemoteTestDictionary()
        {
        }

        public override string ToString()
        {
            // Builds a flat sequence such as "a|int|5|b|bool|true" for a=5, b=true, which the
            // string constructor splits into six fields and reads back as two entries.
            var builder = new StringBuilder();
            // Makes the separator go only between entries, so the text has no leading or trailing
            // '|'.
            bool hadOne = false;
            foreach (string key in Keys)
            {
                if (hadOne) builder.Append("|");
                hadOne = true;

                builder.Append(key);
                // Every value must be non-null, since the type is taken from the value itself
                // before any check.
                Type keyType = this[key].GetType();
                if (keyType == typeof(string))
                {
                    builder.Append("|string|");
                    builder.Append(this[key] as string);
                }
                else if (keyType == typeof(Int32))
                {
                    builder.Append("|int|");
                    builder.Append(((int) this[key]).ToString(CultureInfo.InvariantCulture));
                }
                else if (keyType == typeof(Double))
                {
                    builder.Append("|double|");
                    builder.Append(((double) this[key]).ToString(CultureInfo.InvariantCulture));
                }
                else if (keyType == typeof(bool))
                {
                    builder.Append("|bool|");
                    builder.Append(((bool) this[key]) ? "true" : "false");
                }
                else if (keyType == typeof(DateTime))
                {
                    builder.Append("|date|");
                    var date = (DateTime) this[key];
                    // Writes year, month and day zero-padded to 4, 2 and 2 digits, dropping the
                    // time of day; the "date" case in the string constructor splits this on '-'.
                    builder.Append(string.Format("{0:d4}-{1:d2}-{2:d2}", date.Year, date.Month, date.Day));
                }
                else throw new ArgumentOutOfRangeException("test parameters must be of type string, int, double, bool, or DateTime");
            }

            return builder.ToString();
        }


        public RemoteTestDictionary(string serializedValues)
        {
            // Expects the layout ToString produces: three fields per entry, in key, type, value
            // order.
            string[] fields = serializedValues.Split('|');

            int field = 0;
            // Each pass takes exactly three fields, so "a|int|5|b|bool|true" gives six fields and
            // two passes, starting at 0 and then 3.
            while (field < fields.Length - 1)
            {
                string key = fields[field++];
                string type = fields[field++];
                string value = fields[field++];

                object newValue;
                switch (type)
                {
                    case "int": newValue = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                        break;
                    case "double": newValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                        break;
                    // Only the exact lowercase text "true" gives true; any other text becomes
                    // false.
                    case "bool": newValue = value.Equals("true");
                        break;
                    case "date": 
                        var dates = value.Split('-');
                        newValue = new DateTime(Convert.ToInt32(dates[0]), Convert.ToInt32(dates[1]), Convert.ToInt32(dates[2]));
                        break;
                    case "string": 
                    // Unknown type tags fall back to storing the raw text, the same as "string".
                    default:
                        newValue = value;
                        break;
                }

                // Add throws on a key that is already present, so a text with a repeated key
                // fails.
                Add(key, newValue);
            }
        }


        /// <summary>
        /// Reads the Count and Key/Type/Value entries written by GetObjectData. Values travel as
        /// text in the invariant culture and are converted back by type name.
        /// </summary>
        protected RemoteTestDictionary(SerializationInfo info, StreamingContext ctxt)
        {
            int count = info.GetInt32("Count");
            for (int i = 0; i < count; i++)
            {
                string key = info.GetString("Key" + i);
                string type = info.GetString("Type" + i);
                string value = info.GetString("Value" + i);

                object newValue;
                switch (type)
                {
                    // Int64 and Int16 values come back as int, and an Int64 outside the int range
                    // makes Convert.ToInt32 throw OverflowException; Single likewise comes back as
                    // double.
                    case "System.Int64":
                    case "System.Int32":
                    case "System.Int16":
                        newValue = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                        break;
                    case "System.Double":
                    case "System.Single":
                        newValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                        break;
                    case "System.Decimal":
                        newValue = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                        break;
                    case "System.Boolean":
                        // Convert.ToString wrote "True" or "False", which Convert.ToBoolean reads
                        // back without regard to case.
                        newValue = Convert.ToBoolean(value);
                        break;
                    case "System.DateTime":
                        newValue = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                        break;
                    default:
                        // Any type name not listed, including System.String, is restored as its
                        // text.
                        newValue = value;
                        break;
                }

                Add(key, newValue);
            }
        }


        /// <summary>
        /// Writes entries in key-enumeration order, and i numbers each Key/Type/Value triple so the
        /// serialization constructor can read them back with the same index.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Count", Count);
            int i = 0;
            foreach (string key in Keys)
            {
                info.AddValue("Key" + i, key);
                // GetType().ToString() gives the full type name, such as "System.Int32", which
                // matches the case labels in the serialization constructor.
                info.AddValue("Type" + i, this[key].GetType().ToString());
                // Doubles are written in round-trip form, so no digits are lost.
                info.AddValue("Value" + i, this[key] is double ? ((double) this[key]).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(this[key], CultureInfo.InvariantCulture));
                i++;
            }
        }
    }




    /// <summary>
    /// Used for remote test passing of test parameters data
    /// </summary>
    [Serializable]
    public class RemoteTestParameters : RemoteTestDictionary
    {
        public RemoteTestParameters() : base()
        {
        }


        public RemoteTestParameters(string serializedValues) : base(serializedValues)
        {
        }


        /// <summary>
        /// The serialization runtime looks for this constructor on the concrete type, so a
        /// RemoteTestParameters instance can only be deserialized through it.
        /// </summary>
        protected RemoteTestParameters(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }




    /// <summary>
    /// Used for remote test passing of test results
    /// </summary>
    [Serializable]
    public class RemoteTestResults : RemoteTestDictionary
    {
        public RemoteTestResults() : base()
        {
        }


        public RemoteTestResults(string serializedValues) : base(serializedValues)
        {
        }


        /// <summary>
        /// Needed for the same reason as in RemoteTestParameters: deserializing a RemoteTestResults
        /// instance calls this constructor on that type.
        /// </summary>
        protected RemoteTestResults(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
