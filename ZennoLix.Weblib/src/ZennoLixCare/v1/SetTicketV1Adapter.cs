/*
 * Queues one task for a paired device. Send turns the TaskActionID into its service string through
 * TaskHelper.TaskAction. It packs the string with the task parameters, preconditions, retry
 * settings and last start time into JSON. It then posts the JSON with a user token to
 * virtualDevices/{virtualDeviceID}/{virtualDevicePairedID}/tasks. The two IDs come from
 * CreateVirtualDeviceV1Adapter and PairDeviceV1Adapter, so those calls come first. The reply
 * returns the new task's ID.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net.Http;

namespace ZennoLix.Weblib.ZennoLixCare.v1
{
    /// <summary>
    /// Queues one task (a "ticket") for a paired device.
    /// </summary>
    internal class SetTicketV1Adapter :
        SAWebServiceAdapter<DBNull, SetTicketV1Adapter.SetTicketV1Response>
    {
        /// <summary>
        /// imageParams holds the task's own parameters; lastStartTime is seconds since 1970 after
        /// which the task is dropped, 0 for none.
        /// </summary>
        internal static SAWSResponse Send(string virtualDeviceID,
                                          string virtualDevicePairedID,
                                          string userToken,
                                          TaskActionID action,
                                          IDictionary<string, object> imageParams,
                                          string[] preConditionList,
                                          uint retryTimes,
                                          uint retryTimeout,
                                          uint lastStartTime)
        {
            // The two IDs and the token must be non-empty, otherwise ArgumentNullException is
            // thrown and nothing is sent.
            if (String.IsNullOrEmpty(virtualDeviceID)) { throw new ArgumentNullException("virtualDeviceID"); }
            if (String.IsNullOrEmpty(virtualDevicePairedID)) { throw new ArgumentNullException("virtualDevicePairedID"); }
            if (String.IsNullOrEmpty(userToken)) { throw new ArgumentNullException("userToken"); }

            string actionID;
            // An action with no entry in TaskHelper.TaskAction throws here, before any request is
            // built. For example, TaskActionID.Reboot becomes "reboot".
            if (!TaskHelper.TaskAction.TryGetValue(action, out actionID))
                throw new ArgumentOutOfRangeException("action");

            // imageParams and preConditionList are passed on without checks. Under
            // Newtonsoft.Json's default settings a null one is written as a JSON null.
            var body = new SetTicketV1TxData()
            {
                actionID = actionID,
                imageParams = imageParams,
                preConditionList = preConditionList,
                retryTimes = retryTimes,
                retryTimeout = retryTimeout,
                lastStartTime = lastStartTime
            };

            var request = new SAWSRequest();
            request.Protocal = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Scheme;
            request.Host = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Host;
            request.Port = Convert.ToUInt16(ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Port);
            request.Method = HttpMethod.Post;
            request.PayloadMediaType = ZennoLixCareConstantsV1.CONTENT_TYPE_JSON;
            // For example, IDs "vd1" and "p1" with BASE_URL "/v1/" give
            // "/v1/virtualDevices/vd1/p1/tasks".
            request.RequestUri = ZennoLixCareConstantsV1.BASE_URL +
                           "virtualDevices/" + virtualDeviceID + "/" + virtualDevicePairedID + "/tasks";
            request.WaitTimeout = new TimeSpan(0, 0, ZennoLixCareConstantsV1.URI_DEFAULT_TIMEOUT);
            request.AuthToken = userToken;
            request.APPID = ZennoLixCareConstantsV1.APP_ID;

            return SendRequestAsync(request, null, JsonConvert.SerializeObject(body));
        }

        internal class SetTicketV1TxData
        {
            public string actionID;
            public IDictionary<string, object> imageParams;
            public string[] preConditionList;
            public uint retryTimes;
            public uint retryTimeout;
            public uint lastStartTime;
        }

        internal class SetTicketV1RxData
        {
            /// <summary>
            /// The service's ID for the queued task.
            /// </summary>
            public string taskID;
        }

        internal class SetTicketV1Response : ZennoLixCareResponse<SetTicketV1RxData>
        {
        }
    }
}
