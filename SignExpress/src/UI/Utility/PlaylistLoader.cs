using System;
using System.IO;
using System.Linq;
using System.Xml;
using ZennoLix.Sign.Manager.Backup;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Utility;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// Restores playlist backups (.pls, made by Playlist.Backup) into the playlist folder. A backup
    /// is the zip of a playlist folder: config.xml and one .tsk per presentation. It is unpacked
    /// into a new folder named by the playlist id; a playlist whose id is already listed gets a
    /// new id, so the restored copy stands beside the original.
    /// </summary>
    public static class PlaylistLoader
    {
        private const string ConfigFileName = "config.xml";
        private const string ConfigIdNode = "root/guid";

        /// <summary>
        /// Restores one backup; the outcome is written to info (LoadStatus, TargetFolder,
        /// ErrorMessage). The playlist manager lists the playlist once Rescan has run.
        /// </summary>
        public static bool Load(PlaylistLoadInfo info, string playlistDir)
        {
            info.ErrorMessage = string.Empty;
            info.LoadStatus = BackupStatus.InProgress;

            string tempDir = Path.Combine(playlistDir, Guid.NewGuid().ToString() + "-restore");
            try
            {
                if (!File.Exists(info.SrcPath))
                {
                    return _fail(info, "File not found: " + info.SrcPath);
                }
                Directory.CreateDirectory(playlistDir);

                string error;
                if (!CommonAPIs.ExtractZip(new Uri(Path.GetFullPath(info.SrcPath)), new DirectoryInfo(tempDir), out error))
                {
                    return _fail(info, error);
                }

                string configPath = Path.Combine(tempDir, ConfigFileName);
                var config = new XmlDocument();
                XmlNode idNode = null;
                if (File.Exists(configPath))
                {
                    config.Load(configPath);
                    idNode = config.SelectSingleNode(ConfigIdNode);
                }
                Guid id;
                if (idNode == null || !Guid.TryParse(idNode.InnerText, out id))
                {
                    return _fail(info, "The file is not a playlist backup.");
                }

                string targetDir = Path.Combine(playlistDir, id.ToString());
                if (ManagerService.PlaylistManager.GetPlaylist(id) != null || Directory.Exists(targetDir))
                {
                    id = Guid.NewGuid();
                    idNode.InnerText = id.ToString();
                    config.Save(configPath);
                    targetDir = Path.Combine(playlistDir, id.ToString());
                }

                Directory.Move(tempDir, targetDir);
                info.TargetFolder = targetDir;
                info.LoadStatus = BackupStatus.Success;
                return true;
            }
            catch (Exception ex)
            {
                return _fail(info, ex.Message);
            }
            finally
            {
                if (Directory.Exists(tempDir))
                {
                    try { Directory.Delete(tempDir, true); }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Has the playlist manager list the restored playlists: each folder of the playlist folder
        /// it does not know yet is added and reported.
        /// </summary>
        public static void Rescan(string playlistDir)
        {
            foreach (string folder in Directory.GetDirectories(playlistDir))
            {
                ManagerService.PlaylistManager.AddPlaylistFolder(folder);
            }
        }

        private static bool _fail(PlaylistLoadInfo info, string message)
        {
            info.ErrorMessage = message;
            info.LoadStatus = BackupStatus.Fail;
            return false;
        }
    }
}
