using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Globalization;
using System.Xml.Serialization;

namespace CommonUtilities
{
    // This is a class for provide method to serialize and deserialize one object.
    public class SerializeHelper
    {
        /// <summary>
        /// Key is the assembly full name, a bar and the class name. A null result from a failed
        /// lookup is also stored, so a missing class is looked up only once.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Type> _typeCache = new ConcurrentDictionary<string, Type>();
        /// <summary>
        /// Only assemblies that loaded are stored. Assembly.Load throws on failure, so a missing
        /// assembly is tried again on each call.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Assembly> _assemblyCache = new ConcurrentDictionary<string, Assembly>();

        /// <summary>
        /// The lock, together with the second TryGetValue, lets each name be loaded and each key
        /// resolved only once when threads race.
        /// </summary>
        private static readonly object _assemblyCacheLock = new object();
        private static readonly object _typeCacheLock = new object();


        /// <summary>
        /// This attribute holds a string as Base64 of its UTF-16 bytes. It is used when the text
        /// has a character below 32.
        /// </summary>
        private const string STRING_TYPE_BASE64 = "Base64";

        /// <summary>
        /// Holds the messages of items that DeserializeList skipped because their type info failed
        /// to load. It is a set, so repeated failures are listed once. Callers must lock it.
        /// </summary>
        internal static HashSet<string> MissedAssemblyErrors { get; } = new HashSet<string>();


