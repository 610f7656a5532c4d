namespace SoldeNiaRayfinControl.Properties
{
    /// <summary>
    /// Fixed values of the program: trigger-box requests, the dive-log tags file and the parts of
    /// the ROV controller's HTTP address (joined as protocol + IP + port, then API path + path).
    /// </summary>
    public static class DF
    {
        /// <summary>Starts the burst relay on the trigger box.</summary>
        public const string BRS_REQ = "BRS";

        /// <summary>Stops the burst relay on the trigger box.</summary>
        public const string BRF_REQ = "BRF";

        public const string DIVE_LOG_TAGS_FILE_NAME = "DiveLogTags.xml";

        public const string NET_TARGET_PROTOCOL = "http://";

        public const string NET_TARGET_PORT = ":8080/";

        public const string API_PATH = "api/";

        public const string CONFIG_PATH = "config";

        public const string IP_PATH = "ip";
    }
}
