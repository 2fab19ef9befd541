namespace OpmDataObjects.Utils
{
    /// <summary>
    /// Names of the headers every request to the OPM server carries.
    /// </summary>
    public static class OpmHeaderNames
    {
        public const string ApiKey = "ApiKey";
        public const string Version = "Version";
        public const string UserId = "UserId";
    }
}
