namespace ZennoLix.Sign.Model
{
   /// <summary>
   /// How a time slot picks its days: days of the week, days of the month or a date range.
   /// </summary>
   public enum TimeSlotMode
   {
      Weekly,
      Monthly,
      SpecificDay
   }
}
