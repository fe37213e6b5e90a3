/*
 * Declares the playlist contract: change events that carry the playlist's Guid, identity and state
 * properties, and operations to load content, back up, and assign players.
 */
using System;

namespace ZennoLix.Sign.Model
{
   /// <summary>
   /// What a local playlist (Playlist) and a playlist kept on a cloud server (CloudPlaylistProxy)
   /// both offer.
   /// </summary>
   public interface IPlaylist
   {
      event EventHandler<Guid> ContentChanged;
      event EventHandler<Guid> ThumbnailChanged;
      event EventHandler<PlaylistBackupEventArgs> BackupProgressUpdated;

      Guid ID { get; }
      string Name { get; set; }
      bool Show { get; set; }
      DateTime ModifyTimeUtc { get; }
      Guid[] PlayerID { get; }
      Uri ThumbnailPath { get; }
      string RootDirectory { get; }
      /// <summary>
      /// In Playlist this is true for a playlist built with an id and name, and false until Load or
      /// LoadContent succeeds.
      /// </summary>
      bool IsContentLoaded { get; }
      ExportSettings ExportSettings { get; set; }
      PlaylistFuncFilter FuncFilter { get; }
      bool IsSyncronizePlaybackEnable { get; }

      bool LoadContent();
      string GetPlaylistCacheFolderName();
      /// <summary>
      /// Playlist reports each step and the final output path through BackupProgressUpdated.
      /// </summary>
      bool Backup(string backupName, string backupFolder);
      void AddPlayer(Guid playerID);
      void RemovePlayer(Guid playerID);
   }
}
