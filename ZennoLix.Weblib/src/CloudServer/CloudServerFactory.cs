/*
 * Chooses a cloud server implementation from a configuration object and builds upload and removal
 * parameter objects for it, picking the type from the server's runtime type and the number of
 * extra arguments. Only AWSS3ServerConfig and AWSS3Server are handled. Any other server, an
 * unexpected argument count, or an exception (caught silently) returns null.
 */
using System;
using System.Collections.Generic;

namespace ZennoLix.Weblib.CloudServer
{
    using ZennoLix.Weblib.CloudServer.AWS;

    static class CloudServerFactory
    {
        public static CloudServerBase CreateCloudServer(ICloudServerProperty props)
        {
            if (props is AWSS3ServerConfig c)
            {
                return new AWSS3Server(c);
            }
            return null;
        }

        public static UploadToCloudServerParams CreateUploadLogParams(CloudServerBase server, params object[] parameters)
        {
            try
            {
                // Arguments are converted with "as", so a wrong type gives null UploadContents
                // instead of an exception. A null parameters array throws, and the catch turns
                // that into null.
                if (server is AWSS3Server && parameters.Length == 1)
                {
                    var p = parameters[0] as SAWebUploadFileEntity;
                    return new S3UploadLogParams { UploadContents = p };
                }
            }
            catch { }
            return null;
        }

        public static UploadToCloudServerParams CreateUploadParams(CloudServerBase server,string contentID, params object[] parameters)
        {
            try
            {
                if (server is AWSS3Server)
                {
                    // One argument gives an upload of a file entity. Two arguments give a raw
                    // content upload, with the entity first and the CloudContentInfo second.
                    if (parameters.Length == 1)
                    {
                        var p = parameters[0] as SAWebUploadFileEntity;
                        return new S3UploadContentParams(contentID) { UploadContents = p };
                    }
                    else if (parameters.Length == 2)
                    {
                        return new S3UploadRawContentParams(contentID, parameters[1] as CloudContentInfo) { UploadContents = parameters[0] as SAWebUploadFileEntity };
                    }
                }
            }
            catch { }
            return null;
        }
        public static RemoveFromCloudServiceParams CreateRemoveParams(CloudServerBase server, string contentID, params object[] parameters)
        {
            try
            {
                if (server is AWSS3Server)
                {
                    IEnumerable<Guid> protectedGUIDs = null;
                    // A null or empty parameters array leaves protectedGUIDs null.
                    if (parameters != null && parameters.Length != 0)
                    {
                        protectedGUIDs = parameters[0] as IEnumerable<Guid>;
                    }
                    return new S3RemoveParams(contentID, protectedGUIDs);
                }
            }
            catch { }
            return null;
        }
    }
}
