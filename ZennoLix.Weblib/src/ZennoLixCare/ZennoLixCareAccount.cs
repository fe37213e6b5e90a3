/*
 * One entry of the list that ListAccountAdapter returns, bound by property name. accountID is a
 * string here but an int in the security adapters' SecurityIDInfo.
 */
namespace ZennoLix.Weblib.ZennoLixCare
{
    public class ZennoLixCareAccount
    {
        public string applicationID { get; set; }
        public string accountID { get; set; }
        public string userID { get; set; }
        public string accountName { get; set; }
        public string accountEmail { get; set; }
        public bool isAccountEnabled { get; set; }
    }
}
