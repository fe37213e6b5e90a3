/*
 * Wraps Google Drive file operations: reading metadata, copy, trash, untrash, delete, rename, move
 * and multipart upload. Each method rejects null or empty arguments and builds an SAWSRequest for
 * the files path with its own wait timeout. It then hands that request to the inherited
 * GoogleAPIMultipartRequestAsync together with the caller's token, optional metadata and optional
 * file bytes. Metadata is an SAWebUploadFileRequest whose constructors fill only the fields a
 * given call needs, and replies map onto SAWebUploadFileResponse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// Adapter for the Google Drive v2 files endpoint; every call goes to GoogleServerAddress on
    /// GoogleServicePort (the SAWebConstants settings, port 443 by default) through
    /// GoogleAPIMultipartRequestAsync with the caller's OAuth token.
    /// </summary>
    internal class SAWebUploadFileAdapter
        : SAWebServiceAdapter<SAWebUploadFileAdapter.SAWebUploadFileRequest, SAWebUploadFileAdapter.SAWebUploadFileResponse>
    {
        /// <summary>
        /// A relative path with no leading slash. The metadata calls append '/' and the file id,
        /// for example 'drive/v2/files/abc/copy'.
        /// </summary>
        internal static readonly string GoogleServiceFileUri = @"drive/v2/files";
        /// <summary>
        /// Built from the same base, giving '/upload/drive/v2/files'. Unlike the base, this path
        /// starts with a slash.
        /// </summary>
        internal static readonly string GoogleServiceFileUploadUri = @"/upload/" + GoogleServiceFileUri;
        /// <summary>
        /// Read through on every access, so a change to SAWebConstants applies to the next request.
        /// </summary>
        internal static UInt16 GoogleServicePort { get { return SAWebConstants.GoogleApiPort; } }
        internal static string GoogleServerAddress { get { return SAWebConstants.GoogleApiAddress; } }

        /// <summary>
        /// One parent entry in outgoing metadata. The kind is fixed to 'drive#fileLink', and the
        /// JSON id holds the folder.
        /// </summary>
        internal class SAWebUploadFileRequestData
        {
            [JsonProperty("kind")]
            internal string Kind { get; private set; }

            [JsonProperty("id")]
            internal string FolderID { get; private set; }

            internal SAWebUploadFileRequestData(string folderID)
            {
                Kind = "drive#fileLink";
                FolderID = folderID;
            }
        }

        /// <summary>
        /// Outgoing metadata body. Each constructor sets only some fields and the rest stay null: a
        /// rename sets the title only, a move sets the parents only, a copy sets both, and an
        /// upload also adds mimeType.
        /// </summary>
        internal class SAWebUploadFileRequest
        {
            [JsonProperty("title")]
            internal string FileName { get; private set; }

            [JsonProperty("mimeType")]
            internal string MimeType { get; private set; }

            [JsonProperty("parents")]
            internal List<SAWebUploadFileRequestData> Parents { get; private set; }

            /// <summary>
            /// Rename-only metadata; Parents and MimeType stay null.
            /// </summary>
            internal SAWebUploadFileRequest(string newName)
            {
                FileName = newName;
            }

            /// <summary>
            /// Each folder id becomes one parent entry, in the given order. An empty array would
            /// give an empty list, but UpdateFileFolder rejects that case first.
            /// </summary>
            internal SAWebUploadFileRequest(string[] folderIDs)
            {
                Parents = new List<SAWebUploadFileRequestData>();

                foreach (var folderID in folderIDs)
                {
                    Parents.Add(new SAWebUploadFileRequestData(folderID));
                }
            }

            /// <summary>
            /// Single-parent metadata with a title, used directly by CopyFile and by the upload
            /// constructor below.
            /// </summary>
            internal SAWebUploadFileRequest(string folderID, string fileName)
            {
                FileName = fileName;

                Parents = new List<SAWebUploadFileRequestData>();
                Parents.Add(new SAWebUploadFileRequestData(folderID));
            }

            /// <summary>
            /// Chains to the folder-and-name constructor, then sets the type. A null mimeType
            /// leaves the field null.
            /// </summary>
            internal SAWebUploadFileRequest(string folderID, string fileName, string mimeType)
                : this(folderID, fileName)
            {
                MimeType = mimeType;
            }
        }

        /// <summary>
        /// One entry of the parents array in a file reply; isRoot reads as false when absent.
        /// </summary>
        internal class SAWebUploadFileResponseDataParents
        {
            [JsonProperty("kind")]
            internal string Kind { get; private set; }

            [JsonProperty("id")]
            internal string FolderID { get; private set; }

            [JsonProperty("selfLink")]
            internal string SelfLink { get; private set; }

            [JsonProperty("parentLink")]
            internal string ParentLink { get; private set; }

            [JsonProperty("isRoot")]
            internal bool IsRoot { get; private set; }

            internal SAWebUploadFileResponseDataParents()
            {
                Kind = string.Empty;
                FolderID = string.Empty;
                SelfLink = string.Empty;
                ParentLink = string.Empty;
                IsRoot = false;
            }
        }

        /// <summary>
        /// File record returned by the Drive calls. Size and dates are kept as the strings the
        /// reply carries, with no conversion.
        /// </summary>
        internal class SAWebUploadFileResponse
        {
            [JsonProperty("kind")]
            internal string Kind { get; private set; }

            [JsonProperty("id")]
            internal string FileID { get; private set; }

            [JsonProperty("etag")]
            internal string ETag { get; private set; }

            [JsonProperty("webContentLink")]
            internal string WebContentLink { get; private set; }

            [JsonProperty("alternateLink")]
            internal string AlternateLink { get; private set; }

            [JsonProperty("mimeType")]
            internal string MimeType { get; private set; }

            [JsonProperty("createdDate")]
            internal string CreateDate { get; private set; }

            [JsonProperty("modifiedDate")]
            internal string ModifiedDate { get; private set; }

            [JsonProperty("parents")]
            internal SAWebUploadFileResponseDataParents[] Parent { get; private set; }

            [JsonProperty("fileSize")]
            internal string UploadFileSize { get; private set; }

            [JsonProperty("originalFilename")]
            internal string UploadFileName { get; private set; }

            /// <summary>
            /// ETag and UploadFileName are not set here, so they stay null unless the reply
            /// supplies them. The other strings start empty, and Parent starts null.
            /// </summary>
            internal SAWebUploadFileResponse()
            {
                Kind = string.Empty;
                FileID = string.Empty;
                WebContentLink = string.Empty;
                AlternateLink = string.Empty;
                MimeType = string.Empty;
                CreateDate = string.Empty;
                ModifiedDate = string.Empty;
                Parent = null;
                UploadFileSize = string.Empty;
            }
        }

        /// <summary>
        /// Reads one file's metadata with a GET and no body, allowing up to ten minutes.
        /// </summary>
        internal static SAWSResponse GetFileInfo(string token, string fileID, CancellationToken cancelToken)
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException("token");
            }

            if (string.IsNullOrEmpty(fileID))
            {
                throw new ArgumentNullException("fileID");
            }

            var requestParam = new SAWSRequest()
            {
                Host = GoogleServerAddress,
                Port = GoogleServicePort,
                Method = HttpMethod.Get,
                RequestUri = GoogleServiceFileUri + "/" + fileID,
                QueryString = null,
                WaitTimeout = new TimeSpan(0, 10, 0)
            };

            // With null metadata and null data, only the token and the URI shape this request.
            return GoogleAPIMultipartRequestAsync(requestParam, token, null, null, cancelToken);
        }

        internal static SAWSResponse CopyFile(string token, string fileID, string newFolderID, string newFileName, CancellationToken cancelToken)
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException("token");
            }

            if (string.IsNullOrEmpty(fileID))
            {
                throw new ArgumentNullException("fileID");
            }

            if (string.IsNullOrEmpty(newFolderID))
            {
                throw new ArgumentNullException("newFolderID");
            }

            if (string.IsNullOrEmpty(newFileName))
            {
                throw new ArgumentNullException("newFileName");
            }

            // The copy's parent folder and title go into the metadata. For file 'f1' the URI
            // becomes 'drive/v2/files/f1/copy'.
            var metaData = new SAWebUploadFileRequest(newFolderID, newFileName);
            // Copy gets the longest wait of these calls, thirty minutes.
            var requestParam = new SAWSRequest()
            {
                Host = GoogleServerAddress,
                Port = GoogleServicePort,
                Method = HttpMethod.Post,
                RequestUri = GoogleServiceFileUri + "/" + fileID + "/copy",
                QueryString = null,
                WaitTimeout = new TimeSpan(0, 30, 0)
            };

            return GoogleAPIMultipartRequestAsync(requestParam, token, metaData, null, cancelToken);
        }

        /// <summary>
        /// Takes a file out of the trash by posting to its untrash path with no body, allowing
        /// twenty minutes.
        /// </summary>
        internal static SAWSResponse RestoreFile(string token, string fileID, CancellationToken cancelToken)
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException("token");
            }

            if (string.IsNullOrEmpty(fileID))
            {
                throw new ArgumentNullException("fileID");
            }

            var requestParam = new SAWSRequest()
            {
                Host = GoogleServerAddress,
                Port = GoogleServicePort,
                Method = HttpMethod.Post,
                RequestUri = GoogleServiceFileUri + "/" + fileID + "/untrash",
                QueryString = null,
                WaitTimeout = new TimeSpan(0, 20, 0)
            };

            return GoogleAPIMultipartRequestAsync(requestParam, token, null, null, cancelToken);
        }

        /// <summary>
        /// Moves a file to the trash by posting to its trash path; RestoreFile reverses this.
        /// </summary>
        internal static SAWSResponse TrashFile(string token, string fileID, CancellationToken cancelToken)
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException("token");
            }

            if (string.IsNullOrEmpty(fileID))
            {
                throw new ArgumentNullException("fileID");
            }

            var requestParam = new SAWSRequest()
            {
                Host = GoogleServerAddress,
                Port = GoogleServicePort,
                Method = HttpMethod.Post,
                RequestUri = GoogleServiceFileUri + "/" + fileID + "/trash",
                QueryString = null,
                WaitTimeout = new TimeSpan(0, 20, 0)
            };

            return GoogleAPIMultipartRequestAsync(requestParam, token, null, null, cancelToken);
        }

        /// <summary>
        /// Sends an HTTP DELETE on the file path itself, unlike TrashFile, which posts to the trash
        /// sub-path.
        /// </summary>
        internal static SAWSResponse DeleteFile(string token, string fileID, CancellationToken cancelToken)
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException("token");
            }

            if (string.IsNullOrEmpty(fileID))
            {
                throw new ArgumentNullException("fileID");
            }

            var requestParam = new SAWSRequest()
            {
                Host = GoogleServerAddress,
                Port = GoogleServicePort,
                Method = HttpMethod.Delete,
                RequestUri = GoogleServiceFileUri + "/" + fileID,
                QueryString = null,
                WaitTimeout = new TimeSpan(0, 10, 0)
            };

            return GoogleAPIMultipartRequestAsync(requestParam, token, null, null, cancelToken);
        }

        internal static SAWSResponse UpdateFileName(string token, string fileID, string newName, CancellationToken cancelToken)
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException("token");
            }

            if (string.IsNullOrEmpty(fileID))
            {
                throw new ArgumentNullException("fileID");
            }

            if (string.IsNullOrEmpty(newName))
            {
                throw new ArgumentNullException("newName");
            }

            // A PUT whose metadata holds only the title, so the request changes nothing but the
            // name it carries.
            var metaData = new SAWebUploadFileRequest(newName);
            var requestParam = new SAWSRequest()
            {
                Host = GoogleServerAddress,
                Port = GoogleServicePort,
                Method = HttpMethod.Put,
                RequestUri = GoogleServiceFileUri + "/" + fileID,
                QueryString = null,
                WaitTimeout = new TimeSpan(0, 20, 0)
            };

            return GoogleAPIMultipartRequestAsync(requestParam, token, metaData, null, cancelToken);
        }

        internal static SAWSResponse UpdateFileFolder(string token, string fileID, string[] newFolderIDs, CancellationToken cancelToken)
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException("token");
            }

            if (string.IsNullOrEmpty(fileID))
            {
                throw new ArgumentNullException("fileID");
            }

            // Both a null array and an empty array are rejected, so at least one parent id is
            // always sent.
            if ((newFolderIDs == null) || (newFolderIDs.Length == 0))
            {
                throw new ArgumentNullException("newFolderIDs");
            }

            // The PUT body lists only the given parents and no title, in the order of
            // newFolderIDs.
            var metaData = new SAWebUploadFileRequest(newFolderIDs);
            var requestParam = new SAWSRequest()
            {
                Host = GoogleServerAddress,
                Port = GoogleServicePort,
                Method = HttpMethod.Put,
                RequestUri = GoogleServiceFileUri + "/" + fileID,
                QueryString = null,
                WaitTimeout = new TimeSpan(0, 20, 0)
            };

            return GoogleAPIMultipartRequestAsync(requestParam, token, metaData, null, cancelToken);
        }

        // token: 目標 google drive 的 oauth token
        // folderID: 目標上傳 google drive 的 folder ID
        // srcFilePath: 來源檔案路徑
        // targetFileName: 更名。如果為空值，取 srcFilePath 為檔名
        // mimeType: 來源檔案的 mime type，null 表示由 google 馬識別，或自行根據副檔名判斷
        // cancelToken: 可中斷上傳流程
        internal static SAWSResponse UploadSmilFile(string token, string folderID, string srcFilePath, CancellationToken cancelToken, string targetFileName = null)
        {
            // Same as UploadFile, with the MIME type fixed to 'application/smil'.
            return UploadFile(token, folderID, srcFilePath, cancelToken, targetFileName, "application/smil");
        }

        /// <summary>
        /// The general upload path: checks the arguments, builds the metadata, reads the file and
        /// sends both in one multipart request.
        /// </summary>
        internal static SAWSResponse UploadFile(string token, string folderID, string srcFilePath, CancellationToken cancelToken, string targetFileName = null, string mimeType = null)
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException("token");
            }

            if (string.IsNullOrEmpty(folderID))
            {
                throw new ArgumentNullException("folderID");
            }

            if (string.IsNullOrEmpty(srcFilePath))
            {
                throw new ArgumentNullException("srcFilePath");
            }

            // The existence check runs before any read, so a missing file fails before a request
            // is built. The exception carries the literal text 'srcFilePath'.
            if (File.Exists(srcFilePath) == false)
            {
                throw new FileNotFoundException("srcFilePath");
            }

            // With no target name, the source's file name is used: 'C:\show\index.smil' uploads as
            // 'index.smil'. A null mimeType stays null in the metadata.
            var metaData = new SAWebUploadFileRequest(folderID, string.IsNullOrEmpty(targetFileName) ? Path.GetFileName(srcFilePath) : targetFileName, mimeType);
            byte[] fileData = null;

            // The whole file is read into memory at once and passed on as one byte array, so the
            // file's size sets the memory this call needs.
            fileData = File.ReadAllBytes(srcFilePath);

            // Goes to the '/upload' path with uploadType=multipart, so the metadata and the bytes
            // travel in one request, with up to ten minutes to finish.
            var requestParam = new SAWSRequest()
            {
                Host = GoogleServerAddress,
                Port = GoogleServicePort,
                Method = HttpMethod.Post,
                RequestUri = GoogleServiceFileUploadUri,
                QueryString = "uploadType=multipart",
                WaitTimeout = new TimeSpan(0, 10, 0),
            };

            // Unlike the other calls, this one passes both metadata and file bytes to the
            // multipart sender.
            return GoogleAPIMultipartRequestAsync(requestParam, token, metaData, fileData, cancelToken);
        }
    }
}
