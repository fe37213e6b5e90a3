/*
 * Value types that group an all-day flag with a daily begin and end time, and a begin and end
 * date; each constructor only copies its arguments into the matching public fields.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using ZennoLix.Utility;
using ZennoLix.Sign.Utility;

namespace ZennoLix.Sign.Model
{
   public struct struActTimes
   {
      public bool AllTimes;
      public TimeSpan BeginTime;
      public TimeSpan EndTime;

      public struActTimes(bool bAllTimes, TimeSpan beginTime, TimeSpan endTime)
      {
         AllTimes  = bAllTimes;
         BeginTime = beginTime;
         EndTime   = endTime;
      }
   }

   public struct struActDates
   {
      public DateTime BeginDate;
      public DateTime EndDate;

      public struActDates(DateTime beginDate, DateTime endDate)
      {
         BeginDate = beginDate;
         EndDate   = endDate;
      }
   }
}
