using System;

namespace ZennoLix.Sign.Model
{
   /// <summary>
   /// State of backing up (or loading) one playlist. Skip and Overwrite record the user's answer
   /// when the target file already exists.
   /// </summary>
   public enum BackupStatus
   {
      None,
      InProgress,
      Success,
      Fail,
      Skip,
      Overwrite
   }

   /// <summary>
   /// Progress of Playlist.Backup. The message is the progress text, the output path on Success
   /// and the error on Fail.
   /// </summary>
   public class PlaylistBackupEventArgs : EventArgs
   {
      public BackupStatus BackupStatus { get; private set; }
      public string Message { get; private set; }

      public PlaylistBackupEventArgs(BackupStatus status, string message)
      {
         BackupStatus = status;
         Message = message;
      }
   }
}
