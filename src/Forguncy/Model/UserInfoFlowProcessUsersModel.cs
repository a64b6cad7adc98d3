/*
 * Flow process user model that resolves group roles from its own in-memory list of GroupUserInfo
 * entries. The constructor plugs two finders into the base model: group lookup expands a group
 * into User roles, and custom-property lookup throws NotSupportedException. Clone adds copies of
 * the group entries to the copy's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Forguncy.Model
{
    public class UserInfoFlowProcessUsersModel : FlowProcessUsersModel
    {
        public UserInfoFlowProcessUsersModel()
        {
            GroupUserRoleFinder = FindGroupUserRole;
            CustomPropertyUserRoleFinder = FindCustomPropertyUserRole;

        }

        /// <summary>
        /// The match on GroupName is exact and case-sensitive, and only the first matching group is
        /// used. An unknown name yields an empty sequence, and because this is an iterator nothing
        /// runs until the result is enumerated.
        /// </summary>
        IEnumerable<FlowProcessRole> FindGroupUserRole(string name)
        {
            if (GroupUserInfoList.Any(group => group.GroupName == name))
            {
                var groupUsers = GroupUserInfoList.First(group => group.GroupName == name).GroupUsers;
                foreach (string userName in groupUsers)
                {
                    yield return new FlowProcessRole(FlowProcessRoleType.User, userName);
                }
            }
        }

        private FlowProcessRole FindCustomPropertyUserRole(FlowProcessRole role)
        {
            throw new NotSupportedException();
        }

        private List<GroupUserInfo> _groupUserInfoList;

        public List<GroupUserInfo> GroupUserInfoList
        {
            get
            {
                // The getter never returns null; assigning null just makes the next read start a
                // fresh empty list.
                if (_groupUserInfoList == null)
                {
                    _groupUserInfoList = new List<GroupUserInfo>();
                }
                return _groupUserInfoList;
            }
            set { _groupUserInfoList = value; }
        }

        public override object Clone()
        {
            UserInfoFlowProcessUsersModel model = base.Clone() as UserInfoFlowProcessUsersModel;
            // Each entry is cloned on its own, so the copy and this instance do not share
            // GroupUserInfo objects.
            foreach (GroupUserInfo info in this.GroupUserInfoList)
            {
                model.GroupUserInfoList.Add(info.Clone() as GroupUserInfo);
            }
            return model;
        }
    }
}
