/*
 * Serializes objects to JSON strings or files and reads them back with Json.NET. The string writer
 * and the file writer follow one pattern: by default they replace the settings' converters with
 * UtcDateJsonConverter, which writes DateTime as an OLE Automation date number and TimeSpan as a
 * number of days, and then add any extra converters. The plain readers set only
 * DateTimeZoneHandling.Local. The WithTypeNameHandlingAuto readers also honour $type names and
 * resolve them through OpenSaveDataTypeBinder.Instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.IO;
using System.Linq;

namespace CommonUtilities
{
    /// <summary>
    /// Json 工具
    /// </summary>
    public static class JsonUtilities
    {
        /// <summary>
        /// DateTime values are written as OLE Automation date doubles with no time-zone adjustment,
        /// and TimeSpan values as total days, e.g. six hours is 0.25.
        /// </summary>
        public class UtcDateJsonConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(DateTime) || objectType == typeof(DateTime?) || objectType == typeof(TimeSpan) || objectType == typeof(TimeSpan?);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.Value == null)
                {
                    return null;
                }

                if (objectType == typeof(DateTime) || objectType == typeof(DateTime?))
                {
                    return DateTime.FromOADate(Convert.ToDouble(reader.Value));
                }

                // Reaching this line means the target is TimeSpan or TimeSpan?, because CanConvert
                // admits nothing else.
                return TimeSpan.FromDays(Convert.ToDouble(reader.Value));
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value == null)
                {
                    // Writes a literal JSON null.
                    writer.WriteRawValue("null");
                    return;
                }

                if (value is TimeSpan timeSpan)
                {
                    writer.WriteValue(timeSpan.TotalDays);
                    return;
                }

                // Any value reaching this line is a DateTime, because CanConvert admits only
                // DateTime and TimeSpan types and a boxed DateTime? unboxes as DateTime.
                DateTime date = (DateTime)value;
                writer.WriteValue(date.ToOADate());
            }
        }

        /// <summary>
        /// 把对象转换为 Json 字符串
        /// </summary>
        /// <param name="obj">要转换的对象</param>
        /// <param name="useUTCDateJsonConverter">是否使用 UTC 日期转换器。不序列化为 ISO 字符串，而是使用 1900.0.0 为基准的浮点数（精确到个位数）。</param>
        /// <returns></returns>
        public static string GetJsonString(object obj, bool useUTCDateJsonConverter = true)
        {
            // Passing null converters leads to the overload that builds the default settings.
            return GetJsonString(obj, useUTCDateJsonConverter, null);
        }

        /// <summary>
        /// Changes the settings object it is given. With the flag on, any converters already in the
        /// settings are discarded and replaced by UtcDateJsonConverter. Extra converters are then
        /// merged with Union, which drops a converter instance that is already present. The output
        /// has no indentation.
        /// </summary>
        public static string GetJsonString(object obj, bool useUTCDateJsonConverter, JsonConverter[] converters, JsonSerializerSettings settings)
        {
            if (useUTCDateJsonConverter)
            {
                settings.Converters = new JsonConverter[] { new UtcDateJsonConverter() };
            }
            if (converters != null)
            {
                settings.Converters = settings.Converters.Union(converters).ToArray();
            }
            return JsonConvert.SerializeObject(obj, Formatting.None, settings);
        }

        public static string GetJsonString(object obj, bool useUTCDateJsonConverter, JsonConverter[] converters)
        {
            // DefaultValueHandling.Ignore leaves out members that equal their default, e.g. 0,
            // false or null, so a reader must treat a missing member as that default.
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
                // 对象有子类重载时，序列化后，必须记录好实际类型，否则反序列化要获得 ConditionItem 子类对象，会出错。
                TypeNameHandling = TypeNameHandling.Auto
            };

            return GetJsonString(obj, useUTCDateJsonConverter, converters, settings);
        }

        /// <summary>
        /// A null string returns default(T) instead of throwing, and date strings are converted to
        /// local time.
        /// </summary>
        public static T FromJsonString<T>(string str)
        {
            if (str == null)
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(str, new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Local });
        }

        /// <summary>
        /// Changes the settings in the same way as the string overload: with the flag on, existing
        /// converters are replaced, and extra converters are merged in afterwards.
        /// </summary>
        public static void SaveJsonToFile(string fileName, object obj, bool useUTCDateJsonConverter, JsonConverter[] converters, JsonSerializerSettings settings)
        {
            if (useUTCDateJsonConverter)
            {
                settings.Converters = new JsonConverter[] { new UtcDateJsonConverter() };
            }
            if (converters != null)
            {
                settings.Converters = settings.Converters.Union(converters).ToArray();
            }
            SaveJsonToFile(fileName, obj, settings);
        }

        /// <summary>
        /// 核心的 Json 序列化方法，所有 SaveJsonToFile 方法最终都会用这个方法来序列化
        /// </summary>
        public static void SaveJsonToFile(string fileName, object obj, JsonSerializerSettings settings)
        {
            // File.CreateText overwrites an existing file. The JSON writer is disposed before the
            // file writer, so the output is flushed before the file closes.
            using (StreamWriter fileStream = File.CreateText(fileName))
            using (JsonWriter jsonWriter = new JsonTextWriter(fileStream))
            {
                JsonSerializer serializer = JsonSerializer.CreateDefault(settings);
                serializer.Serialize(jsonWriter, obj);
            }
        }

        /// <summary>
        /// 从文件中读取对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fileName"></param>
        /// <param name="settings">An optional JsonSerializerSettings</param>
        /// <returns></returns>
        public static T ReadObjectFromFile<T>(string fileName, JsonSerializerSettings settings = null)
        {
            // Used when no settings are passed; no converters are added and dates are read as
            // local time.
            if (settings == null)
            {
                settings = new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Local };
            }

            using (FileStream fileStream = File.OpenRead(fileName))
            using (StreamReader textReader = new StreamReader(fileStream))
            using (JsonReader jsonReader = new JsonTextReader(textReader))
            {
                JsonSerializer serializer = JsonSerializer.CreateDefault(settings);
                return serializer.Deserialize<T>(jsonReader);
            }
        }

        /// <summary>
        /// Reads files written with TypeNameHandling.Auto; the binder lets a $type naming the
        /// assembly handled in OpenSaveDataTypeBinder still resolve.
        /// </summary>
        public static T ReadObjectFromFileWithTypeNameHandlingAuto<T>(string fileName)
        {
            return ReadObjectFromFile<T>(fileName, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                DateTimeZoneHandling = DateTimeZoneHandling.Local,
                SerializationBinder = OpenSaveDataTypeBinder.Instance
            });
        }

        /// <summary>
        /// Returns default(T) for a null string, like FromJsonString, but also honours $type names
        /// through the same binder.
        /// </summary>
        public static T FromJsonStringWithTypeNameHandlingAuto<T>(string str)
        {
            if (str == null)
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(str, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                DateTimeZoneHandling = DateTimeZoneHandling.Local,
                SerializationBinder = OpenSaveDataTypeBinder.Instance
            });
        }
    }
}
