/*
 * Holds the IDs and tokens from the data object of a single sign-on reply. None of the properties
 * has a JsonProperty attribute, so keys bind by property name.
 */
namespace ZennoLix.Weblib.ZennoLixCare
{
    public class SingleSignOnTokens
    {
        public string applicationId { get; set; }
        public string applicationToken { get; set; }
        public string accountToken { get; set; }
        public string accountID { get; set; }
        public string userToken { get; set; }
        public string userID { get; set; }
    }

}
