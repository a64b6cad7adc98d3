namespace CommonUtilities
{
    /// <summary>
    /// Web proxy used for outgoing service calls. Port must be set when EnableProxy is true, and
    /// UserName and Password count only when UseDefaultCredentials is false.
    /// </summary>
    public class ProxySettings
    {
        public bool EnableProxy { get; set; }

        public string ServerName { get; set; }

        public int? Port { get; set; }

        public bool UseDefaultCredentials { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
