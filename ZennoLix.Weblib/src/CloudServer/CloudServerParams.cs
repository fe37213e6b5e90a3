using System;
using System.Collections.Generic;
using System.Linq;

namespace ZennoLix.Weblib.CloudServer
{
    /// <summary>
    /// What to send to a cloud server; CloudServerFactory builds the kind each server takes.
    /// </summary>
    public abstract class UploadToCloudServerParams
    {
        public SAWebUploadFileEntity UploadContents { get; set; }
    }

    /// <summary>
    /// What to take off a cloud server.
    /// </summary>
    public abstract class RemoveFromCloudServiceParams
    {
    }

    /// <summary>
    /// Log files of this program, stored below the user's log folder.
    /// </summary>
    public class S3UploadLogParams : UploadToCloudServerParams
    {
    }

    /// <summary>
    /// A translated playlist stored as content contentID: scripts in the content folder, media in
    /// its media folder.
    /// </summary>
    public class S3UploadContentParams : UploadToCloudServerParams
    {
        public S3UploadContentParams(string contentID)
        {
            ContentID = contentID;
        }

        public string ContentID { get; private set; }
    }

    /// <summary>
    /// Content stored as it is, with the description given in Info written as its content.json.
    /// </summary>
    public class S3UploadRawContentParams : S3UploadContentParams
    {
        public S3UploadRawContentParams(string contentID, CloudContentInfo info)
            : base(contentID)
        {
            Info = info;
        }

        public CloudContentInfo Info { get; private set; }
    }

    /// <summary>
    /// A non-empty ContentID removes that content folder; PlayerIDs removes those players' files
    /// (their folder, tagging and redirection).
    /// </summary>
    public class S3RemoveParams : RemoveFromCloudServiceParams
    {
        public S3RemoveParams(string contentID, IEnumerable<Guid> playerIDs)
        {
            ContentID = contentID;
            PlayerIDs = playerIDs != null ? playerIDs.ToArray() : new Guid[0];
        }

        public string ContentID { get; private set; }
        public Guid[] PlayerIDs { get; private set; }
    }
}