        /// <summary>
        /// Simple values, null included, become one element. A null propertyName writes the content
        /// into the current element with no wrapper. SerializeNewObjectInstance passes null only
        /// for non-simple objects, inside its own element.
        /// </summary>
        public static void Serialize(XmlWriter w, object obj, string propertyName)
        {
            if (IsSimpleType(obj))
            {
                SerializeProperty(w, propertyName, obj);
                return;
            }

            if (propertyName != null)
            {
                w.WriteStartElement(propertyName);
            }

            // The order of these checks matters. A type that is both an IList and an IDictionary
            // is written as a list, and collections win over IXmlSerializable.
            if (obj is IList)
            {
                IList list = obj as IList;

                for (int i = 0; i < list.Count; i++)
                {
                    // Every item records its runtime type, so a list holding mixed item types can
                    // be rebuilt.
                    SerializeNewObjectInstance(w, list[i], "Item");
                }
            }
            else if (obj is IKeyValueList)
            {
                IKeyValueList list = obj as IKeyValueList;

                for (int i = 0; i < list.Count; i++)
                {
                    // Each entry is a Key element followed by an Item element. The IKeyValueList
                    // overload of DeserializeList reads them back in this pairing.
                    w.WriteStartElement("Key");
                    w.WriteString(list.Keys[i]);
                    w.WriteEndElement();
                    SerializeNewObjectInstance(w, list[list.Keys[i]], "Item");
                }
            }
            else if (obj is IDictionary)
            {
                IDictionary list = obj as IDictionary;

                foreach (object key in list.Keys)
                {
                    // An entry is wrapped in a KeyValue so that key and value both carry type
                    // attributes. Deserialize reads these back as a List<KeyValue>.
                    SerializeNewObjectInstance(w, new KeyValue() { Key = key, Value = list[key] }, "Item");
                }
            }
            else if (obj is IXmlSerializable)
            {
                // The extra wrapper element is named after the runtime type's short name.
                w.WriteStartElement(obj.GetType().Name);
                (obj as IXmlSerializable).WriteXml(w);
                w.WriteEndElement();
            }
            else
            {
                List<PropertyDescriptor> l = new List<PropertyDescriptor>();
                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(obj);

                for (int i = 0; i < props.Count; i++)
                {
                    l.Add(props[i]);
                }

                // Sort to make the serialized xml have the same sequence even the property defined position is different.
                l.Sort((x, y) => x.Name.CompareTo(y.Name));

                for (int i = 0; i < l.Count; i++)
                {
                    PropertyDescriptor prop = l[i];
                    if (prop.SerializationVisibility == DesignerSerializationVisibility.Hidden)
                    {
                        continue;
                    }

                    object propertyValue = prop.GetValue(obj);

                    // An empty list writes nothing at all. On reading, that property keeps
                    // whatever content the target already has.
                    if (propertyValue is IList)
                    {
                        if ((propertyValue as IList).Count == 0)
                            continue;
                    }
                    else if (!prop.ShouldSerializeValue(obj))
                    {
                        continue;
                    }

                    if (propertyValue != null)
                    {
                        // Type info is written only when the runtime type differs from the
                        // declared one, after Nullable is unwrapped. A declared int? holding 5
                        // writes plain text, while a declared object holding 5 gets a type
                        // attribute and a Value child. Type properties are excluded because their
                        // runtime type never equals typeof(Type).
                        if (propertyValue.GetType() != SuperConverter.NullableUnwrap(prop.PropertyType) && prop.PropertyType != typeof(Type))
                        {
                            SerializeNewObjectInstance(w, propertyValue, prop.Name);
                        }
                        else
                        {
                            Serialize(w, propertyValue, prop.Name);
                        }
                    }
                    else
                    {
                        // A null becomes an empty element. Deserialize turns an empty element with
                        // no type info back into null.
                        w.WriteStartElement(l[i].Name);
                        w.WriteEndElement();
                    }

                }
            }

            if (propertyName != null)
            {
                w.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes an element carrying type or class attributes. A simple value goes into a child
        /// Value element. A null gets no attributes and an empty Value child.
        /// </summary>
        public static void SerializeNewObjectInstance(XmlWriter w, object instance, string propertyName)
        {
            w.WriteStartElement(propertyName);

            if (instance != null)
            {
                SerializeTypeInfo(w, instance);
            }

            if (!IsSimpleType(instance))
            {
                Serialize(w, instance, null);
            }
            else
            {
                SerializeProperty(w, "Value", instance);
            }

            w.WriteEndElement();
        }

        #region SerializeProperty

        /// <summary>
        /// A string with a control character such as a tab or newline is stored as Base64, because
        /// XML text would not keep it. For example, "a\nb" becomes Base64="YQAKAGIA".
        /// </summary>
        private static void SerializeProperty(XmlWriter w, string propertyName, object propertyValue)
        {
            if ((propertyValue is string) || (propertyValue is char))
            {
                string text = null;
                bool containWhiteSpace = false;
                if (propertyValue is string)
                {
                    text = (string)propertyValue;
                    for (int i = 0; i < text.Length; i++)
                    {
                        char ch = text[i];
                        if (ch < 32 && ch >= 0)
                        {
                            containWhiteSpace = true;
                            break;
                        }
                    }
                }
                if (propertyValue is char)
                {
                    char ch = (char)propertyValue;
                    if (ch < 32 && ch >= 0)
                    {
                        containWhiteSpace = true;
                    }
                    text = TypeDescriptor.GetConverter(propertyValue).ConvertToString(propertyValue);
                }

                w.WriteStartElement(propertyName);

                if (containWhiteSpace)
                {
                    w.WriteAttributeString(STRING_TYPE_BASE64, Convert.ToBase64String(Encoding.Unicode.GetBytes(text)));
                }
                else
                {
                    w.WriteString(text);
                }
                w.WriteEndElement();
            }
            else if ((propertyValue is IConvertible))
            {
                // The invariant culture keeps numbers readable on any machine: 1.5 is always
                // written "1.5". The read path converts with the invariant culture too.
                w.WriteElementString(propertyName, ((IConvertible)propertyValue).ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                // Other values, and null, go through their TypeConverter. A null gives an empty
                // element.
                w.WriteStartElement(propertyName);
                if (propertyValue != null)
                {
                    w.WriteString(TypeDescriptor.GetConverter(propertyValue).ConvertToString(propertyValue));
                }

                w.WriteEndElement();
            }
        }
        #endregion

        /// <summary>
        /// Simple types record only "type" as a full name without the assembly. All others record
        /// "class" plus the assembly's short name, which is later passed to Assembly.Load.
        /// </summary>
        private static void SerializeTypeInfo(XmlWriter w, object o)
        {
            Type type = o.GetType();
            Assembly assembly = type.Assembly;

            if (IsSimpleType(o))
            {
                w.WriteAttributeString("type", type.FullName);
            }
            else
            {
                w.WriteAttributeString("class", type.FullName);
                w.WriteAttributeString("assembly", assembly.GetName().Name);
            }
        }

        public static object DeserializeObjectInstance(XmlReader r, string propertyName)
        {
            // This must be read before DeserializeTypeInfo moves the reader onto an attribute,
            // where IsEmptyElement is always false.
            bool isEmpty = r.IsEmptyElement;

            object o = DeserializeTypeInfo(r);

            if (!isEmpty)
            {
                // A simple value has already been consumed by DeserializeTypeInfo, so only lists
                // and complex objects read further content.
                if (o is IList)
                {
                    DeserializeList(r, o as IList, propertyName);
                }
                else if (!IsSimpleType(o))
                {
                    Deserialize(r, o, propertyName);
                }
            }

            return o;
        }

        /// <summary>
        /// Fills properties from child elements matched by name and returns at the end tag named
        /// endName. Elements with no matching property are passed over.
        /// </summary>
        public static void Deserialize(XmlReader r, object obj, string endName)
        {
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(obj);

            if (r.IsEmptyElement)
            {
                return;
            }

            while (r.Read())
            {
                PropertyDescriptor prop;

                switch (r.NodeType)
                {
                    case XmlNodeType.Element:

                        prop = props[r.Name];
                        if (prop == null)
                        {
                            continue;
                        }

                        if (typeof(IList).IsAssignableFrom(prop.PropertyType))
                        {
                            IList list = prop.GetValue(obj) as IList;

                            if (prop.PropertyType.IsArray)
                            {
                                // An empty array element leaves the property unchanged.
                                if (r.IsEmptyElement)
                                {
                                    continue;
                                }
                                // Items are gathered in a List<T> and copied with ToArray, because
                                // an array cannot grow.
                                Type listType = typeof(List<>);
                                listType = listType.MakeGenericType(new Type[] { prop.PropertyType.GetElementType() });

                                IList elementList = Activator.CreateInstance(listType) as IList;
                                DeserializeList(r, elementList, prop.Name);
                                prop.SetValue(obj, listType.GetMethod("ToArray").Invoke(elementList, null));

                                continue;
                            }

                            // A missing list is created with the property type's parameterless
                            // constructor.
                            if (list == null)
                            {
                                list = Activator.CreateInstance(prop.PropertyType) as IList;
                                prop.SetValue(obj, list);
                            }

                            // The list is cleared so the XML replaces its content instead of
                            // adding to it.
                            list.Clear();

                            if (r.IsEmptyElement)
                            {
                                continue;
                            }

                            DeserializeList(r, list, prop.Name);

                        }
                        else if (typeof(IKeyValueList).IsAssignableFrom(prop.PropertyType))
                        {
                            IKeyValueList list = prop.GetValue(obj) as IKeyValueList;
                            // Existing entries are dropped, so the XML replaces them.
                            list?.Clear();

                            if (r.IsEmptyElement)
                            {
                                continue;
                            }

                            DeserializeList(r, list, prop.Name);
                        }
                        else if (typeof(IDictionary).IsAssignableFrom(prop.PropertyType))
                        {
                            IDictionary dict = prop.GetValue(obj) as IDictionary;
                            dict?.Clear();
                            if (r.IsEmptyElement)
                            {
                                continue;
                            }
                            // This reads the KeyValue items written by Serialize's IDictionary
                            // branch. The dictionary was cleared, so only duplicate keys in the
                            // XML can make Add throw.
                            List<KeyValue> keyValues = new List<KeyValue>();
                            DeserializeList(r, keyValues, prop.Name);
                            foreach (var keyValue in keyValues)
                            {
                                dict.Add(keyValue.Key, keyValue.Value);
                            }
                        }
                        else if (typeof(IXmlSerializable).IsAssignableFrom(prop.PropertyType))
                        {
                            // A fresh instance is made each time, which needs a parameterless
                            // constructor. ReadXml sees only this element's subtree.
                            object o = Activator.CreateInstance(prop.PropertyType);
                            XmlReader subTree = ExtractSubTreeNode(r);
                            (o as IXmlSerializable).ReadXml(subTree);
                            prop.SetValue(obj, o);
                        }
                        else if (!IsSimpleType(prop.PropertyType))
                        {
                            // A read-only property cannot be set, so the object it already holds
                            // is filled in place.
                            if (prop.IsReadOnly)
                            {
                                Deserialize(r, prop.GetValue(obj), prop.Name);
                                continue;
                            }
                            try
                            {
                                String type = r.GetAttribute("type");
                                String className = r.GetAttribute("class");

                                // Type attributes mean the runtime type differs from the declared
                                // one, which mirrors Serialize.
                                if (!String.IsNullOrEmpty(type) || !String.IsNullOrEmpty(className))
                                {
                                    object o = DeserializeObjectInstance(r, prop.Name);
                                    prop.SetValue(obj, o);
                                }
                                else if (!r.IsEmptyElement)
                                {
                                    // Without attributes, the declared type is created.
                                    object o = Activator.CreateInstance(prop.PropertyType);
                                    Deserialize(r, o, prop.Name);
                                    prop.SetValue(obj, o);
                                }
                                else
                                {
                                    // An empty element without attributes is how Serialize writes
                                    // null.
                                    prop.SetValue(obj, null);
                                }
                            }
                            catch
                            {
                                // If building the object fails for any reason, the element is read
                                // as text and converted to the property type instead.
                                DeserializeString(r, obj, prop);
                            }
                        }
                        else
                        {
                            DeserializeString(r, obj, prop);
                        }

                        break;

                    case XmlNodeType.EndElement:
                        if (endName == r.Name)
                        {
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// An item whose type info fails is skipped together with everything inside it.
        /// ignoreItemLevel counts the open elements with that name, so a nested item with the same
        /// name does not end the skip too early. For example, a failed Item holding one Item
        /// reaches 2, and only both end tags bring it back to 0.
        /// </summary>
        public static void DeserializeList(XmlReader r, IList list, string endName)
        {
            string ignoreItemByMissedAssembly = null;
            int ignoreItemLevel = 0;
            while (r.Read())
            {
                string name;
                bool isEmpty;
                object o;

                switch (r.NodeType)
                {
                    case XmlNodeType.Element:

                        name = r.Name;

                        if (!string.IsNullOrEmpty(ignoreItemByMissedAssembly))
                        {
                            // An empty element has no end tag, so it must not raise the level.
                            if (name == ignoreItemByMissedAssembly && !r.IsEmptyElement)
                            {
                                ignoreItemLevel++;
                            }
                            continue;
                        }


                        isEmpty = r.IsEmptyElement;
                        o = null;

                        try
                        {
                            // This can throw, for example when Assembly.Load cannot find the
                            // assembly named in the item.
                            o = DeserializeTypeInfo(r);
                        }
                        catch (Exception e)
                        {
                            TraceHelper.TraceException(e, null, nameof(DeserializeList));
                            lock (MissedAssemblyErrors)
                            {
                                MissedAssemblyErrors.Add(e.Message);
                            }
                            // An empty item has no end tag, so no skip is started for it.
                            if (!isEmpty)
                            {
                                ignoreItemByMissedAssembly = name;
                                ignoreItemLevel++;
                            }
                        }

                        if (!string.IsNullOrEmpty(ignoreItemByMissedAssembly))
                        {
                            continue;
                        }

                        // An empty Item with no type info adds nothing to the list.
                        if (o != null)
                        {
                            if (!isEmpty && !IsSimpleType(o))
                            {
                                Deserialize(r, o, name);
                            }

                            list.Add(o);
                        }
                        else if (!isEmpty && r.NodeType == XmlNodeType.Element)
                        {
                            // An item with no type information holds a null, written as an empty
                            // Value element.
                            list.Add(null);
                            MoveToEndElement(r);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (endName == r.Name)
                        {
                            return;
                        }

                        // The end tag of the skipped item's name closes one level.
                        if (ignoreItemByMissedAssembly == r.Name)
                        {
                            ignoreItemLevel--;
                            if (ignoreItemLevel == 0)
                            {
                                ignoreItemByMissedAssembly = null;
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Expects pairs of a Key element followed by an Item element, as written by Serialize.
        /// </summary>
        public static void DeserializeList(XmlReader r, IKeyValueList list, string endName)
        {
            while (r.Read())
            {
                switch (r.NodeType)
                {
                    case XmlNodeType.Element:
                        string key = DeserializeString(r);

                        // These two reads step from the key text over the Key end tag onto the
                        // Item start tag. The Key must therefore hold text, and no node may sit
                        // between the two elements.
                        r.Read();
                        r.Read();

                        string name = r.Name;
                        bool isEmpty = r.IsEmptyElement;
                        object o = DeserializeTypeInfo(r);
                        if (!isEmpty && !IsSimpleType(o))
                        {
                            Deserialize(r, o, name);
                        }
                        else if (!isEmpty && o == null)
                        {
                            // A null value is an item holding an empty Value element.
                            MoveToEndElement(r);
                        }
                        list.Add(key, o);
                        break;
                    case XmlNodeType.EndElement:
                        if (endName == r.Name)
                        {
                            return;
                        }
                        break;
                }
            }
        }

        #region DeserializeTypeInfo

        /// <summary>
        /// Copies the next element, skipping non-element nodes, into a detached reader positioned
        /// on it. The outer reader ends up past that element.
        /// </summary>
        public static XmlReader ExtractNode(XmlReader r)
        {
            XmlDocument doc = new XmlDocument();
            r.MoveToElement();

            XmlNode node;
            do
            {
                node = doc.ReadNode(r);
            } while (node.NodeType != XmlNodeType.Element);

            XmlNodeReader nodeReader = new XmlNodeReader(node);
            nodeReader.Read();
            return nodeReader;
        }

        /// <summary>
        /// Moves from an item's start tag to its end tag, past whatever the item holds.
        /// </summary>
        private static void MoveToEndElement(XmlReader r)
        {
            // An attribute's depth is one more than its element's depth, so the reader goes back
            // to the element first. Call this only on a non-empty element: an empty one has no end
            // tag, and the loop would run on into the nodes after it.
            r.MoveToElement();
            int depth = r.Depth;
            while (r.Read() && r.Depth > depth)
            {
            }
        }

        /// <summary>
        /// Reading is confined to this element. Once the subtree reader is closed, the outer reader
        /// sits on the element's end tag.
        /// </summary>
        private static XmlReader ExtractSubTreeNode(XmlReader reader)
        {
            reader.MoveToElement();
            XmlReader subTree = reader.ReadSubtree();
            subTree.Read();
            return subTree;
        }

        /// <summary>
        /// With "type", the simple value is read and the reader is left inside the element. With
        /// "class", a new instance is returned and its content is not read. With neither, or with a
        /// type that cannot be converted from a string, the result is null.
        /// </summary>
        private static object DeserializeTypeInfo(XmlReader r)
        {
            Assembly assembly = null;

            if (r.MoveToAttribute("type"))
            {
                // The name carries no assembly, so types outside this library and mscorlib are
                // looked up in the loaded assemblies.
                Type type = Type.GetType(r.Value) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(r.Value)).FirstOrDefault(t => t != null);

                if (type.Equals(typeof(string)))
                {
                    // From the attribute, Read moves into the element's content. Strings go
                    // through DeserializeString so the Base64 form is decoded.
                    r.Read();
                    return DeserializeString(ExtractNode(r));
                }

                TypeConverter converter = TypeDescriptor.GetConverter(type);
                if (converter != null && converter.CanConvertFrom(typeof(string)))
                {
                    if (IsSimpleType(type))
                    {
                        // Moves on to the Value element and then to its text. For example, <Item
                        // type="System.Int32"><Value>5</Value></Item> ends on "5".
                        while (r.NodeType != XmlNodeType.Element)
                        {
                            r.Read();
                        }
                        r.Read();
                    }
                    else
                    {
                        r.Read();
                        if (r.NodeType == XmlNodeType.Element)
                        {
                            r.Read();
                        }
                    }
                    // Uses the invariant culture, matching SerializeProperty.
                    return converter.ConvertFrom(null, CultureInfo.InvariantCulture, r.Value);
                }
            }
            else
            {
                string className = null;
                string assemblyName = null;
                Type realType;

                if (r.MoveToAttribute("class"))
                {
                    className = r.Value;
                }

                if (r.MoveToAttribute("assembly"))
                {
                    assemblyName = r.Value;
                }

                // With no class attribute the result is null, which callers treat as a null item.
                if (className != null)
                {
                    GetRealType(assemblyName, className, out assembly, out realType);

                    if (realType != null)
                    {
                        // By default, .Net will keep the non-public constructor when creating a instance with CreateInstance method
                        // This may cause the serialize return incorrect when object instance is read-only.
                        if (realType.GetConstructor(Type.EmptyTypes) == null)
                            return assembly.CreateInstance(
                                className,
                                false,
                                BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.NonPublic,
                                null,
                                null,
                                null,
                                null);
                        // The assembly here is the one where realType was found, which can differ
                        // from the assembly attribute.
                        return assembly.CreateInstance(className);
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// 将旧版本的反系列化信息自动修改为新类型信息
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <param name="className"></param>
        /// <param name="assembly"></param>
        /// <param name="realType"></param>
        private static void GetRealType(string assemblyName, string className, out Assembly assembly, out Type realType)
        {
            // A class attribute without an assembly attribute fails here, because a
            // ConcurrentDictionary key cannot be null.
            if (!_assemblyCache.TryGetValue(assemblyName, out assembly))
            {
                lock (_assemblyCacheLock)
                {
                    if (!_assemblyCache.TryGetValue(assemblyName, out assembly))
                    {
                        assembly = Assembly.Load(assemblyName);
                        _assemblyCache[assemblyName] = assembly;
                    }
                }
            }

            // The assembly full name keeps the same class name apart across different assemblies
            // and versions.
            var key = $"{assembly.FullName}|{className}";
            if (!_typeCache.TryGetValue(key, out realType))
            {
                lock (_typeCacheLock)
                {
                    if (!_typeCache.TryGetValue(key, out realType))
                    {
                        realType = assembly.GetType(className);

                        // 兼容比较旧的版本，这些类中重构了命名空间
                        if (realType == null)
                        {
                            // 自动转换命名空间到新版本
                            if (assemblyName == "Forguncy" || assemblyName.StartsWith("Forguncy,"))
                            {
                                // This recursive call takes _typeCacheLock again, which Monitor
                                // allows on the same thread. The result is cached under this key
                                // as well.
                                GetRealType("ServerDesignerCommon", className, out assembly, out realType);
                            }
                        }

                        _typeCache[key] = realType;
                    }
                }
            }

            // This is recomputed on every path, so a cached fallback type still yields the
            // assembly that holds it. It is null when the type was not found.
            assembly = realType?.Assembly;
        }
        #endregion

        #region DeserializeString
        /// <summary>
        /// The text is converted with the invariant culture. Strings and object properties take the
        /// raw text, and a null is assigned as null.
        /// </summary>
        private static void DeserializeString(XmlReader r, object obj, PropertyDescriptor prop)
        {
            string value = DeserializeString(r);

            object converted = value;

            if (converted != null)
            {
                if (prop.PropertyType != typeof(string) && prop.PropertyType != typeof(object))
                {
                    converted = SuperConverter.Convert(value, null, prop.PropertyType, null, null, CultureInfo.InvariantCulture);
                }
            }

            prop.SetValue(obj, converted);
        }

        /// <summary>
        /// Returns the text of the current element. The reader is left on the text node, or on the
        /// element itself when it is empty. An empty element without recognized attributes gives
        /// null.
        /// </summary>
        private static string DeserializeString(XmlReader r)
        {
            string value = null;
            if (r.NodeType == XmlNodeType.Element)
            {
                // Special handling for decoding string from binary serialized object.
                if (r.GetAttribute("type") == "System.Windows.Media.SolidColorBrush")
                {
                    // The top element before read should be the Property element
                    string endStr = r.Name;
                    while (r.Read())
                    {
                        if (r.NodeType == XmlNodeType.Element && r.Name == "Color")
                        {
                            value = r.GetAttribute("value");
                        }
                        // Until the Property node end element is reached, break the loop.
                        else if (r.NodeType == XmlNodeType.EndElement && r.Name == endStr)
                        {
                            break;
                        }
                    }
                }
                else if (r.MoveToAttribute("whitespace"))
                {
                    value = r.Value;
                }
                else if (r.MoveToAttribute(STRING_TYPE_BASE64))
                {
                    // This reverses the Base64 form written by SerializeProperty.
                    byte[] b = Convert.FromBase64String(r.Value);
                    value = new string(Encoding.Unicode.GetChars(b));
                }
                else if (!r.IsEmptyElement)
                {
                    // Moves to the first child. If that child is text, it is taken below.
                    r.Read();
                }
                else if (r.GetAttribute("value") != null)
                {
                    // Hack for Glyph serializer.
                    // <Property key="Character">
                    //     <Char value="D7" whitespace="true" />
                    // </Property>
                    value = r.GetAttribute("value");
                }
            }

            // Whitespace nodes are accepted too, so a string of only spaces, written as plain
            // text, reads back intact.
            if (r.NodeType == XmlNodeType.Text || r.NodeType == XmlNodeType.Whitespace ||
                r.NodeType == XmlNodeType.SignificantWhitespace)
            {
                value = r.Value;
            }
            return value;
        }

        public static T DeserializeSimpleType<T>(XmlReader r)
        {
            return (T)DeserializeSimpleType(r, typeof(T));
        }

        public static object DeserializeSimpleType(XmlReader r, Type type)
        {
            string value = DeserializeString(r);

            object converted = value;

            if (converted != null)
            {
                if (type != typeof(string) && type != typeof(object))
                {
                    converted = SuperConverter.Convert(value, null, type, null, null, CultureInfo.InvariantCulture);
                }
            }
            return converted;
        }
        #endregion Deserialize value

        #region Test for SimpleType / NumberType

        /// <summary>
        /// Null counts as simple, so it is written as a plain element with no type info.
        /// </summary>
        private static bool IsSimpleType(object o)
        {
            if (o == null)
            {
                return true;
            }

            return IsSimpleType(o.GetType());
        }

        /// <summary>
        /// Any struct counts as simple. It is written as one string and can be read back only if
        /// its TypeConverter converts from string.
        /// </summary>
        public static bool IsSimpleType(Type type)
        {
            if (type.IsValueType ||
                typeof(Type).IsAssignableFrom(type) ||
                type == typeof(string) ||
                type == typeof(SByte) ||
                type == typeof(UInt16) ||
                type == typeof(UInt32) ||
                type == typeof(UInt64) ||
                type == typeof(DateTime) ||
                type == typeof(TimeSpan) ||
                type == typeof(Decimal) ||
                //解决Glyphs.Characters会序列化为“GrapeCity.UI.GlyphRuns.TextGlyphRun+CellRange”的AssemblyQualifiedName，导致无法反序列化，这里添加一个条件判断
                object.Equals(type.FullName, "GrapeCity.Windows.SpreadSheet.Data.CellRange"))
            {
                return true;
            }

            return false;
        }
        #endregion Test for SimpleType / NumberType
    }

    /// <summary>
    /// Lets a request for an assembly be answered by an already loaded assembly with the same
    /// simple name, whatever its version.
    /// </summary>
    public static class AssemblyResolveHelper
    {
        public static void Resolve(AppDomain domain = null)
        {
            if (domain == null)
            {
                domain = AppDomain.CurrentDomain;
            }

            domain.AssemblyResolve += CurrentDomainOnAssemblyResolve;
        }

        private static Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Only requests with no requesting assembly, such as loads by name, are handled here.
            // All others are left to the default probing.
            if (args.RequestingAssembly == null)
            {
                // This one assembly name is deliberately left unresolved.
                if (args.Name.StartsWith("GrapeCity.WPF.SpreadGrid,"))
                {
                    return null;
                }

                return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == new AssemblyName(args.Name).Name);
            }
            return null;
        }

    }
}
