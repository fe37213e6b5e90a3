namespace ZennoLix.Sign.Model
{
   /// <summary>
   /// What part of a presentation a change notification is about.
   /// </summary>
   public enum ChangedType
   {
      Element,
      Group,
      Thumbnail
   }

   /// <summary>
   /// Parameter of the notifications a presentation sends to its observers. ID names the element
   /// or group that changed; it is empty for a thumbnail change.
   /// </summary>
   public interface IPresentationDataChanged
   {
      string ID { get; }
      ChangedType ChangedType { get; }
   }
}
