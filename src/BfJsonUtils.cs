/*
 * Serializes objects to JSON and back through one shared settings object, so every call uses ISO
 * dates, unspecified time-zone handling and a private converter for short, int, long, decimal,
 * double and float values and their nullable forms. On write, the converter emits each number as
 * raw text with trailing fractional zeros removed. On read, it loads the token, trims it the same
 * way and parses it to the requested type. The file overloads open the file and reuse the string
 * overloads; before writing, they create a missing parent directory.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Evvonex.Base.Utils
{
    public static class BfJsonUtils
    {
        private class NumbericConverter : JsonConverter
        {
            private static readonly Type[] convertTypes = new[] { typeof(short), typeof(short?), typeof(int), typeof(int?), typeof(long), typeof(long?), typeof(decimal), typeof(decimal?), typeof(double), typeof(double?), typeof(float), typeof(float?) };
            /// <summary>
            /// Only text with a decimal point is trimmed, zeros first and then a left-over point:
            /// "1.500" gives "1.5", "2.000" gives "2." and then "2", while "100" is kept as it is
            /// because it has no point.
            /// </summary>
            private static string GetNumbericString(string numStr)
            {
                if (numStr.Contains('.'))
                {
                    numStr = numStr.TrimEnd(new char[] { '0' }).TrimEnd(new char[] { '.' });
                }
                return numStr;
            }
            #region JsonConverter
            public override bool CanConvert(Type objectType)
            {
                return convertTypes.Contains(objectType);
            }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var jValue = Newtonsoft.Json.Linq.JValue.Load(reader).ToString();
                // A JSON null or blank token ends up here. Nullable targets are generic types
                // (Nullable<T>), so they get null, while plain value types throw.
                if (string.IsNullOrWhiteSpace(jValue))
                {
                    if (objectType.IsGenericType)
                    {
                        return null;
                    }
                    throw new JsonSerializationException("Error converting value {null} to type '" + objectType.Name + "'");
                }

                // Trimming before parsing lets a value like "3.0" parse as int 3, which int.Parse
                // would reject with the zeros still there.
                jValue = GetNumbericString(jValue);

                if (objectType == typeof(decimal) || objectType == typeof(decimal?))
                {
                    return decimal.Parse(jValue);
                }

                if (objectType == typeof(int) || objectType == typeof(int?))
                {
                    return int.Parse(jValue);
                }

                if (objectType == typeof(long) || objectType == typeof(long?))
                {
                    return long.Parse(jValue);
                }

                if (objectType == typeof(short) || objectType == typeof(short?))
                {
                    return short.Parse(jValue);
                }

                if (objectType == typeof(double) || objectType == typeof(double?))
                {
                    return double.Parse(jValue);
                }

                if (objectType == typeof(float) || objectType == typeof(float?))
                {
                    return float.Parse(jValue);
                }

                throw new JsonSerializationException("Unexpected Object type: " + objectType.Name);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // The value is written raw, so the trimmed text goes into the output unquoted, as
                // a JSON number; the invariant culture keeps its decimal point a point.
                writer.WriteRawValue(GetNumbericString(Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
            #endregion
        }



        private static readonly NumbericConverter numbericConverter = new NumbericConverter();

        private static readonly JsonSerializerSettings _serializerSettings = new JsonSerializerSettings
        {
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateParseHandling = DateParseHandling.DateTime,
            DateTimeZoneHandling = DateTimeZoneHandling.Unspecified,
            Converters = new[] { numbericConverter }
        };

        public static string Serializer(object data)
        {
            return JsonConvert.SerializeObject(data, _serializerSettings);
        }

        public static void Serializer(FileInfo file, object data)
        {
            if (file.DirectoryName != string.Empty && !Directory.Exists(file.DirectoryName))
            {
                Directory.CreateDirectory(file.DirectoryName);
            }
            // FileMode.Create replaces any existing file, so old content longer than the new JSON
            // does not remain at the end.
            using (var fStream = file.Open(FileMode.Create, FileAccess.Write))
            {
                var serStr = Serializer(data);
                var sw = new StreamWriter(fStream);
                sw.Write(serStr);
                sw.Flush();
            }
        }

        public static T Deserialize<T>(string input)
        {
            return JsonConvert.DeserializeObject<T>(input, _serializerSettings);
        }

        public static object Deserialize(string input, Type t)
        {
            return JsonConvert.DeserializeObject(input, t, _serializerSettings);
        }

        /// <summary>
        /// Reads the whole file into memory and goes through the string overload, so the same
        /// converter and date settings apply as for string input.
        /// </summary>
        public static object Deserialize(FileInfo file, Type t)
        {
            using (var fStream = file.OpenRead())
            {
                using (var sr = new StreamReader(fStream))
                {
                    return Deserialize(sr.ReadToEnd(), t);
                }
            }
        }
    }
}
