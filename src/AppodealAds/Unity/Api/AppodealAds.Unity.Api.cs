namespace AppodealAds.Unity.Api
{
    /// <summary>
    /// List of possible keys for this sdk
    /// </summary>
    public class ExtraData
    {
        /// <summary>
        /// Key name for an AppsFlyer ID passed as extra data.
        /// </summary>
        public static string APPSFLYER_ID = "appsflyer_id";
    }
}
