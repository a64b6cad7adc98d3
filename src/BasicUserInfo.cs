/*
 * Holds a user's profile fields and role names. A new instance starts enabled, and reading Role
 * never yields null.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace CommonUtilities
{
    public class BasicUserInfo
    {
        private HashSet<string> _role;

        public BasicUserInfo()
        {
            IsEnabled = true;
        }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public bool HasPicture { get; set; }
        /// <summary>
        /// The attribute only describes the default to serializers and designers; the constructor
        /// is what actually sets true.
        /// </summary>
        [DefaultValue(true)]
        public bool IsEnabled { get; set; }
        public HashSet<string> Role
        {
            get
            {
                // The set is created lazily so callers can add roles directly. Assigning null
                // makes the next read return a fresh empty set.
                if (_role == null)
                {
                    _role = new HashSet<string>();
                }
                return _role;
            }
            set { _role = value; }
        }
    }
}
