/*
 * Routed event arguments for a password entry. They carry the player id, the password, and a
 * JobType taken from the first space-separated word of a job detail string.
 */
using ZennoLix.Sign.Manager;
using System;
using System.Linq;
using System.Windows;

namespace ZennoLix.Sign.UI.Controls
{
    public class EnterPasswordClickRoutedEventArgs : RoutedEventArgs
    {
        public Guid PlayerID { get; private set; }
        public string Password { get; private set; }
        public JobType LastJobType { get; private set; }
        public EnterPasswordClickRoutedEventArgs(RoutedEvent eventName, Guid playerID, string password, string job_detail) : base(eventName)
        {
            PlayerID = playerID;
            Password = password;

            // A null or empty detail maps to JobType.None.
            if (string.IsNullOrEmpty(job_detail))
            {
                LastJobType = JobType.None;
                return;
            }

            // For "Upload 3 files", only "Upload" is tried against the JobType names,
            // case-sensitively. Numeric text is accepted by Enum.TryParse as well.
            string[] splittedDetail = job_detail.Split(' ');
            string innerJobStr = splittedDetail.FirstOrDefault();

            JobType jobType;
            bool isSuccess = Enum.TryParse<JobType>(innerJobStr, out jobType);
            if (isSuccess)
            {
                LastJobType = jobType;
            }
            else
            {
                LastJobType = JobType.None;
            }
        }
    }
}
