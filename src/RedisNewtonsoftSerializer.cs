/*
 * Turns objects into UTF-8 JSON bytes and back with Json.NET, for values stored in Redis. One
 * settings object is fixed at construction and shared by both directions.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CommonUtilities
{
    public class RedisNewtonsoftSerializer
    {
        static readonly Encoding encoding = Encoding.UTF8;
        readonly JsonSerializerSettings settings;

        public RedisNewtonsoftSerializer() : this(null) { }

        /// <param name="settings">If null passed, default is JsonSerializerSettings.</param>
        public RedisNewtonsoftSerializer(JsonSerializerSettings settings)
        {
            this.settings = settings ?? new JsonSerializerSettings();
        }

        public byte[] Serialize(object item)
        {
            // Passing the runtime type serializes the members of the actual object, not only those
            // of its declared type. A null item gives a null type and serializes to the JSON text
            // "null".
            Type type = item?.GetType();

            var jsonString = JsonConvert.SerializeObject(item, type, settings);
            return encoding.GetBytes(jsonString);
        }

        public T Deserialize<T>(byte[] serializedObject)
        {
            return JsonConvert.DeserializeObject<T>(encoding.GetString(serializedObject), settings);
        }
    }
}
