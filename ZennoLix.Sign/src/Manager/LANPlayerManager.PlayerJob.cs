using System;
using System.IO;

namespace ZennoLix.Sign.Manager
{
    public sealed partial class LANPlayerManager
    {
        private sealed partial class PlayerJob
        {
            private const string UpgradeSmilName = "__update.smil";

            /// <summary>
            /// Body of the script that makes a player install a package it holds: {0} is the
            /// package path relative to the player's root.
            /// </summary>
            private const string UpgradeSmilFormat =
                "<smil xmlns=\"http://www.w3.org/ns/SMIL\" version=\"3.0\">\r\n" +
                "  <head>\r\n" +
                "    <meta name=\"adapi:upgrade\" content=\"{0}\"/>\r\n" +
                "  </head>\r\n" +
                "  <body>\r\n" +
                "    <ref src=\"{0}\" type=\"application/x-firmware-update\"/>\r\n" +
                "  </body>\r\n" +
                "</smil>\r\n";

            /// <summary>
            /// Upgrade path for players without an upgrade call: a script naming the uploaded
            /// package is sent and played once, then the job waits for the player to restart and
            /// removes the script. The tasks go right after idx, and idx ends on the last of them,
            /// so the caller's package delete follows them.
            /// </summary>
            private bool _upgrade_by_smil(Guid playerID, string firmware, Device.DeviceFile package, ref int idx)
            {
                string smilPath = Path.Combine(Path.GetTempPath(), playerID.ToString() + UpgradeSmilName);
                try
                {
                    File.WriteAllText(smilPath, string.Format(UpgradeSmilFormat, package.RelativePath));
                }
                catch (Exception)
                {
                    _update_player_job_log("Firmware update script could not be written.");
                    return false;
                }

                Device.DeviceFile smil = new Device.DeviceFile("/", UpgradeSmilName, Device.FileType.File);
                Task[] tasks =
                {
                    Task.CreateUpload(smilPath, smil, 3, false),
                    Task.CreatePlayCunstom(smil, false),
                    Task.CreateWait(RebootRetryWaitTime * 1000),
                    Task.CreateReboot(300, false, _host),
                    Task.CreateDelete(new Device.DeviceFile[] { smil }),
                };
                foreach (var task in tasks)
                {
                    InsertTask(task, ++idx);
                }
                _update_player_job_log("Firmware updating by script: " + Path.GetFileName(firmware));
                return true;
            }
        }
    }
}
