/*
 * Exercises two serialization helpers against small fixture types: the JSON helpers in
 * JsonUtilities with their converters, and the XML object-graph writer and reader in
 * SerializeHelper. The JSON tests check the text produced, such as dates and spans as day counts,
 * omitted default values and a $type entry for derived objects, and then read it back through
 * matching settings or converters. The XML tests go through ToXml and FromXml, which wrap one
 * object in a Root element and parse it back, so every XML case is a full write-and-read round
 * trip. Each test instance gets its own temporary directory, created in the constructor and
 * deleted with its contents in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Xunit;

namespace CommonUtilities.Tests
{
    /// <summary>
    /// Base type for the JSON polymorphism cases; properties typed as JsonShape hold a JsonCircle,
    /// so the tests can see whether the concrete type survives a round trip.
    /// </summary>
    public class JsonShape
    {
        public string Name { get; set; }
    }

    public class JsonCircle : JsonShape
    {
        public double Radius { get; set; }
    }

    /// <summary>
    /// Sample() leaves Count at zero so that dropping default values can be checked, and Shape is
    /// declared as the base type, so only a $type entry can bring a JsonCircle back.
    /// </summary>
    public class JsonDocument
    {
        public DateTime When { get; set; }
        /// <summary>
        /// The default GetJsonString path writes this as a fraction of a day, while
        /// TimeSpanObjectJsonConverter writes it as TimeSpan text.
        /// </summary>
        public TimeSpan Span { get; set; }
        public int Count { get; set; }
        public string Title { get; set; }
        public JsonShape Shape { get; set; }
    }

    public class XmlChild
    {
        public string Name { get; set; }
        public int Size { get; set; }
    }

    public class XmlSpecialChild : XmlChild
    {
        public bool Flag { get; set; }
    }

    /// <summary>
    /// Minimal IKeyValueList kept as an ordered list rather than a dictionary, so the XML round
    /// trip can be checked for key order and for a null value.
    /// </summary>
    public class XmlKeyValueList : IKeyValueList
    {
        private readonly List<KeyValuePair<string, object>> _items = new List<KeyValuePair<string, object>>();

        public int Count => _items.Count;

        public string[] Keys => _items.Select(i => i.Key).ToArray();

        /// <summary>
        /// Returns the value of the first entry with the key; a key that is not present makes First
        /// throw InvalidOperationException.
        /// </summary>
        public object this[string key] => _items.First(i => i.Key == key).Value;

        public void Add(string key, object value)
        {
            _items.Add(new KeyValuePair<string, object>(key, value));
        }

        public void Clear()
        {
            _items.Clear();
        }
    }

    /// <summary>
    /// Covers the kinds of value the XML serializer must handle: plain and control-character
    /// strings, a double, an enum, a nullable left null, an array, a list with a derived item, a
    /// dictionary, a key-value list, nested and derived objects, and an enum boxed as object.
    /// </summary>
    public class XmlDocumentModel
    {
        public string Text { get; set; }
        /// <summary>
        /// Given tabs and line breaks in the round-trip test; the expected XML carries it as a
        /// Base64 attribute instead of element text.
        /// </summary>
        public string Control { get; set; }
        public double Ratio { get; set; }
        public DayOfWeek Day { get; set; }
        /// <summary>
        /// Never set, so the reader must leave it null.
        /// </summary>
        public int? Missing { get; set; }
        public string[] Tags { get; set; }
        public List<XmlChild> Children { get; set; } = new List<XmlChild>();
        public Dictionary<string, int> Map { get; set; } = new Dictionary<string, int>();
        public XmlKeyValueList Pairs { get; set; } = new XmlKeyValueList();
        public XmlChild Nested { get; set; }
        public XmlChild Special { get; set; }
        /// <summary>
        /// Declared as object, so the declared type cannot tell the reader what to build; the test
        /// still expects an XmlKind back, not a plain number.
        /// </summary>
        public object Kind { get; set; }
    }

    public enum XmlKind
    {
        First,
        Second
    }

    /// <summary>
    /// Both collections default to null here, unlike XmlDocumentModel, so a round trip can check
    /// that null collections are not replaced by empty ones.
    /// </summary>
    public class XmlNullCollections
    {
        public Dictionary<string, int> Map { get; set; }
        public XmlKeyValueList Pairs { get; set; }
    }

    public class SerializationTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder per instance; xUnit creates a new class instance for each test, so
        /// each test writes its files into its own folder.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "se-" + Guid.NewGuid().ToString("N"));

        public SerializationTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            // The recursive delete also removes the JSON files the tests wrote.
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Count stays 0 so the test can assert that it is left out of the output.
        /// </summary>
        private static JsonDocument Sample()
        {
            return new JsonDocument
            {
                When = new DateTime(2020, 1, 1, 12, 0, 0),
                Span = TimeSpan.FromHours(6),
                Title = "t",
                Shape = new JsonCircle { Name = "c", Radius = 2 }
            };
        }

        [Fact]
        public void GetJsonString_WritesOADatesDropsDefaultsAndRecordsDerivedTypes()
        {
            // Default GetJsonString call; the assertions below show it writes dates and spans as
            // day counts, drops default values and records $type for the derived Shape.
            var json = JsonUtilities.GetJsonString(Sample());

            // 43831.5 is the OLE Automation day count for the sample's When, with the .5 standing
            // for the 12:00 time.
            Assert.Contains("\"When\":43831.5", json);
            // Six hours is a quarter of a day, hence 0.25.
            Assert.Contains("\"Span\":0.25", json);
            Assert.DoesNotContain("Count", json);
            Assert.Contains("\"$type\":\"CommonUtilities.Tests.JsonCircle, CommonUtilities.Tests\"", json);

            // JsonConvert needs UtcDateJsonConverter to turn the day count back into a DateTime,
            // and the test also expects Span to return as six hours from 0.25.
            var back = JsonConvert.DeserializeObject<JsonDocument>(json, new JsonUtilities.UtcDateJsonConverter());
            Assert.Equal(new DateTime(2020, 1, 1, 12, 0, 0), back.When);
            Assert.Equal(TimeSpan.FromHours(6), back.Span);

            // The false argument gives a second output form, which FromJsonString reads back to
            // the same When.
            var plain = JsonUtilities.GetJsonString(Sample(), false);
            Assert.Equal(new DateTime(2020, 1, 1, 12, 0, 0), JsonUtilities.FromJsonString<JsonDocument>(plain).When);
            // A null string gives null rather than an exception.
            Assert.Null(JsonUtilities.FromJsonString<JsonDocument>(null));
        }

        [Fact]
        public void TypeNameHandlingAuto_RestoresDerivedTypesFromStringAndFileAndRejectsUnknownAssemblies()
        {
            var file = Path.Combine(_root, "doc.json");
            // Saves with TimeSpanObjectJsonConverter and TypeNameHandling.Auto, so Span is written
            // as TimeSpan text and the base-typed Shape gets a $type entry.
            JsonUtilities.SaveJsonToFile(file, Sample(), false, new JsonConverter[] { new TimeSpanObjectJsonConverter() },
                new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });

            Assert.Contains("\"Span\":\"06:00:00\"", File.ReadAllText(file));
            // Type-name handling on read is what rebuilds a JsonCircle from the Shape property
            // declared as JsonShape.
            var fromFile = JsonUtilities.ReadObjectFromFileWithTypeNameHandlingAuto<JsonDocument>(file);
            Assert.Equal(2, Assert.IsType<JsonCircle>(fromFile.Shape).Radius);

            // A base-typed list holding one derived item; the same JSON is read in two ways below
            // to show the difference.
            var json = JsonUtilities.GetJsonString(new List<JsonShape> { new JsonCircle { Radius = 3 } }, false);
            Assert.IsType<JsonCircle>(JsonUtilities.FromJsonStringWithTypeNameHandlingAuto<List<JsonShape>>(json).Single());
            // Without type-name handling the $type entry has no effect, and an exact JsonShape
            // comes back.
            Assert.IsType<JsonShape>(JsonUtilities.FromJsonString<List<JsonShape>>(json).Single());
            Assert.Null(JsonUtilities.FromJsonStringWithTypeNameHandlingAuto<JsonShape>(null));

            // A $type whose assembly cannot be loaded is expected to throw
            // JsonSerializationException rather than fall back to the declared type.
            var unknown = "{\"$type\":\"Some.Shape, NoSuchAssembly\",\"Name\":\"x\"}";
            Assert.Throws<JsonSerializationException>(() => JsonUtilities.FromJsonStringWithTypeNameHandlingAuto<JsonShape>(unknown));
        }

        [Fact]
        public void SaveJsonToFileAndReadObjectFromFile_RoundTripOADatesWithTheGivenSettings()
        {
            var file = Path.Combine(_root, "plain.json");
            // Saved with empty settings and no extra converters; the file check below shows When
            // is still written as a day count.
            JsonUtilities.SaveJsonToFile(file, Sample(), true, null, new JsonSerializerSettings());

            // Reading takes the caller's settings as given, so they must carry
            // UtcDateJsonConverter for the day count to become a DateTime again.
            var settings = new JsonSerializerSettings { Converters = { new JsonUtilities.UtcDateJsonConverter() } };
            var back = JsonUtilities.ReadObjectFromFile<JsonDocument>(file, settings);

            Assert.Contains("43831.5", File.ReadAllText(file));
            Assert.Equal(new DateTime(2020, 1, 1, 12, 0, 0), back.When);
            Assert.Equal("t", back.Title);
        }

        [Fact]
        public void TimeSpanObjectJsonConverter_WritesAndReadsTheTimeSpanText()
        {
            var converter = new TimeSpanObjectJsonConverter();

            // One day, 2 hours, 3 minutes and 4 seconds, written in TimeSpan's constant text form
            // 1.02:03:04.
            var json = JsonConvert.SerializeObject(new TimeSpan(1, 2, 3, 4), converter);

            Assert.Equal("\"1.02:03:04\"", json);
            Assert.Equal(new TimeSpan(1, 2, 3, 4), JsonConvert.DeserializeObject<TimeSpan>(json, converter));
            // A JSON null read as a nullable TimeSpan gives null.
            Assert.Null(JsonConvert.DeserializeObject<TimeSpan?>("null", converter));
        }

        [Fact]
        public void BaseClassConverter_UsesTheDefaultTypeOrTheNamedCompatibleType()
        {
            // JsonCircle is the type created when the JSON names none.
            var converter = new BaseClassConverter<JsonShape, JsonCircle>();
            var circle = typeof(JsonCircle).AssemblyQualifiedName;

            // With no $type the default JsonCircle is built, even though JsonShape is requested.
            Assert.IsType<JsonCircle>(JsonConvert.DeserializeObject<JsonShape>("{\"Name\":\"a\"}", converter));
            var named = JsonConvert.DeserializeObject<JsonShape>("{\"$type\":\"" + circle + "\",\"Radius\":4}", converter);
            Assert.Equal(4, Assert.IsType<JsonCircle>(named).Radius);

            // XmlChild is not a JsonShape, so naming it in $type is expected to throw
            // JsonSerializationException.
            var wrong = "{\"$type\":\"" + typeof(XmlChild).AssemblyQualifiedName + "\"}";
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<JsonShape>(wrong, converter));
        }

        [Fact]
        public void ServerTypeConverter_WritesTheAssemblyQualifiedNameAndCannotRead()
        {
            // Writes a Type as its assembly-qualified name; JsonConvert.ToString adds the quotes
            // and escaping for the expected value.
            var json = JsonConvert.SerializeObject(typeof(XmlChild), ServerTypeConverter.Instance);

            Assert.Equal(JsonConvert.ToString(typeof(XmlChild).AssemblyQualifiedName), json);
            Assert.Throws<NotImplementedException>(() => JsonConvert.DeserializeObject<Type>(json, ServerTypeConverter.Instance));
        }

        /// <summary>
        /// OmitXmlDeclaration keeps the output to the Root element alone; disposing the writer
        /// flushes it into sb before the text is read.
        /// </summary>
        private static string ToXml(object obj)
        {
            var sb = new StringBuilder();
            using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                SerializeHelper.SerializeNewObjectInstance(w, obj, "Root");
            }
            return sb.ToString();
        }

        private static object FromXml(string xml)
        {
            using (var r = XmlReader.Create(new StringReader(xml)))
            {
                // MoveToContent skips to the Root element, which DeserializeObjectInstance then
                // reads by that name.
                r.MoveToContent();
                return SerializeHelper.DeserializeObjectInstance(r, "Root");
            }
        }

        [Fact]
        public void SerializeAndDeserializeObjectInstance_RoundTripAnObjectGraph()
        {
            var model = new XmlDocumentModel
            {
                Text = "plain",
                Control = "a\tb\r\nc",
                Ratio = 1.5,
                Day = DayOfWeek.Friday,
                Tags = new[] { "x", "y" },
                Nested = new XmlChild { Name = "n", Size = 2 },
                Special = new XmlSpecialChild { Name = "s", Flag = true },
                Kind = XmlKind.Second
            };
            // One plain and one derived item, to check that item types survive inside a list.
            model.Children.Add(new XmlChild { Name = "c1", Size = 1 });
            model.Children.Add(new XmlSpecialChild { Name = "c2", Flag = true });
            model.Map["k"] = 7;
            model.Pairs.Add("p", new XmlChild { Name = "pv" });
            // A null value and a boxed int next to an object check that nulls and primitives keep
            // their place and type in the key-value list.
            model.Pairs.Add("n", null);
            model.Pairs.Add("q", 5);

            var xml = ToXml(model);
            var back = Assert.IsType<XmlDocumentModel>(FromXml(xml));

            // The expected attribute holds Base64 of the string's UTF-16 (Encoding.Unicode) bytes
            // rather than the raw control characters.
            Assert.Contains("<Control Base64=\"" + Convert.ToBase64String(Encoding.Unicode.GetBytes("a\tb\r\nc")) + "\"", xml);
            Assert.Equal("plain", back.Text);
            Assert.Equal("a\tb\r\nc", back.Control);
            Assert.Equal(1.5, back.Ratio);
            Assert.Equal(DayOfWeek.Friday, back.Day);
            Assert.Null(back.Missing);
            Assert.Equal(new[] { "x", "y" }, back.Tags);
            Assert.Equal(new[] { "c1", "c2" }, back.Children.Select(c => c.Name));
            Assert.True(Assert.IsType<XmlSpecialChild>(back.Children[1]).Flag);
            Assert.Equal(7, back.Map["k"]);
            Assert.Equal(new[] { "p", "n", "q" }, back.Pairs.Keys);
            Assert.Equal("pv", Assert.IsType<XmlChild>(back.Pairs["p"]).Name);
            Assert.Null(back.Pairs["n"]);
            // Assert.Equal compares as object here, so it passes only if the value comes back as a
            // boxed int, not another numeric type.
            Assert.Equal(5, back.Pairs["q"]);
            Assert.Equal(2, back.Nested.Size);
            Assert.True(Assert.IsType<XmlSpecialChild>(back.Special).Flag);
            Assert.Equal(XmlKind.Second, back.Kind);
        }

        [Fact]
        public void SerializeAndDeserializeObjectInstance_KeepNullCollectionsNull()
        {
            // Both properties start null.
            var back = Assert.IsType<XmlNullCollections>(FromXml(ToXml(new XmlNullCollections())));

            Assert.Null(back.Map);
            Assert.Null(back.Pairs);
        }

        [Fact]
        public void DeserializeObjectInstance_SkipsItemsOfMissingAssembliesAndUnknownProperties()
        {
            var child = typeof(XmlChild).FullName;
            // Hand-written XML: an unknown element, two items whose assembly cannot be loaded (one
            // with nested content), one valid item, then Text to show that reading carries on
            // after the skipped parts.
            var xml = "<Root class=\"" + typeof(XmlDocumentModel).FullName + "\" assembly=\"CommonUtilities.Tests\">"
                + "<Unknown>1</Unknown><Children>"
                + "<Item class=\"Gone.Type\" assembly=\"NoSuchAssembly\" />"
                + "<Item class=\"Gone.Type\" assembly=\"NoSuchAssembly\"><List><Item class=\"" + child + "\" assembly=\"CommonUtilities.Tests\" /></List></Item>"
                + "<Item class=\"" + child + "\" assembly=\"CommonUtilities.Tests\"><Name>kept</Name></Item>"
                + "</Children><Text>t</Text></Root>";

            var back = Assert.IsType<XmlDocumentModel>(FromXml(xml));

            // Only the loadable item remains; the Item nested inside a skipped one is not added to
            // Children.
            Assert.Equal("kept", Assert.Single(back.Children).Name);
            Assert.Equal("t", back.Text);
        }
    }
}
