/*
 * Holds an access rule made of a visit mode and a list of role names, with copying and value
 * equality. Clone adds each role to the new object's own list, so the copy's list can change
 * without touching the source; Equals and GetHashCode treat the roles as an unordered collection
 * in which duplicates still count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CommonUtilities
{
    public class AuthorizeInfo : ICloneable
    {
        private VisitMode _visitMode = VisitMode.Anonymous;
        private List<string> _allowVisitedRoles = new List<string>();

        /// <summary>
        /// Anonymous is both the field's initial value and the declared default, so serializers
        /// that honor DefaultValue can leave it out.
        /// </summary>
        [DefaultValue(VisitMode.Anonymous)]
        public VisitMode VisitMode
        {
            get { return this._visitMode; }
            set
            {
                if (this._visitMode != value)
                {
                    _visitMode = value;
                }
            }
        }

        public List<string> AllowVisitedRoles
        {
            get { return this._allowVisitedRoles; }
        }

        /// <summary>
        /// Follows the ShouldSerialize naming pattern, which lets serializers that honor it skip an
        /// empty role list.
        /// </summary>
        public bool ShouldSerializeAllowVisitedRoles()
        {
            return this.AllowVisitedRoles != null && this.AllowVisitedRoles.Count != 0;
        }

        public object Clone()
        {
            AuthorizeInfo authorizeInfo = new AuthorizeInfo();
            authorizeInfo.VisitMode = this.VisitMode;
            for (int i = 0; i < this.AllowVisitedRoles.Count; i++)
            {
                authorizeInfo.AllowVisitedRoles.Add(this.AllowVisitedRoles[i]);
            }
            return authorizeInfo;
        }

        public override bool Equals(object obj)
        {
            AuthorizeInfo authorizeInfo = obj as AuthorizeInfo;
            if (authorizeInfo != null)
            {
                // Both lists are sorted before they are compared, so [b, a] equals [a, b], but [a,
                // a] does not equal [a].
                if (authorizeInfo.VisitMode == this.VisitMode)
                    return
                        authorizeInfo.AllowVisitedRoles.OrderBy(r => r)
                            .SequenceEqual(this.AllowVisitedRoles.OrderBy(r => r));
            }

            return false;
        }

        public override int GetHashCode()
        {
            // XOR of the roles' hashes ignores their order, as Equals does.
            return this.AllowVisitedRoles.Aggregate(this.VisitMode.GetHashCode(), (hash, role) => hash ^ (role?.GetHashCode() ?? 0));
        }
    }
}
