using System;
using System.Drawing;

namespace ZennoLix.Sign.Model
{
   /// <summary>
   /// Kind of template a presentation or playlist is built from (sign:specialType in info.xml).
   /// </summary>
   public enum TemplateSpecialType
   {
      None,
      LegacySD,
      General,
      Interactivity,
      Trigger
   }

   /// <summary>
   /// Resolution class of a template layout.
   /// </summary>
   public enum ResolutionType
   {
      Other,
      LegacySD,
      SD,
      HD,
      FullHD,
      UltraHD_4k
   }

   public static class ResolutionTypeConverter
   {
      /// <summary>
      /// LegacySD templates form their own class whatever their size. Other layouts are classed by
      /// their long and short side, so portrait and landscape fall in the same class: 720x480,
      /// 720x576 and 640x480 are SD, 1280x720 and 1366x768 HD, 1920x1080 FullHD, 3840x2160 4K;
      /// anything else is Other.
      /// </summary>
      public static ResolutionType GetResolutionType(Size size, TemplateSpecialType specialType)
      {
         if (specialType == TemplateSpecialType.LegacySD)
            return ResolutionType.LegacySD;

         int longSide = Math.Max(size.Width, size.Height);
         int shortSide = Math.Min(size.Width, size.Height);

         if ((longSide == 720 && (shortSide == 480 || shortSide == 576)) || (longSide == 640 && shortSide == 480))
            return ResolutionType.SD;
         if ((longSide == 1280 && shortSide == 720) || (longSide == 1366 && shortSide == 768))
            return ResolutionType.HD;
         if (longSide == 1920 && shortSide == 1080)
            return ResolutionType.FullHD;
         if (longSide == 3840 && shortSide == 2160)
            return ResolutionType.UltraHD_4k;
         return ResolutionType.Other;
      }
   }
}
