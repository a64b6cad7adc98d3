/*
 * Json.NET binder and converters that deal with type information. OpenSaveDataTypeBinder resolves
 * $type names through a cache and retries types of one named assembly in a fallback assembly.
 * BaseClassConverter applies the same fallback when it creates the object for a member declared
 * with a base type. ServerTypeConverter writes Type values as names, and
 * TimeSpanObjectJsonConverter writes TimeSpan values as text and parses them back.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace CommonUtilities
{
    public class OpenSaveDataTypeBinder : DefaultSerializationBinder
    {
        /// <summary>
        /// Created on first access; the constructor is private, so Instance is the only way to
        /// obtain a binder.
        /// </summary>
        static private OpenSaveDataTypeBinder _instance;
        static public OpenSaveDataTypeBinder Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new OpenSaveDataTypeBinder();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Keyed by assembly name and type name joined with '|'. It holds direct binds and
        /// successful fallbacks; failed lookups are not stored, so they are retried on every call.
        /// </summary>
        ConcurrentDictionary<string, Type> _cache = new ConcurrentDictionary<string, Type>();

        OpenSaveDataTypeBinder()
        {
        }

        /// <summary>
        /// Checks the cache first, then the default binder. If the default binder throws and the
        /// assembly name matches the one tested below, the same type name is bound in the fallback
        /// assembly and cached under the original key. Any other failure, or a failing fallback,
        /// propagates.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            string fullTypeName = assemblyName + "|" + typeName;
            if (_cache.TryGetValue(fullTypeName, out var ret))
            {
                return ret;
            }

            try
            {
                ret = base.BindToType(assemblyName, typeName);
                _cache[fullTypeName] = ret;
                return ret;
            }
            catch (Exception)
            {
                if (assemblyName == "Forguncy")
                {
                    ret = base.BindToType("ServerDesignerCommon", typeName);
                    _cache[fullTypeName] = ret;
                    return ret;
                }

                throw;
            }
        }
    }

    public class TimeSpanObjectJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TimeSpan) || objectType == typeof(TimeSpan?);
        }

        /// <summary>
        /// A JSON null gives null even for a non-nullable target. Otherwise the token must be a
        /// string that TimeSpan.Parse accepts, e.g. "01:30:00" for ninety minutes.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.Value == null)
            {
                return null;
            }
            else
            {
                return TimeSpan.Parse(reader.Value as string);
            }
        }

        /// <summary>
        /// A null value is written as an empty string, not as JSON null.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            string writeValue = string.Empty;
            if (value != null)
            {
                writeValue = ((TimeSpan)value).ToString();
            }
            writer.WriteValue(writeValue);
        }
    }

    /// <summary>
    /// Reads a member declared as TBaseType. When a $type property is present, the named type is
    /// created and must derive from TBaseType; otherwise a TDefaultType is created. The whole
    /// object is then populated into the new instance. Since CanWrite is false, writing is left to
    /// the default serializer.
    /// </summary>
    public class BaseClassConverter<TBaseType, TDefaultType> : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TBaseType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jsonObject = JObject.Load(reader);

            object target;
            if(jsonObject["$type"] != null)
            {
                var typeName = jsonObject["$type"].Value<string>();
                var t = Type.GetType(typeName, false);
                // The retry happens only when the name ends with exactly that assembly suffix, and
                // the replacement swaps in the fallback assembly name.
                if(t == null && typeName.EndsWith(", Forguncy"))
                {
                    t = Type.GetType(typeName.Replace(", Forguncy", ", ServerDesignerCommon"), false);
                }
                // A type that cannot be resolved, or one unrelated to TBaseType, fails here
                // instead of producing an object of the wrong type.
                if (t == null || !typeof(TBaseType).IsAssignableFrom(t))
                {
                    throw new JsonSerializationException($"Type '{typeName}' is not compatible with '{typeof(TBaseType)}'.");
                }
                // Activator.CreateInstance needs a parameterless constructor on the resolved type.
                target = Activator.CreateInstance(t);
            }
            else
            {
                target = Activator.CreateInstance<TDefaultType>();
            }
            serializer.Populate(jsonObject.CreateReader(), target);
            return target;
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Writes Type values only; ReadJson throws, so a Type cannot be read back through this
    /// converter.
    /// </summary>
    public class ServerTypeConverter : JsonConverter
    {
        private static ServerTypeConverter _instance;
        public static ServerTypeConverter Instance
        {
            get
            {
                _instance = _instance ?? new ServerTypeConverter();
                return _instance;
            }
        }

        public override bool CanConvert(Type objectType)
        {
            // IsAssignableFrom also matches subclasses of Type, which covers the runtime type
            // objects returned by typeof and GetType.
            return typeof(Type).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Types from the core library are written by full name alone, e.g. System.String, and
        /// every other type keeps its assembly-qualified name. The comparison is against one exact
        /// assembly identity string, so any other core library identity falls through to the long
        /// form.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var type = value as Type;
            if(type.Assembly.FullName == "System.Private.CoreLib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e")
            {
                writer.WriteValue(type.FullName);
                return;
            }

            writer.WriteValue(type.AssemblyQualifiedName);
        }
    }
}
