/*
 * Checks the conversion and helper extensions by calling them on small literal inputs, with each
 * test standing alone. The SuperConverter tests cover culture-aware parsing, null and blank
 * handling, OLE Automation date numbers and error reporting. The others cover type classification,
 * array and string helpers, tolerant float comparison and the unique flag kept on a DataColumn.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Xunit;

namespace CommonUtilities.Tests
{
    public class ConversionTests
    {
        /// <summary>
        /// Used only to show that ExactlyOfType matches the exact runtime type, so a Dog does not
        /// count as an Animal.
        /// </summary>
        private class Animal
        {
        }

        private class Dog : Animal
        {
        }

        [Fact]
        public void SuperConverter_ParsesStringsWithTheGivenCultureAndKeepsInstancesOfTheTarget()
        {
            // In de-DE the dot groups thousands and the comma marks decimals, so "1.234,5" reads
            // as 1234.5. A value already of the target type comes back as the same instance.
            var german = CultureInfo.GetCultureInfo("de-DE");

            Assert.Equal(1234.5, SuperConverter.Convert("1.234,5", null, typeof(double), null, null, german));
            Assert.Equal(42, SuperConverter.Convert<int>("42"));
            Assert.Equal(7, SuperConverter.Convert("7", typeof(int?)));
            var text = "same";
            Assert.Same(text, SuperConverter.Convert(text, typeof(object)));
            Assert.Equal("2.5", SuperConverter.Convert(2.5, null, typeof(string), null, null, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void SuperConverter_NullOrBlankGivesDBNullForValueTypesAndNullOtherwise()
        {
            // The non-generic overload turns empty text or null into DBNull.Value for value types,
            // but into null for nullable and reference types. The generic overload gives
            // default(int), which is 0, instead.
            Assert.Equal(DBNull.Value, SuperConverter.Convert("", typeof(int)));
            Assert.Equal(DBNull.Value, SuperConverter.Convert(null, typeof(DateTime)));
            Assert.Null(SuperConverter.Convert(DBNull.Value, typeof(int?)));
            Assert.Null(SuperConverter.Convert(null, typeof(string)));
            Assert.Equal(0, SuperConverter.Convert<int>(""));
        }

        [Theory]
        [InlineData("True", true)]
        [InlineData("1", true)]
        [InlineData("0", false)]
        public void SuperConverter_AcceptsBooleanTextAndOneOrZero(string value, bool expected)
        {
            // Besides the boolean word, only "1" and "0" are accepted; "yes" fails, as the next
            // test shows.
            Assert.Equal(expected, SuperConverter.Convert(value, typeof(bool)));
        }

        [Fact]
        public void SuperConverter_ConvertsBetweenDatesNumbersTimesAndTypeNames()
        {
            var noon = new DateTime(2020, 1, 1, 12, 0, 0);

            // Doubles are read as OLE Automation dates: the whole part counts days and the
            // fraction is the part of a day, so .5 is noon.
            Assert.Equal(noon, SuperConverter.Convert(43831.5, typeof(DateTime)));
            // A TimeSpan target keeps only the fraction, so .25 of a day is six hours. In the
            // other direction, a DateTime gives its time of day and a TimeSpan gives its length in
            // days, so 36 hours is 1.5.
            Assert.Equal(TimeSpan.FromHours(6), SuperConverter.Convert(43831.25, typeof(TimeSpan)));
            Assert.Equal(43831.5, SuperConverter.Convert(noon, typeof(double)));
            Assert.Equal(TimeSpan.FromHours(12), SuperConverter.Convert(noon, typeof(TimeSpan)));
            Assert.Equal(0.25, SuperConverter.Convert(TimeSpan.FromHours(6), typeof(double)));
            Assert.Equal(1.5, SuperConverter.Convert(TimeSpan.FromHours(36), typeof(double)));
            Assert.Equal(typeof(int), SuperConverter.Convert("System.Int32", typeof(Type)));
            Assert.Equal(5L, SuperConverter.Convert(5, typeof(long)));
        }

        [Fact]
        public void SuperConverter_ReportsValuesThatCannotBeConverted()
        {
            var parse = Assert.Throws<FormatException>(() => SuperConverter.Convert("yes", typeof(bool)));
            // The message ends with the quoted input, and the parse FormatException is kept as the
            // inner exception.
            Assert.EndsWith("The value \"yes\" could not be converted.", parse.Message);
            Assert.IsType<FormatException>(parse.InnerException);

            Assert.Throws<FormatException>(() => SuperConverter.Convert(true, typeof(DateTime)));
            // Assert.Throws matches the exact type, so this must be a plain Exception, not a
            // subclass.
            Assert.Throws<Exception>(() => SuperConverter.Convert(new object(), typeof(int)));
        }

        [Fact]
        public void TypeUtilities_ClassifiesTypesAndValues()
        {
            Assert.True(TypeUtilities.IsNumber(typeof(ulong)));
            Assert.True(TypeUtilities.IsNumber(typeof(decimal)));
            Assert.False(TypeUtilities.IsNumber(typeof(int?)));
            Assert.False(TypeUtilities.IsInteger(typeof(double)));
            Assert.False(TypeUtilities.IsDecimal(typeof(char)));

            Assert.True(TypeUtilities.IsDateOrTime("12:30"));
            // A time, a plain number and a date all count as date-or-time text; other text does
            // not.
            Assert.True(TypeUtilities.IsDateOrTime("5"));
            Assert.True(TypeUtilities.IsDateOrTime("2020-01-31"));
            Assert.False(TypeUtilities.IsDateOrTime("abc"));
            Assert.True(TypeUtilities.IsDateOrTime(TimeSpan.Zero));
            Assert.False(TypeUtilities.IsDateOrTime((object)null));

            Assert.Equal(43831.5, TypeUtilities.GetDateTimeOADate(new DateTime(2020, 1, 1, 12, 0, 0)));
            Assert.Equal(1.5, TypeUtilities.GetDateTimeOADate(1.5));
            // An int is not taken as a date number and gives null, while a double passes through
            // unchanged.
            Assert.Null(TypeUtilities.GetDateTimeOADate(1));
            Assert.Equal("3", TypeUtilities.ConventToTargetType(3.4, typeof(int), typeof(string)));
        }

        [Fact]
        public void ArrayExtenstion_SlicesSearchesAndFilters()
        {
            var data = new[] { 1, 2, 3, 2, 3 };

            // A start equal to the length gives an empty array. A start and count that run past
            // the end, 4 + 2 > 5, throw ArgumentException.
            Assert.Equal(new[] { 3, 2, 3 }, data.SubArray(2));
            Assert.Empty(data.SubArray(5));
            Assert.Equal(new[] { 2, 3 }, data.SubArray(1, 2));
            Assert.Throws<ArgumentException>(() => data.SubArray(4, 2));

            // IndexOf returns the first index, at or after the start, where the whole sequence
            // matches. From 2, [2, 3] is found at 3, and an empty sequence matches at the start
            // itself.
            Assert.Equal(1, data.IndexOf(new[] { 2, 3 }));
            Assert.Equal(3, data.IndexOf(new[] { 2, 3 }, 2));
            Assert.Equal(-1, data.IndexOf(new[] { 3, 1 }));
            Assert.Equal(2, data.IndexOf(new int[0], 2));

            var names = new[] { "Alpha", "Beta" };
            Assert.True(names.IgnoreCaseContains("beta"));
            Assert.Equal("Beta", names.IgnoreCaseGetValue("BETA"));
            Assert.Throws<InvalidOperationException>(() => names.IgnoreCaseGetValue("gamma"));

            var animals = new List<Animal> { new Animal(), new Dog(), null };
            Assert.Single(animals.ExactlyOfType<Animal>());
        }

        [Fact]
        public void StringAndObjectExtenstion_TrimSeparateAndDetectEmptiness()
        {
            Assert.Null(((string)null).SafeTrim());
            Assert.Equal("a", " a ".SafeTrim());

            // The length must be a multiple of the group size, so five letters in pairs fail, and
            // a group size of zero fails too.
            Assert.Equal("AB-CD-EF", "ABCDEF".AddSeparator("-", 2));
            Assert.Null(((string)null).AddSeparator("-", 2));
            Assert.Throws<ArgumentException>(() => "ABCDE".AddSeparator("-", 2));
            Assert.Throws<ArgumentException>(() => "AB".AddSeparator("-", 0));

            Assert.True(((object)"").IsEmpty());
            Assert.True(((object)DBNull.Value).IsEmpty());
            Assert.True(((object)null).IsEmpty());
            Assert.False(((object)" ").IsEmpty());
            Assert.True(new List<int>().IsEmpty());
            // Collections count as empty by element count alone, so an array holding a single 0 is
            // not empty.
            Assert.False(new[] { 0 }.IsEmpty());
            Assert.True(((int[])null).IsEmpty());
        }

        [Fact]
        public void CompareExtension_TreatsTheToleranceAsAStrictBound()
        {
            Assert.True(1.0.AlmostEqualTo(1.0 + 1e-8));
            // The bound is strict: a difference exactly equal to the tolerance, 0.5 here, is not
            // almost equal, and NaN never is.
            Assert.False(1.0.AlmostEqualTo(1.5, 0.5));
            Assert.False(double.NaN.AlmostEqualTo(double.NaN));
            Assert.True(1f.AlmostEqualTo(1.25f, 0.5f));
            Assert.False(1f.AlmostEqualTo(1.5f, 0.5f));
        }

        [Fact]
        public void DataColumnExtensions_StoreTheUniqueFlagAndInsertAtAnIndex()
        {
            var table = new DataTable();
            table.Columns.Add("a");
            table.Columns.Add("b");
            var flagged = new DataColumn("flagged");

            table.Columns.Insert(0, flagged);
            // SetUnique keeps the flag as a column extended property and leaves DataColumn.Unique
            // false. GetUnique reads either source.
            flagged.SetUnique(true);

            Assert.Equal(new[] { "flagged", "a", "b" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.True(flagged.GetUnique());
            Assert.False(flagged.Unique);
            Assert.False(table.Columns["a"].GetUnique());
            table.Columns["a"].Unique = true;
            Assert.True(table.Columns["a"].GetUnique());
            // A non-boolean value under that key reads as false.
            table.Columns["b"].ExtendedProperties["ForguncyUnique"] = "yes";
            Assert.False(table.Columns["b"].GetUnique());
            // With three columns, index 9 is out of range and Insert throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => table.Columns.Insert(9, new DataColumn("late")));
        }
    }
}
