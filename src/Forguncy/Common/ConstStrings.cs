/*
 * Holds a shared "Opened" string constant and a two-member choice of duplicate-name formatting.
 */
namespace Forguncy.Common
{
    public static class ConstStrings
    {
        public const string OPENED = "Opened";
    }

    public enum DuplicateNameMode
    {
        OnlyIndex,
        IndexWithParentheses
    }
}
