/*
 * Groups a token string with its user name, user agent and IP address.
 */
namespace CommonUtilities
{
    public class TokenInfo
    {
        public string Token { get; set; }
        public string UserName { get; set; }
        public string UserAgent { get; set; }
        public string IpAddress { get; set; }
    }
}
