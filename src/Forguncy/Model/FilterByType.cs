namespace Forguncy.Model
{
    /// <summary>
    /// What a group role is filtered by.
    /// </summary>
    public enum FilterByType
    {
        CurrentUser,
        TableColumn,
        Creator,
        LastModifier
    }
}
