namespace ZennoLix.Sign.Model
{
   /// <summary>
   /// Editor kind of a widget preference (ia:types in the widget's config.xml, any letter case).
   /// File is a file shipped inside the widget; OpenFile a file the user picks on disk.
   /// </summary>
   public enum PreferenceType
   {
      Text,
      MLText,
      Color,
      ColorOpacity,
      Checkbox,
      File,
      OpenFile
   }
}
