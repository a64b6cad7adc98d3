/*
 * Pins down the exact strings and flags that NameManager, the per-type name abilities, the
 * org-path check and the user-service-field check give for sample inputs. Several cases set a rule
 * that keeps a character beside one that replaces it, so widening or narrowing a single character
 * class breaks one specific assertion. The org-path check runs on a worker task under a time
 * limit, so a slow match fails the test instead of stalling the run.
 */
using System;
using System.Threading.Tasks;
using Forguncy.Common;
using Xunit;

namespace CommonUtilities.Tests
{
    public class NameRulesTests
    {
        [Fact]
        public void MakeValideTableName_CleansToAnIdentifierOfTheSameLength()
        {
            // Each forbidden character becomes one underscore, and a leading ASCII digit also
            // gains an underscore prefix, so this 14-character input comes back with 15
            // characters.
            Assert.Equal("_1_Order_Items_", NameManager.MakeValideTableName("1 Order-Items."));
            // The full-width letter stays, while the full-width digit is replaced like any other
            // forbidden character.
            Assert.Equal("Ｐ_", NameManager.MakeValideTableName("Ｐ１"));
            Assert.Equal("__", NameManager.MakeValideTableName("##"));
            Assert.Equal("x_y", NameManager.MakeValideFieldName("x.y"));
            Assert.Equal(string.Empty, NameManager.MakeBasicValideTableOrFieldName(""));
        }

        [Fact]
        public void MakeValidePageName_ReplacesReservedCharactersAndTrailingDots()
        {
            // Outer spaces are trimmed, slash and colon become underscores, and the two trailing
            // dots collapse into a single underscore.
            Assert.Equal("Sales_Q1_Report_", NameManager.MakeValidePageName("  Sales/Q1:Report..  "));
            Assert.Equal("a_b_c 第_", NameManager.MakeValidePageName("a#b%c 第１"));
            Assert.Equal("v1.2", NameManager.MakeValidePageName("v1.2"));
            Assert.Equal(string.Empty, NameManager.MakeValidePageName(null));
        }

        [Fact]
        public void MakeValideName_PrefixesLeadingDigitAndKeepsSpacesOnlyWhenAllowed()
        {
            // The space survives only with the default argument; passing false replaces it along
            // with the hyphen.
            Assert.Equal("_1a_b c", NameManager.MakeValideName("1a-b c"));
            Assert.Equal("_1a_b_c", NameManager.MakeValideName("1a-b c", false));
            Assert.Equal("_a", NameManager.MakeValideName("_a"));
        }

        [Fact]
        public void GetDefaultName_NumbersPastTakenNamesIgnoringCase()
        {
            // Numbering starts at 1 and compares taken names ignoring case, so "table1" and
            // "TABLE2" push the result to 3.
            Assert.Equal("Table1", NameManager.GetDefaultName("Table", new string[0]));
            Assert.Equal("Table3", NameManager.GetDefaultName("Table", new[] { "table1", "TABLE2" }));
            // A trailing number on the base name is treated as the counter, so a taken "Table9"
            // continues to "Table10" instead of getting a number appended.
            Assert.Equal("Table10", NameManager.GetDefaultName("Table9", new[] { "Table9" }));
            // The parenthesised mode starts counting at 2 instead of 1.
            Assert.Equal("Page (2)", NameManager.GetDefaultName("Page", new string[0], DuplicateNameMode.IndexWithParentheses));
            Assert.Equal("Page (3)", NameManager.GetDefaultName("Page", new[] { "page (2)" }, DuplicateNameMode.IndexWithParentheses));
            Assert.Equal("Page (6)", NameManager.GetDefaultName("Page (5)", new[] { "Page (5)" }, DuplicateNameMode.IndexWithParentheses));
        }

