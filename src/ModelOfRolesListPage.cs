
/*
 * Adds an array of role names to the inherited user-column model.
 */
namespace CommonUtilities
{
    public class ModelOfRolesListPage : UserColumnInfo
    {
        public string[] SortedRoleNames { get; set; }
    }
}
