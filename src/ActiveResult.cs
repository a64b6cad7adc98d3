namespace CommonUtilities
{
    /// <summary>
    /// Result of a license activation or deactivation request.
    /// </summary>
    public class ActiveResult
    {
    }
}
