/*
 * Models the participants of a flow process. A role is identified by its type, plus its name for
 * some types and its filter for groups, and equality and hashing use exactly those fields. Roles,
 * filters and the users model copy themselves through Clone. The users model rebuilds itself
 * through its runtime type's parameterless constructor and clones its three role lists entry by
 * entry. Display text comes from localized resources for the fixed role types and from names
 * otherwise.
 */
using Forguncy.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Forguncy.Model
{
    public class FlowProcessRole : ICloneable
    {
        /// <summary>
        /// The attribute only informs serializers and designers; it does not assign the value, so
        /// an unset property holds the enum's default.
        /// </summary>
        [DefaultValue(FlowProcessRoleType.User)]
        public FlowProcessRoleType FlowProcessRoleType { get; set; }

        /// <summary>
        /// Name counts only for CustomProperty, Group, TableColumn and User roles, so two Everyone
        /// roles with different names are equal. FilterBy counts only for groups. other must be
        /// non-null, which Equals checks first.
        /// </summary>
        private bool EqualsRole(FlowProcessRole other)
        {
            if (FlowProcessRoleType != other.FlowProcessRoleType)
            {
                return false;
            }

            if ((FlowProcessRoleType == FlowProcessRoleType.CustomProperty || FlowProcessRoleType == FlowProcessRoleType.Group || FlowProcessRoleType == FlowProcessRoleType.TableColumn || FlowProcessRoleType == FlowProcessRoleType.User))
            {
                if (!String.Equals(Name, other.Name))
                {
                    return false;
                }
            }

            if (FlowProcessRoleType == FlowProcessRoleType.Group)
            {
                // The two-argument static object.Equals treats two null filters as equal and
                // otherwise defers to FilterBy.Equals.
                if (!Equals(FilterBy, other.FilterBy))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// XORs the same fields that EqualsRole compares, so equal roles hash alike; a null Name or
        /// FilterBy simply adds nothing.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 0;
            result ^= FlowProcessRoleType.GetHashCode();
            if (Name != null)
            {
                if ((FlowProcessRoleType == FlowProcessRoleType.CustomProperty || FlowProcessRoleType == FlowProcessRoleType.Group || FlowProcessRoleType == FlowProcessRoleType.TableColumn || FlowProcessRoleType == FlowProcessRoleType.User))
                {
                    result ^= Name.GetHashCode();
                }
            }

            if (FlowProcessRoleType == FlowProcessRoleType.Group)
            {
                if (FilterBy != null)
                {
                    result ^= FilterBy.GetHashCode();
                }
            }

            return result;
        }

        /// <summary>
        /// Predefined roles for the fixed types. Compare against them with Equals, because clones
        /// and deserialized roles are different instances that still compare equal by type.
        /// </summary>
        public static readonly FlowProcessRole Everyone = new FlowProcessRole()
        {
            FlowProcessRoleType = FlowProcessRoleType.Everyone
        };

        public static readonly FlowProcessRole None = new FlowProcessRole()
        {
            FlowProcessRoleType = FlowProcessRoleType.None
        };

        public static readonly FlowProcessRole Creator = new FlowProcessRole()
        {
            FlowProcessRoleType = FlowProcessRoleType.Creator
        };

        public static readonly FlowProcessRole LastModifier = new FlowProcessRole()
        {
            FlowProcessRoleType = FlowProcessRoleType.LastModifier
        };

        public FlowProcessRole()
        {
        }

        /// <summary>
        /// Shorthand for a User role named userName.
        /// </summary>
        public FlowProcessRole(string userName) : this(FlowProcessRoleType.User, userName)
        {
        }

        public FlowProcessRole(FlowProcessRoleType userType, string name)
        {
            FlowProcessRoleType = userType;
            Name = name;
        }

        public string DisplayName
        {
            get
            {
                switch (FlowProcessRoleType)
                {
                    case FlowProcessRoleType.Everyone:
                        return Resources.FlowProcessRoleType_Everyone;
                    case FlowProcessRoleType.Creator:
                        return Resources.FlowProcessRoleType_Creator;
                    case FlowProcessRoleType.LastModifier:
                        return Resources.FlowProcessRoleType_LastModifier;
                    case FlowProcessRoleType.None:
                        return Resources.FlowProcessRole_Name_None;
                    // A group with a filter shows as filter text, a dot, then the group name; e.g.
                    // a TableColumn filter named Dept on group Leaders gives "Dept.Leaders".
                    case FlowProcessRoleType.Group:
                        var groupName = Name;
                        if (this.FilterBy != null)
                        {
                            groupName = string.Format("{0}.{1}", FilterBy.ToString(), groupName);
                        }

                        return groupName;
                    // The remaining types, including User, CustomProperty and TableColumn, show
                    // their Name, which may be null.
                    default:
                        return Name;
                }
            }
        }

        public override string ToString()
        {
            return DisplayName;
        }

        [DefaultValue((string)null)]
        public string Name { get; set; }

        [DefaultValue((string)null)]
        public FilterBy FilterBy { get; set; }

        /// <summary>
        /// Requires the same runtime type, so a subclass instance never equals a plain
        /// FlowProcessRole even with identical fields.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return EqualsRole((FlowProcessRole)obj);
        }

        /// <summary>
        /// FilterBy is copied through its own Clone, so editing the clone's filter leaves the
        /// original untouched.
        /// </summary>
        public object Clone()
        {
            return new FlowProcessRole()
            {
                FlowProcessRoleType = FlowProcessRoleType,
                Name = this.Name,
                FilterBy = this.FilterBy?.Clone() as FilterBy
            };
        }
    }

    public class FilterBy : ICloneable
    {
        [DefaultValue((string)null)]
        public string Name { get; set; }

        public FilterByType FilterByType { get; set; }

        public object Clone()
        {
            return new FilterBy() {FilterByType = this.FilterByType, Name = this.Name};
        }

        public override bool Equals(object obj)
        {
            var other = obj as FilterBy;
            if (other == null)
            {
                return false;
            }

            // Compares type and name; two filters with null names and the same type are equal.
            return this.FilterByType == other.FilterByType && this.Name == other.Name;
        }

        /// <summary>
        /// A null Name gives 0 whatever the type, which still keeps equal filters hashing alike.
        /// </summary>
        public override int GetHashCode()
        {
            if (Name != null)
            {
                return Name.GetHashCode() ^ FilterByType.GetHashCode();
            }
            return 0;
        }

        public override string ToString()
        {
            switch (this.FilterByType)
            {
                case FilterByType.CurrentUser:
                    return Resources.CurrentUser;
                case FilterByType.TableColumn:
                    return Name;
                case FilterByType.Creator:
                    return Resources.FlowProcessRoleType_Creator;
                case FilterByType.LastModifier:
                    return Resources.FlowProcessRoleType_LastModifier;
                default:
                    // For any other FilterByType, object.ToString returns the full type name.
                    return base.ToString();
            }
        }
    }

    public class FlowProcessUsersModel : ICloneable
    {
        public List<FlowProcessRole> Users { get; set; }

        public List<FlowProcessRole> Groups { get; set; }

        public List<FlowProcessRole> CustomProperties { get; set; }

        /// <summary>
        /// Gives the user roles of the group with the given name. Not serialized and not cloned:
        /// a subclass sets it in its constructor.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public Func<string, IEnumerable<FlowProcessRole>> GroupUserRoleFinder { get; set; }

        /// <summary>
        /// Gives the user role a custom property role stands for. Not serialized and not cloned:
        /// a subclass sets it in its constructor.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public Func<FlowProcessRole, FlowProcessRole> CustomPropertyUserRoleFinder { get; set; }

        /// <summary>
        /// Creates the copy through the runtime type's parameterless constructor, so a subclass
        /// clone keeps its own type and runs its own constructor. Null lists stay null, and each
        /// entry must be non-null because Clone is called on it directly.
        /// </summary>
        public virtual object Clone()
        {
            var cloneResult = Activator.CreateInstance(this.GetType()) as FlowProcessUsersModel;
            if (Users != null)
            {
                cloneResult.Users = new List<FlowProcessRole>();
                foreach (var user in Users)
                {
                    cloneResult.Users.Add(user.Clone() as FlowProcessRole);
                }
            }

            if (Groups != null)
            {
                cloneResult.Groups = new List<FlowProcessRole>();
                foreach (var group in Groups)
                {
                    cloneResult.Groups.Add(group.Clone() as FlowProcessRole);
                }
            }

            if (CustomProperties != null)
            {
                cloneResult.CustomProperties = new List<FlowProcessRole>();
                foreach (var property in CustomProperties)
                {
                    cloneResult.CustomProperties.Add(property.Clone() as FlowProcessRole);
                }
            }

            return cloneResult;
        }
    }

    public class GroupUserInfo : ICloneable
    {
        private List<string> _groupUsers;

        public string GroupName { get; set; }

        /// <summary>
        /// The first read creates an empty list, so the getter never returns null; assigning null
        /// brings back that lazy creation on the next read.
        /// </summary>
        public List<string> GroupUsers
        {
            get
            {
                if (_groupUsers == null)
                {
                    _groupUsers = new List<string>();
                }

                return _groupUsers;
            }
            set
            {
                _groupUsers = value;
            }
        }

        /// <summary>
        /// Copies the names into the clone's own list, so later changes to either list stay
        /// separate.
        /// </summary>
        public object Clone()
        {
            var cloneResult = new GroupUserInfo();
            cloneResult.GroupName = GroupName;
            foreach (var user in GroupUsers)
            {
                cloneResult.GroupUsers.Add(user);
            }

            return cloneResult;
        }
    }

    public class UserAssignToInfo
    {
        public string UserName { get; set; }

        public string FullName { get; set; }
    }
}
