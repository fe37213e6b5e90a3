/*
 * Holds the state objects for servers and players. CloudPlayerStatus's copy constructor and Equals
 * both leave out LastMonitorTime, so a monitored status counts as changed only when a
 * server-reported field differs.
 */
using System;

namespace ZennoLix.Weblib
{
    public class CloudServerInfo
    {
        public CloudServerInfo(CloudServer.CloudServerBase server)
        {
            Server = server;
            // Server has to be assigned first because Uuid reads it; the status keeps the id as it
            // is at construction.
            Status = new CloudServer.CloudServerStatus() { Uuid = Uuid };
        }
        public CloudServer.CloudServerBase Server { get; private set; }
        public CloudServer.CloudServerStatus Status { get; private set; }

        /// <summary>
        /// Read from Server.CurrentConfiguration on every access rather than stored.
        /// </summary>
        public Guid Uuid
        {
            get
            {
               return Server.CurrentConfiguration.Uuid;
            }
        }
    }

    public class CloudPlayerStatus
    {
        public CloudPlayerStatus() { }
        /// <summary>
        /// Copies every field except LastMonitorTime, which keeps its default until the caller sets
        /// it.
        /// </summary>
        public CloudPlayerStatus(CloudPlayerStatus status)
        {
            this.ID = status.ID;
            this.ServerID = status.ServerID;
            this.AssignedContentID = status.AssignedContentID;
            this.OnlineStatus = status.OnlineStatus;
            this.ContentStatus = status.ContentStatus;

            this.BaseInfoUpdateTime = status.BaseInfoUpdateTime;
            this.Name = status.Name;
            this.ModelName = status.ModelName;
            this.ModelDescription = status.ModelDescription;
        }
        public Guid ID { get; internal set; }
        public Guid ServerID { get; internal set; }
        public string AssignedContentID { get; internal set; }
        public CloudPlayerOnlineStatus OnlineStatus { get; internal set; }
        public CloudPlayerContentStatus ContentStatus { get; internal set; }
        internal DateTime LastMonitorTime { get; set; }
        
        public DateTime BaseInfoUpdateTime { get; set; }
        public string Name { get; set; }
        public string ModelName { get; set; }
        public string ModelDescription { get; set; }

        /// <summary>
        /// Strings compare by value with ==, and two nulls count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            var status = (CloudPlayerStatus)obj;
            return ID == status.ID &&
                ServerID == status.ServerID &&
                AssignedContentID == status.AssignedContentID &&
                OnlineStatus == status.OnlineStatus &&
                ContentStatus == status.ContentStatus &&
                BaseInfoUpdateTime == status.BaseInfoUpdateTime &&
                Name == status.Name &&
                (ModelName == status.ModelName) &&
                ModelDescription == status.ModelDescription;
        }
        /// <summary>
        /// XOR of the same fields Equals compares, with 0 for null strings, so equal objects hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            return ID.GetHashCode() ^
                ServerID.GetHashCode() ^
                (AssignedContentID == null ? 0 : AssignedContentID.GetHashCode()) ^
                OnlineStatus.GetHashCode() ^
                ContentStatus.GetHashCode() ^
                BaseInfoUpdateTime.GetHashCode() ^
                (Name == null ? 0 : Name.GetHashCode()) ^
                (ModelName == null ? 0 : ModelName.GetHashCode()) ^
                (ModelDescription == null ? 0 : ModelDescription.GetHashCode());
        }
    }
}
