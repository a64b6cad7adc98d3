namespace Forguncy.Model
{
    /// <summary>
    /// Kind of a FlowProcessRole; User is the default.
    /// </summary>
    public enum FlowProcessRoleType
    {
        User,
        CustomProperty,
        Group,
        TableColumn,
        Everyone,
        None,
        Creator,
        LastModifier
    }
}
