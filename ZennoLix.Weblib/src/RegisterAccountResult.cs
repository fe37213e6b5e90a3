/*
 * Carries the outcome of an account registration: either a fault with an error message, or a
 * success that may require the user to authorize at a given URI. Because the setters are internal,
 * code outside the assembly builds instances through the two static factories.
 */
using System.Net.Http;
using Newtonsoft.Json;
using System.Windows.Controls;
using System.Windows; 
using System.IO.Compression;

namespace ZennoLix.Weblib {
    public class RegisterAccountResult {
        public bool NeedAuthByUser {
            get;
            internal set;
        }
        public string AuthUri {
            get;
            internal set;
        }
        public bool IsFault {
            get;
            internal set;
        }
        public string Error {
            get;
            internal set;
        }
        public static RegisterAccountResult CreateErrorResult(string errorMessage) {
            return new RegisterAccountResult()
            {
                IsFault = true,
                Error = errorMessage 
            };
        }
        /// <summary>
        /// AuthUri is kept only when needAuth is true, so CreateSuccessResult(false, "x") still
        /// yields a null AuthUri.
        /// </summary>
        public static RegisterAccountResult CreateSuccessResult(bool needAuth, string authUri = null) {
            return new RegisterAccountResult()
            {
                IsFault = false,
                NeedAuthByUser = needAuth,
                AuthUri =  needAuth == true ? authUri : null,
                Error = null               
            };
        }
    }
}
