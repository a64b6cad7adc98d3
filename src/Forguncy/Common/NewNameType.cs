namespace Forguncy.Common
{
    /// <summary>
    /// Kind of a new name, which picks the naming rule NameManager applies.
    /// </summary>
    public enum NewNameType
    {
        TableName,
        PageName,
        FolderName,
        FieldName
    }
}
