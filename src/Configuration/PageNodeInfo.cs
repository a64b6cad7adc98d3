namespace CommonUtilities.Configuration
{
    /// <summary>
    /// One page entry in PageAuthorizeInfo.Pages.
    /// </summary>
    public class PageNodeInfo
    {
    }
}
