namespace Forguncy.Model
{
    /// <summary>
    /// User data returned to API callers.
    /// </summary>
    public class ResultUserInfo : ApiUserInfoBase
    {
    }
}
