/*
 * Tests the value behaviour of plain model classes: how deep Clone copies, what Equals and
 * GetHashCode compare, what factory methods fill in, and how strings are split and joined. Many
 * checks pair Equals with GetHashCode, because equal objects must hash alike for hash-based
 * collections to find them. Each test builds its own objects and changes no process-wide state, so
 * this class is not placed in the shared collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonUtilities.ActiveReports;
using Forguncy.Model;
using Xunit;

namespace CommonUtilities.Tests
{
    public class ModelTests
    {
        [Fact]
        public void AuthorizeInfo_CloneIsDeepAndEqualityIgnoresRoleOrder()
        {
            var info = new AuthorizeInfo { VisitMode = VisitMode.Custom };
            // ShouldSerializeAllowVisitedRoles is the Json.NET convention for skipping a member.
            // It returns false while the role list is empty and true once it has entries.
            Assert.False(info.ShouldSerializeAllowVisitedRoles());
            info.AllowVisitedRoles.AddRange(new[] { "a", "b" });

            var clone = (AuthorizeInfo)info.Clone();
            var reordered = new AuthorizeInfo { VisitMode = VisitMode.Custom };
            reordered.AllowVisitedRoles.AddRange(new[] { "b", "a" });

            Assert.Equal(info, clone);
            // Equality ignores role order: ["a","b"] equals ["b","a"].
            Assert.Equal(info, reordered);
            Assert.True(info.ShouldSerializeAllowVisitedRoles());
            clone.AllowVisitedRoles.Add("c");
            // The clone has its own role list, so adding to it leaves the original with two roles.
            Assert.Equal(2, info.AllowVisitedRoles.Count);
            Assert.NotEqual(info, clone);
            // VisitMode is part of equality as well as the roles.
            reordered.VisitMode = VisitMode.LogonUser;
            Assert.NotEqual(info, reordered);
        }

        [Fact]
        public void AuthorizeInfo_EqualInstancesHashAlike()
        {
            var info = new AuthorizeInfo { VisitMode = VisitMode.Custom };
            info.AllowVisitedRoles.AddRange(new[] { "Sales", "Admin" });
            var reordered = new AuthorizeInfo { VisitMode = VisitMode.Custom };
            reordered.AllowVisitedRoles.AddRange(new[] { "Admin", "Sales" });

            // The set can only find the reordered instance if its hash matches, so the hash must
            // also ignore role order.
            Assert.Contains(reordered, new HashSet<AuthorizeInfo> { info });
        }

        [Fact]
        public void AutoGenreatedIDSetting_CloneCopiesComponentsAndCloneableContent()
        {
            // ArrayList implements ICloneable, so its content is cloned. A plain object does not,
            // so that content is shared by the clone.
            var cloneable = new ArrayList { 1 };
            var shared = new object();
            var setting = new AutoGenreatedIDSetting
            {
                GenerateTime = AutoIDGenerateTime.Save,
                IgnoreConflictWhenSave = true,
                ReusingMode = AbandonedIDReusingMode.Reusing,
                Composition = new List<AutoIDComponent>
                {
                    new AutoIDComponent { ComponentType = AutoIDComponentType.Date, Content = cloneable },
                    null,
                    new AutoIDComponent { Content = shared }
                }
            };

            var clone = (AutoGenreatedIDSetting)setting.Clone();

            // The tuple compares the three scalar settings in one assertion.
            Assert.Equal((setting.GenerateTime, true, setting.ReusingMode), (clone.GenerateTime, clone.IgnoreConflictWhenSave, clone.ReusingMode));
            Assert.NotSame(setting.Composition[0], clone.Composition[0]);
            Assert.Equal(AutoIDComponentType.Date, clone.Composition[0].ComponentType);
            Assert.NotSame(cloneable, clone.Composition[0].Content);
            Assert.Equal(cloneable, (ArrayList)clone.Composition[0].Content);
            // Null entries in Composition are kept as null, and a null Composition stays null
            // after cloning.
            Assert.Null(clone.Composition[1]);
            Assert.Same(shared, clone.Composition[2].Content);
            Assert.Null(((AutoGenreatedIDSetting)new AutoGenreatedIDSetting().Clone()).Composition);
        }

        [Fact]
        public void FlowProcessRole_EqualityDependsOnRoleType()
        {
            var everyoneA = new FlowProcessRole(FlowProcessRoleType.Everyone, "a");
            var everyoneB = new FlowProcessRole(FlowProcessRoleType.Everyone, "b");
            // Two Everyone roles are equal and hash alike whatever their names.
            Assert.Equal(everyoneA, everyoneB);
            Assert.Equal(everyoneA.GetHashCode(), everyoneB.GetHashCode());
            Assert.Equal(FlowProcessRole.Everyone, everyoneA);

            // The constructor that takes only a name creates a User role. User roles compare by
            // both name and type.
            Assert.Equal(FlowProcessRoleType.User, new FlowProcessRole("bob").FlowProcessRoleType);
            Assert.Equal(new FlowProcessRole("bob"), new FlowProcessRole(FlowProcessRoleType.User, "bob"));
            Assert.NotEqual(new FlowProcessRole("bob"), new FlowProcessRole("ann"));
            Assert.NotEqual(new FlowProcessRole("bob"), new FlowProcessRole(FlowProcessRoleType.CustomProperty, "bob"));

            var group = new FlowProcessRole(FlowProcessRoleType.Group, "Sales") { FilterBy = new FilterBy { FilterByType = FilterByType.TableColumn, Name = "Dept" } };
            var sameGroup = (FlowProcessRole)group.Clone();
            // Clone copies FilterBy deeply: renaming the clone's filter leaves the original at
            // "Dept" and makes the two unequal.
            Assert.Equal(group, sameGroup);
            Assert.Equal(group.GetHashCode(), sameGroup.GetHashCode());
            sameGroup.FilterBy.Name = "Area";
            Assert.Equal("Dept", group.FilterBy.Name);
            Assert.NotEqual(group, sameGroup);
            // FilterBy is part of equality, so the same group without a filter is different.
            Assert.NotEqual(group, new FlowProcessRole(FlowProcessRoleType.Group, "Sales"));
            Assert.False(group.Equals(null));
        }

        [Fact]
        public void FlowProcessRole_DisplayNameShowsBuiltInTextsAndGroupFilter()
        {
            Assert.Equal("Everyone", FlowProcessRole.Everyone.DisplayName);
            Assert.Equal("Creator", FlowProcessRole.Creator.DisplayName);
            // ToString gives the same text as DisplayName.
            Assert.Equal("Last Modifier", FlowProcessRole.LastModifier.ToString());
            Assert.Equal("None", FlowProcessRole.None.DisplayName);
            Assert.Equal("bob", new FlowProcessRole("bob").DisplayName);
            Assert.Equal("Sales", new FlowProcessRole(FlowProcessRoleType.Group, "Sales").DisplayName);
            var group = new FlowProcessRole(FlowProcessRoleType.Group, "Sales") { FilterBy = new FilterBy { FilterByType = FilterByType.TableColumn, Name = "Dept" } };
            // A group with a filter is shown as "<filter>.<group>". A TableColumn filter uses its
            // name, while a CurrentUser filter uses its resource text.
            Assert.Equal("Dept.Sales", group.DisplayName);
            group.FilterBy.FilterByType = FilterByType.CurrentUser;
            Assert.Equal("Current User.Sales", group.DisplayName);
            Assert.Equal("Creator", new FilterBy { FilterByType = FilterByType.Creator }.ToString());
            Assert.Equal("Last Modifier", new FilterBy { FilterByType = FilterByType.LastModifier }.ToString());
        }

        [Fact]
        public void UserInfoFlowProcessUsersModel_FindsGroupMembersAndClonesDeeply()
        {
            var model = new UserInfoFlowProcessUsersModel { Users = new List<FlowProcessRole> { new FlowProcessRole("bob") } };
            model.GroupUserInfoList.Add(new GroupUserInfo { GroupName = "Sales", GroupUsers = new List<string> { "ann", "bob" } });
            model.GroupUserInfoList.Add(new GroupUserInfo { GroupName = "Sales", GroupUsers = new List<string> { "eve" } });

            // Both entries are named "Sales", but only the first one's members are returned, so
            // "eve" is missing. An unknown group gives an empty sequence.
            Assert.Equal(new[] { new FlowProcessRole("ann"), new FlowProcessRole("bob") }, model.GroupUserRoleFinder("Sales"));
            Assert.Empty(model.GroupUserRoleFinder("HR"));
            Assert.Throws<NotSupportedException>(() => model.CustomPropertyUserRoleFinder(new FlowProcessRole("bob")));

            var clone = Assert.IsType<UserInfoFlowProcessUsersModel>(model.Clone());
            Assert.Equal(model.Users, clone.Users);
            Assert.NotSame(model.Users[0], clone.Users[0]);
            Assert.Null(clone.Groups);
            Assert.Null(clone.CustomProperties);
            Assert.Equal(2, clone.GroupUserInfoList.Count);
            clone.GroupUserInfoList[0].GroupUsers.Add("joe");
            Assert.Equal(2, model.GroupUserInfoList[0].GroupUsers.Count);
            // The clone's group lists are separate: "joe" raises only the clone's result to three
            // members.
            Assert.Equal(3, clone.GroupUserRoleFinder("Sales").Count());
        }

        [Fact]
        public void MappingItemInfo_EqualsOnBothSides()
        {
            var item = new MappingItemInfo("Orders", "T_ORDERS");

            Assert.Equal(item, new MappingItemInfo("Orders", "T_ORDERS"));
            Assert.Equal(item.GetHashCode(), new MappingItemInfo("Orders", "T_ORDERS").GetHashCode());
            // Equality depends on which field holds which value, so swapping them gives a
            // different item.
            Assert.NotEqual(item, new MappingItemInfo("T_ORDERS", "Orders"));
            Assert.NotEqual(item, new MappingItemInfo("Orders", ""));
            Assert.False(item.Equals(null));
            Assert.True(new MappingItemInfo(null, null).Equals(null));
            // The parameterless constructor hashes like the one given two nulls.
            Assert.Equal(new MappingItemInfo().GetHashCode(), new MappingItemInfo(null, null).GetHashCode());
        }

        [Fact]
        public void DataSourceChange_FactoriesFillOldAndNewValues()
        {
            (DataSourceChangeType, string, string, string) Parts(DataSourceChange c) => (c.ChangeType, c.DataSourceName, c.OldValue, c.NewValue);

            // Add stores the name as NewValue and Remove stores it as OldValue. Rename reports the
            // new name as DataSourceName. The column factories take the column first and the data
            // source last, and EditColumn uses the column for both old and new.
            Assert.Equal((DataSourceChangeType.Add, "ds", null, "ds"), Parts(DataSourceChange.CreateAdd("ds")));
            Assert.Equal((DataSourceChangeType.Remove, "ds", "ds", null), Parts(DataSourceChange.CreateRemove("ds")));
            Assert.Equal((DataSourceChangeType.Rename, "new", "old", "new"), Parts(DataSourceChange.CreateRename("old", "new")));
            Assert.Equal((DataSourceChangeType.AddColumn, "ds", null, "c"), Parts(DataSourceChange.CreateAddColumn("c", "ds")));
            Assert.Equal((DataSourceChangeType.RemoveColumn, "ds", "c", null), Parts(DataSourceChange.CreateRemoveColumn("c", "ds")));
            Assert.Equal((DataSourceChangeType.RenameColumn, "ds", "c1", "c2"), Parts(DataSourceChange.CreateRenameColumn("c1", "c2", "ds")));
            Assert.Equal((DataSourceChangeType.EditColumn, "ds", "c", "c"), Parts(DataSourceChange.CreateEditColumn("c", "ds")));
            Assert.Equal((DataSourceChangeType.UpdateGuid, "ds", "g1", "g2"), Parts(DataSourceChange.CreateUpdateGuid("g1", "g2", "ds")));
        }

        [Fact]
        public void UserInfo_RoleStringSplitsAndJoinsOnCommas()
        {
            var user = new UserInfo("bob", "Bob");
            user.Role.Add("old");

            // The setter replaces the existing roles ("old" is gone) and splits on commas without
            // trimming, which keeps " hr". Ordinal ordering puts the leading space first.
            user.RoleString = "admin,sales, hr";

            Assert.Equal(new[] { " hr", "admin", "sales" }, user.Role.OrderBy(r => r, StringComparer.Ordinal));
            user.RoleString = "x";
            Assert.Equal("x", user.RoleString);
            user.Role.Add("y");
            // The getter joins roles with commas in no fixed order, so the parts are sorted before
            // comparing.
            Assert.Equal(new[] { "x", "y" }, user.RoleString.Split(',').OrderBy(r => r));
        }

        [Fact]
        public void RequestUserInfo_BuildsExtendedPropertyListOnceFromTheDictionary()
        {
            var request = new RequestUserInfo();
            // The list stays null until a dictionary is assigned.
            Assert.Null(request.ExtendedPropertyList);

            request.ExtendedProperties = new Dictionary<string, string> { ["Dept"] = "Sales", ["Age"] = "30" };
            var list = request.ExtendedPropertyList;

            // The list follows the dictionary's order.
            Assert.Equal(new[] { ("Dept", "Sales"), ("Age", "30") }, list.Select(p => (p.PropertyName, p.Value)));
            request.ExtendedProperties["City"] = "Rome";
            // The list is built only once: later dictionary edits don't show, and the same
            // instance is returned.
            Assert.Same(list, request.ExtendedPropertyList);
            Assert.Empty(RequestUserInfo.ConvertExtendedProperties(new Dictionary<string, string>()));
        }

        [Fact]
        public void OrganizationLevelAndPropertyInfo_EqualityNeedsAllKeyFields()
        {
            var level = new OrganizationLevelInfo { ID = 1, OrganizationLevelName = "Dept" };
            // OrganizationLevelValueInfo equals the base type when ID and name match, and its
            // Value is not compared. A different name or ID breaks equality.
            Assert.Equal(level, new OrganizationLevelValueInfo { ID = 1, OrganizationLevelName = "Dept", Value = "x" });
            Assert.Equal(level.GetHashCode(), new OrganizationLevelInfo { ID = 1, OrganizationLevelName = "Dept" }.GetHashCode());
            Assert.NotEqual(level, new OrganizationLevelInfo { ID = 1, OrganizationLevelName = "Team" });
            Assert.NotEqual(level, new OrganizationLevelInfo { ID = 2, OrganizationLevelName = "Dept" });
            // An instance with a null name still hashes the same every time.
            Assert.Equal(new OrganizationLevelInfo { ID = 3 }.GetHashCode(), new OrganizationLevelInfo { ID = 3 }.GetHashCode());

            var property = new PropertyInfo { PropertyName = "Age", PropertyType = PropertyType.User };
            var withValue = new PropertyValueInfo { PropertyName = "Age", PropertyType = PropertyType.User, Value = "30" };
            Assert.Equal(property, withValue);
            Assert.Equal(property.GetHashCode(), withValue.GetHashCode());
            // The property name is compared case-sensitively, and the type must also match. Value
            // on PropertyValueInfo is ignored.
            Assert.NotEqual(property, new PropertyInfo { PropertyName = "age", PropertyType = PropertyType.User });
            Assert.NotEqual(property, new PropertyInfo { PropertyName = "Age", PropertyType = PropertyType.Text });
            Assert.Equal(new PropertyInfo().GetHashCode(), new PropertyInfo().GetHashCode());
        }

        [Fact]
        public void ResultData_GetPureInfoDropsProperties()
        {
            var data = new ResultData { Result = true, Message = "done" };
            data.Properties["extra"] = 1;

            var pure = data.GetPureInfo();

            // The exact type is ResultDataBase, not a ResultData, so Properties is gone while
            // Result and Message are copied.
            Assert.Equal(typeof(ResultDataBase), pure.GetType());
            Assert.True(pure.Result);
            Assert.Equal("done", pure.Message);
        }

        [Fact]
        public void CustomPropertyValueResult_NotFindIsOneSharedEmptyResult()
        {
            // NotFind returns one shared instance, with Find false and Value null.
            Assert.Same(CustomPropertyValueResult.NotFind, CustomPropertyValueResult.NotFind);
            Assert.False(CustomPropertyValueResult.NotFind.Find);
            Assert.Null(CustomPropertyValueResult.NotFind.Value);
        }
    }
}
