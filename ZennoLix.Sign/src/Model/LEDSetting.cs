using System;

namespace ZennoLix.Sign.Model
{
   /// <summary>
   /// Who drives the light bar: the content (the presentation's control zone and the colours of
   /// its items) or the playlist (one static or random colour for the whole playlist).
   /// </summary>
   public enum LEDMode
   {
      ByContent,
      ByPlaylist
   }

   /// <summary>
   /// Light bar behaviour in ByPlaylist mode.
   /// </summary>
   public enum LEDPlaylistMode
   {
      Static,
      Random
   }

   public class LEDSettingUpdateEventArgs : EventArgs
   {
      public bool IsEnabled { get; private set; }
      public LEDMode CurrentLEDMode { get; private set; }

      public LEDSettingUpdateEventArgs(bool isEnabled, LEDMode mode)
      {
         IsEnabled = isEnabled;
         CurrentLEDMode = mode;
      }
   }
}
