/*
 * Pairs a user's JSON text with a flag about needing a database connection.
 */
namespace CommonUtilities
{
    public class VerifyUserResult
    {
        public string UserJson { get; set; }
        public bool NeedConnectToForguncyDatabase { get; set; }
    }

}
