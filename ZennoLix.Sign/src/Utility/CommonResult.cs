/*
 * Carries a failure flag and error text, and its Fail overloads chain messages so an outer failure
 * can put its own text in front of an inner one.
 */
namespace ZennoLix.Sign.Utility
{
    public class CommonResult
    {
        public bool IsFault { get; private set; }
        public string ErrorMsg { get; private set; }

        public static CommonResult Success()
        {
            return new CommonResult() { IsFault = false, ErrorMsg = null };
        }

        public static CommonResult Fail(string error)
        {
            return new CommonResult() { IsFault = true, ErrorMsg = error };
        }

        public static CommonResult Fail(string error, CommonResult prevRet)
        {
            return new CommonResult() { IsFault = true, ErrorMsg = error + "\r\n" + prevRet.ErrorMsg };
        }
        /// <summary>
        /// Returns the given result unchanged, so a success passed in stays a success.
        /// </summary>
        public static CommonResult Fail(CommonResult prevRet)
        {
            return prevRet;
        }        
    }
}
