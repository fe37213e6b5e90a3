/*
 * Change notice of type Thumbnail whose ID property always returns an empty string.
 */
namespace ZennoLix.Sign.Model
{
   internal class PresentationThumbnailChanged : IPresentationDataChanged
   {
      public string ID { get { return string.Empty; } }
      public ChangedType ChangedType { get { return ChangedType.Thumbnail; } }
   }
}
