namespace QBWebConnector
{
    /// <summary>
    /// Constants used to validate a web service's URLs.
    /// </summary>
    public class GlobalConstants
    {
        public const string CONST_HTTP_URL_PROTOCOL = "http";
        public const string CONST_HTTPS_URL_PROTOCOL = "https";
        /// <summary>
        /// Compared with the scheme that QWCReader.ParseURL captures.
        /// </summary>
        public const string CONST_SECURE_HTTP_PROTOCOL = "https";
        public const string CONST_LOCAL_HOST_NAME = "localhost";
        public const string CONST_LOOPBACK_ADDRESS = "127.0.0.1";

        // Private (non-routable) IP ranges and their masks
        public const string CONST_CLASS_A_NON_ROUTABLE_IP_ADDRESS = "10.0.0.0";
        public const string CONST_CLASS_B_NON_ROUTABLE_IP_ADDRESS = "172.16.0.0";
        public const string CONST_CLASS_C_NON_ROUTABLE_IP_ADDRESS = "192.168.0.0";
        public const string CONST_CLASS_A_NON_ROUTABLE_IP_ADDRESS_MASK = "255.0.0.0";
        public const string CONST_CLASS_B_NON_ROUTABLE_IP_ADDRESS_MASK = "255.240.0.0";

        /// <summary>
        /// The maker's domain, which its own services must be served from.
        /// </summary>
        public const string CONST_INTUIT_DOMAIN = "intuit.com";

        /// <summary>
        /// App names reserved to the maker's own services. An invented placeholder:
        /// the real list is not part of this project.
        /// </summary>
        public static readonly string[] TRUSTED_APPNAMES = { "ReservedMakerService" };

        /// <summary>
        /// App IDs that an app with a reserved name must carry. An invented placeholder.
        /// </summary>
        public static readonly string[] TRUSTED_APPIDS = { "RESERVED-APP-ID-0001" };
    }
}
