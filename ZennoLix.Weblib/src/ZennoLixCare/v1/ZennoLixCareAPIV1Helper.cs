/*
 * Checks a dynamic API response for failure and logs the caller's message with the response's
 * error text and code.
 */
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace ZennoLix.Weblib.ZennoLixCare.v1
{
    public class ZennoLixCareAPIV1Helper
    {
        public static bool IsRequestFail(dynamic response, bool allowDataNull = false)
        {
            // Any one condition means failure; for example, Error 0 with null Data passes only
            // when allowDataNull is true.
            if (response.IsFault
                || response.ResponseData == null
                || response.ResponseData.Error != 0
                || (allowDataNull == false && response.ResponseData.Data == null))
            {
                return true;
            }
            return false;
        }
        public static void LogRequestError(string message, dynamic response)
        {
            // The error text and code are appended with no separator; missing ResponseData appends
            // " Unknown error" instead.
            SignApp.Web.Logger.SignStaticLogger.LogError(message + ((response.ResponseData != null) ? (response.ResponseData.ErrorMessage + "(" + response.ResponseData.Error + ")") : " Unknown error"));
        }
    }
}
