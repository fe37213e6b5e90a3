/*
 * Posts a task for one virtual device to the device task endpoint and returns the adapter's
 * response. The caller's TaskActionID is mapped to a string ID through TaskHelper.TaskAction. That
 * ID is merged with the retry, timing and resource fields and any extra parameters into one
 * dictionary, serialized to JSON and sent as the body with the application token as AuthToken. A
 * successful reply is read into TaskInfo, which holds the new task's ID.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;

namespace ZennoLix.Weblib.ZennoLixCare
{
    internal class SetVirtualDeviceTaskAdapter : SAWebServiceAdapter<DBNull, SetVirtualDeviceTaskAdapter.SetVirtualDeviceTaskResponse>
    {
        /// <summary>
        /// An empty token or device ID throws before any work. An action without an entry in
        /// TaskHelper.TaskAction throws NotImplementedException, so each TaskActionID value used
        /// here needs a mapping there.
        /// </summary>
        public static SAWSResponse SetVirtualDeviceTask(string applicationToken,
                                                        string virtualDeviceID, TaskActionID action,
                                                        string[] preConditionList = null,
                                                        int retryTimes = 0,
                                                        int retryTimeout = 0,
                                                        string lastStartDateTime = "0000-00-00 00:00:00",
                                                        string resourceData = null,
                                                        IDictionary<string, object> imageparams = null)
        {
            if (String.IsNullOrEmpty(applicationToken)) { throw new ArgumentNullException("applicationToken"); }
            if (String.IsNullOrEmpty(virtualDeviceID)) { throw new ArgumentNullException("virtualDeviceID"); }

            string actionID;
            if (!(TaskHelper.TaskAction.TryGetValue(action, out actionID)))
                throw new NotImplementedException("actionID");

            // Optional values that are null are still added as keys, so with default serializer
            // settings they are written as JSON null rather than left out.
            var paramsPack = new Dictionary<string, object>{
                {"actionID", actionID},
                {"preConditionList", preConditionList},
                {"retryTimes", retryTimes},
                {"retryTimeout", retryTimeout},
                {"lastStartDateTime", lastStartDateTime},
                {"resourceData", resourceData}
            };

            if (imageparams != null)
            {
                foreach (var param in imageparams)
                {
                    // Extra parameters never override the fixed keys; an imageparams entry named
                    // "actionID" is silently dropped.
                    if (!paramsPack.ContainsKey(param.Key))
                    {
                        paramsPack[param.Key] = param.Value;
                    }
                }
            }

            var body = JsonConvert.SerializeObject(paramsPack);
            
            // Unlike the v1 adapters, this uses the non-v1 server constants and a fixed 30-second
            // wait. For device ID "vd1" the path is DEVICE_BASE_PATH + "virtualDevices/vd1/tasks".
            var request = new SAWSRequest
            {
                Protocal = ZennoLixCareConstants.IADEACARE_API_SERVER.Scheme,
                Host = ZennoLixCareConstants.IADEACARE_API_SERVER.Host,
                Port = Convert.ToUInt16(ZennoLixCareConstants.IADEACARE_API_SERVER.Port),
                Method = HttpMethod.Post,
                RequestUri = ZennoLixCareConstants.DEVICE_BASE_PATH + "virtualDevices/" +
                             virtualDeviceID + "/tasks",
                WaitTimeout = new TimeSpan(0, 0, 30),
                AuthToken = applicationToken,
            };

            // The JSON string is passed as the third argument; the second is null, as in the other
            // adapters here.
            return SendRequestAsync(request, null, body);
        }

        internal class SetVirtualDeviceTaskResponse : ZennoLixCareResponse<TaskInfo>
        {
        }

        internal class TaskInfo
        {
            /// <summary>
            /// Filled from the JSON key "taskID". The setter is private, so outside TaskInfo the
            /// value can only be read.
            /// </summary>
            [JsonProperty("taskID")]
            internal string taskID
            {
                private set; get;
            }

        }
    }
}