        [Fact]
        public void IsValidName_AppliesTheRuleOfEachNameType()
        {
            Assert.False(NameManager.IsValidName(NewNameType.TableName, "a b"));
            Assert.Equal("a_b", NameManager.MakeValidName(NewNameType.TableName, "a b"));
            Assert.True(NameManager.IsValidName(NewNameType.PageName, "a b"));
            Assert.False(NameManager.IsValidName(NewNameType.FolderName, "a/b"));
            Assert.Equal("a_b", NameManager.MakeValidName(NewNameType.FolderName, "a/b"));
            Assert.Equal("x_y", NameManager.MakeValidName(NewNameType.FieldName, "x.y"));
            // A value outside the enum is accepted as it stands.
            Assert.True(NameManager.IsValidName((NewNameType)99, "a/b"));
        }

        [Fact]
        public async Task IsInValidImportOrgStr_RejectsBadCharactersAndBrokenPaths()
        {
            // The method answers true when the text is rejected: slash-separated segments
            // containing ';', '<...>' and '#' pass, while '&', an empty segment or empty text
            // fail.
            Assert.False(NameManager.IsInValidImportOrgStr("Sales/East;HR<Manager>#1"));
            Assert.True(NameManager.IsInValidImportOrgStr("Sales&Co"));
            Assert.True(NameManager.IsInValidImportOrgStr("Sales//East"));
            Assert.True(NameManager.IsInValidImportOrgStr(""));

            // A 30-character segment that ends in a slash or an unclosed '<' must be rejected
            // before the ten-second delay finishes; otherwise Assert.Same fails.
            var longName = new string('a', 30);
            var check = Task.Run(() => NameManager.IsInValidImportOrgStr(longName + "/") && NameManager.IsInValidImportOrgStr(longName + "<b") && !new OrgNameAbility().IsNameValid(longName + "/"));
            Assert.Same(check, await Task.WhenAny(check, Task.Delay(10000)));
            Assert.True(await check);
        }

        [Fact]
        public void NameAbilities_ReplaceOnlyWhatTheirRuleForbids()
        {
            var page = new PageNameAbility();
            // Only the last of the trailing dots is replaced here, unlike the collapse into one
            // underscore in MakeValidePageName.
            Assert.Equal("_a_b._", page.MakeNameValid("１a/b.."));
            Assert.True(page.IsNameValid("1ab"));
            Assert.False(page.IsNameValid(" ab"));
            Assert.True(page.IsNameValid(null));
            Assert.Equal("a--b", page.MakeNameValid("a/b", "--"));

            var table = new TableNameAbility();
            // The leading space becomes the underscore, so no extra prefix is added for the digit
            // after it.
            Assert.Equal("_1a_b", table.MakeNameValid(" 1a b"));
            Assert.Equal("_1ab", table.MakeNameValid("1ab"));
            Assert.Equal("a--b", table.MakeNameValid("a b", "--"));

            // Both abilities replace the colon; only the export-file rule also replaces the
            // trailing dot.
            Assert.Equal("1a_b.", new UserServiceFieldNameAbility().MakeNameValid("1a:b."));
            Assert.Equal("1a_b_", new ExportFileNameAbility().MakeNameValid("1a:b."));

            var org = new OrgNameAbility();
            Assert.True(org.IsNameValid("Sales/East"));
            Assert.False(org.IsNameValid("Sales&Co"));
            Assert.Throws<InvalidOperationException>(() => org.MakeNameValid("Sales"));
        }

        [Fact]
        public void UserServiceFieldNameValidator_RejectsEmptyAndReservedCharacters()
        {
            Assert.True(UserServiceFieldNameValidator.IsValidUserServiceField("Full Name １"));
            Assert.False(UserServiceFieldNameValidator.IsValidUserServiceField("Phone/Fax"));
            Assert.False(UserServiceFieldNameValidator.IsValidUserServiceField(" a; "));
            Assert.False(UserServiceFieldNameValidator.IsValidUserServiceField(null));
            Assert.False(UserServiceFieldNameValidator.IsValidUserServiceField(""));
        }
    }
}
