using System;

namespace ZennoLix.Sign.Model
{
   /// <summary>
   /// Where a playlist is published. CloudServer keeps the cloud server id in Parameters.
   /// </summary>
   public enum PlaylistExportMode
   {
      Unknow,
      CloudServer
   }

   /// <summary>
   /// Export target of a playlist (config.xml exportsettings).
   /// </summary>
   public class ExportSettings
   {
      public PlaylistExportMode Mode { get; set; }
      public object Parameters { get; set; }

      public ExportSettings()
      {
         Mode = PlaylistExportMode.Unknow;
         Parameters = null;
      }

      /// <summary>
      /// Copies mode and parameters; a null source gives the default (Unknow, no parameters).
      /// </summary>
      public ExportSettings(ExportSettings source) : this()
      {
         if (source != null)
         {
            Mode = source.Mode;
            Parameters = source.Parameters;
         }
      }

      /// <summary>
      /// Takes the values of other (null resets to the default). Returns true when anything
      /// changed.
      /// </summary>
      public bool Update(ExportSettings other)
      {
         var mode = other != null ? other.Mode : PlaylistExportMode.Unknow;
         var parameters = other != null ? other.Parameters : null;
         if (Mode == mode && Equals(Parameters, parameters))
            return false;

         Mode = mode;
         Parameters = parameters;
         return true;
      }
   }
}
