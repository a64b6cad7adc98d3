/*
 * Data classes for users, organizations and custom properties, several of them carrying JSON
 * attributes. UserInfo creates each collection-backed property on first read, so those properties
 * never read as null; OrganizationRole has no such default and can be null. RequestUserInfo builds
 * a property list from a name-to-value dictionary and caches it. Organization levels compare by ID
 * and name and properties by name and type, each with a matching hash code.
 */
using System;
using CommonUtilities;
using Forguncy;
using System.Collections.Generic;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace CommonUtilities
{
    public class UserInfo /*注册中的用户信息*/
    {
        HashSet<string> _role;
        HashSet<int> _organizationBelongsTo;
        HashSet<int> _organizationLeader;
        HashSet<int> _permissionOrganizationIDs;

        List<PropertyValueInfo> _properties;
        List<OrganizationLevelValueInfo> _organizationLevelValues;

        public UserInfo()
        {
        }

        public UserInfo(string userName, string fullName)
        {
            UserName = userName;
            FullName = fullName;
        }

        public string UserName { get; set; }

        public string FullName { get; set; }

        public string Email { get; set; }

        public string Picture { get; set; }

        public bool HasPicture { set; get; }

        [JsonIgnore] //不序列化，用于比较时区分账户的变更情况
        public string Sid { get; set; }

        /// <summary>
        /// Assigning null is allowed; the next read replaces it with a new empty set.
        /// </summary>
        public HashSet<string> Role
        {
            get
            {
                if (_role == null)
                {
                    _role = new HashSet<string>();
                }

                return _role;
            }
            set { _role = value; }
        }

        /// <summary>
        /// Joins roles with commas on read and splits on commas on write, with no trimming. So "a,
        /// b" gives a and " b", an empty string gives one empty role, a role containing a comma
        /// does not survive a round trip, and a null value throws.
        /// </summary>
        public string RoleString
        {
            get { return string.Join(",", Role); }
            set
            {
                // ReSharper disable once StringLiteralTypo
                Role = new HashSet<string>(value.Split(','));
            }
        }

        public string OrganizationSuperior { get; set; }

        public System.Collections.Generic.HashSet<int> OrganizationBelongsTo
        {
            get
            {
                if (_organizationBelongsTo == null)
                {
                    _organizationBelongsTo = new HashSet<int>();
                }

                return _organizationBelongsTo;
            }
            set { _organizationBelongsTo = value; }
        }

        public System.Collections.Generic.HashSet<int> OrganizationLeader
        {
            get
            {
                if (_organizationLeader == null)
                {
                    _organizationLeader = new HashSet<int>();
                }

                return _organizationLeader;
            }
            set { _organizationLeader = value; }
        }

        public Dictionary<int, string> OrganizationRole { get; set; }

        public HashSet<int> PermissionOrganizationIDs
        {
            get
            {
                if (_permissionOrganizationIDs == null)
                {
                    _permissionOrganizationIDs = new HashSet<int>();
                }

                return _permissionOrganizationIDs;
            }
            set { _permissionOrganizationIDs = value; }
        }

        public List<PropertyValueInfo> Properties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = new List<PropertyValueInfo>();
                }

                return _properties;
            }
            set => _properties = value;
        }

        public List<OrganizationLevelValueInfo> OrganizationLevelValues
        {
            get
            {
                if (_organizationLevelValues == null)
                {
                    _organizationLevelValues = new List<OrganizationLevelValueInfo>();
                }

                return _organizationLevelValues;
            }
            set { _organizationLevelValues = value; }
        }
    }

    /// <summary>
    /// A tree node whose JSON uses short camel-case keys such as pId; Path is left out of JSON.
    /// </summary>
    public class OrganizationNodeInfo
    {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("pId")]
        public int ParentID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("nodeLevelId")]
        public int NodeLevelID { get; set; }

        [JsonProperty("nodeOrder")]
        public int NodeOrder { get; set; }

        [JsonIgnore]
        public string Path { get; set; }
    }

    //用于请求用户数据的中转
    public class RequestUserInfo : ApiUserInfoBase
    {
        public string Password { get; set; }

        private List<PropertyValueInfo> _extendedPropertyList;

        /// <summary>
        /// Built from ExtendedProperties on first read and then cached, so later changes to that
        /// dictionary are not reflected. When the dictionary is null, the result stays null and
        /// conversion is tried again on each read.
        /// </summary>
        public List<PropertyValueInfo> ExtendedPropertyList
        {
            get
            {
                if (_extendedPropertyList == null)
                {
                    _extendedPropertyList = ConvertExtendedProperties(ExtendedProperties);
                }

                return _extendedPropertyList;
            }
        }

        /// <summary>
        /// Maps each dictionary entry to a name-and-value pair in enumeration order, leaving
        /// PropertyType at its default; a null dictionary returns null and an empty one returns an
        /// empty list.
        /// </summary>
        public static List<PropertyValueInfo> ConvertExtendedProperties(Dictionary<string, string> extendedProperties)
        {
            if (extendedProperties == null)
            {
                return null;
            }

            List<PropertyValueInfo> results = new List<PropertyValueInfo>();
            foreach (KeyValuePair<string, string> keyValuePair in extendedProperties)
            {
                results.Add(new PropertyValueInfo()
                {
                    PropertyName = keyValuePair.Key,
                    Value = keyValuePair.Value
                });
            }

            return results;
        }
    }

    public class OrganizationLevelInfo
    {
        public int ID { get; set; }

        public string OrganizationLevelName { get; set; }

        #region Override

        /// <summary>
        /// Uses string equality on the name, so the comparison is ordinal and case-sensitive, and
        /// an OrganizationLevelValueInfo can equal a plain OrganizationLevelInfo with the same ID
        /// and name.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is OrganizationLevelInfo info
                   && info.ID == this.ID
                   && this.OrganizationLevelName == info.OrganizationLevelName;
        }

        /// <summary>
        /// A null name falls back to the ID hash alone, which matches Equals treating two null
        /// names as equal.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.OrganizationLevelName == null)
            {
                return ID.GetHashCode();
            }

            return this.OrganizationLevelName.GetHashCode() ^ this.ID.GetHashCode();
        }

        #endregion
    }

    /// <summary>
    /// Inherits equality from its base, so two entries with the same ID and name but a different
    /// Value compare equal.
    /// </summary>
    public class OrganizationLevelValueInfo : OrganizationLevelInfo
    {
        public string Value { get; set; }
    }

    //返回给Api调用方的属性类型
    public class PropertyInfo
    {
        public string PropertyName { get; set; }

        public PropertyType PropertyType { get; set; }

        #region Override
        /// <summary>
        /// Here string.Equals is ordinal and treats two null names as equal, which the null branch
        /// of GetHashCode matches.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is PropertyInfo propertyInfo && string.Equals(propertyInfo.PropertyName, this.PropertyName) && this.PropertyType == propertyInfo.PropertyType;
        }

        public override int GetHashCode()
        {
            if (this.PropertyName == null)
            {
                return this.PropertyType.GetHashCode();
            }

            return this.PropertyName.GetHashCode() ^ this.PropertyType.GetHashCode();
        }
        #endregion
    }

    //返回给UserModel的属性类型，属性类型为小写
    public class PropertyInfoForUser
    {
        public string PropertyName { get; set; }

        public string PropertyType { get; set; }
    }

    /// <summary>
    /// Value takes no part in the inherited Equals or GetHashCode.
    /// </summary>
    public class PropertyValueInfo : PropertyInfo
    {
        public string Value { get; set; }
    }
}
