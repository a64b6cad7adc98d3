using System.Collections.Generic;
using CommonUtilities;

namespace Forguncy
{
    /// <summary>
    /// User data exchanged with API callers: the basic user fields plus extended property values
    /// keyed by property name.
    /// </summary>
    public class ApiUserInfoBase : BasicUserInfo
    {
        public Dictionary<string, string> ExtendedProperties { get; set; }
    }
}
