/*
 * Pairs a boolean check state with an AppSimpleInfo record for callers.
 */
namespace CommonUtilities
{
    public class CheckAppIsExistResult
    {
        public bool CheckState
        {
            get;set;
        }
        public AppSimpleInfo AppSimpleInfo
        {
            get;set;
        }
    }
}
