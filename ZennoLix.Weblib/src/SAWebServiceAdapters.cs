/*
 * Builds and sends requests to a signage web service for account, drive and item operations, with
 * one adapter class per call. Each adapter derives from SAWebServiceAdapter and gives its own JSON
 * response shape as the second type argument. Each static entry point checks its string arguments
 * and joins them into a path under SignageNetUri (network-level account and drive calls) or
 * SignageDriveUri (items under a drive's root). It fills an SAWSRequest with the shared host and
 * port and passes it, with optional form data and a cancellation token, to the inherited
 * SendRequestAsync. Newtonsoft.Json fills the response classes through their JsonProperty
 * mappings, and IsItemExists turns a get-item response into a three-way answer.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using Newtonsoft.Json;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// Asks whether a single drive on a network is authorized; the reply's "data" is one object
    /// describing that drive.
    /// </summary>
    internal class SAWebCheckAccountAuthAdapter : SAWebServiceAdapter<DBNull, SAWebCheckAccountAuthAdapter.SAWebCheckAccountAuthResponse>
    {
        /// <summary>
        /// One drive record as returned under "data"; JsonProperty lets Newtonsoft.Json fill these
        /// internal properties even though their setters are private.
        /// </summary>
        internal class SAWebCheckAccountAuthResponseData
        {
            [JsonProperty("uuid")]
            internal string DriveID { get; private set;  }
            [JsonProperty("account")]
            internal string Account { get; private set;  }
            [JsonProperty("type")]
            internal string AccountType { get; private set;  }
            [JsonProperty("authorized")]
            internal bool HasAuthorized { get; private set;  }

            /// <summary>
            /// Keys missing from the JSON keep these defaults: null strings and HasAuthorized
            /// false.
            /// </summary>
            internal SAWebCheckAccountAuthResponseData()
            {
                this.DriveID = null;
                this.Account = null;
                this.AccountType = null;
                this.HasAuthorized = false;
            }
        }

        internal class SAWebCheckAccountAuthResponse
        {
            [JsonProperty("response")]
            internal string Result { get; private set;  }
            [JsonProperty("data")]
            internal SAWebCheckAccountAuthResponseData Data { get; private set;  }

            internal SAWebCheckAccountAuthResponse()
            {
                this.Result = null;
                this.Data = null;
            }
        }

        /// <summary>
        /// Builds GET SignageNetUri/{netID}/drives/{driveID}, so netID "n1" and driveID "d1" give
        /// SignageNetUri + "/n1/drives/d1". Unlike the other entry points it does not check its
        /// arguments, and it sets no WaitTimeout.
        /// </summary>
        internal static SAWSResponse CheckAuthorization(string netID, string driveID)
        {
            var subPathToContent = netID + "/" + "drives" + "/" + driveID;
            SAWSRequest request = new SAWSRequest() {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Get,
                RequestUri = SAWebConstants.SignageNetUri + "/" + subPathToContent,
            };
            // Passes null for both the form data and the token argument.
            return SAWebCheckAccountAuthAdapter.SendRequestAsync(request, null, null);
        }
    }

    /// <summary>
    /// Creates an account-backed drive on a network; on success the reply's "data" is a bare string
    /// that maps to DriveID.
    /// </summary>
    internal class SAWebCreateAccountAdapter : SAWebServiceAdapter<DBNull, SAWebCreateAccountAdapter.SAWebCreateAccountResponse>
    {
        internal class SAWebCreateAccountResponse
        {
            [JsonProperty("response")]
            internal string Result { get; private set;  }
            [JsonProperty("message")]
            internal string Message { get; private set;  }
            [JsonProperty("data")]
            internal string DriveID { get; private set;  }

            internal SAWebCreateAccountResponse()
            {
                this.Result = null;
                this.Message = null;
                this.DriveID = null;
            }
        }

        /// <summary>
        /// Empty strings are rejected like null ones, both with ArgumentNullException, before any
        /// request is built.
        /// </summary>
        internal static SAWSResponse CreateAccount(string netID, string account, string type)
        {
            if (string.IsNullOrEmpty(netID))
            {
                throw new ArgumentNullException("netID");
            }
            if (string.IsNullOrEmpty(account))
            {
                throw new ArgumentNullException("account");
            }
            if (string.IsNullOrEmpty(type))
            {
                throw new ArgumentNullException("type");
            }
            // POSTs to SignageNetUri/{netID}/drives and sends the account name and type as form
            // fields rather than in the URI.
            var subPathToAccountTypeCreate = netID + "/" + "drives";
            var formData = new List<KeyValuePair<string, string>>();
            formData.Add(new KeyValuePair<string, string>("account", account));
            formData.Add(new KeyValuePair<string, string>("type", type));
            SAWSRequest request = new SAWSRequest() {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Post,
                RequestUri = SAWebConstants.SignageNetUri + "/" + subPathToAccountTypeCreate,
            };
            return SAWebCreateAccountAdapter.SendRequestAsync(request, formData, null);
        }
    }

    /// <summary>
    /// Deletes a file or folder given by its path under a drive's root; the reply carries only a
    /// result string.
    /// </summary>
    internal class SAWebDeleteItemAdapter : SAWebServiceAdapter<DBNull, SAWebDeleteItemAdapter.SAWebDeleteItemResponse>
    {
        internal class SAWebDeleteItemResponse
        {
            [JsonProperty("response")]
            internal string Result { get; private set;  }

            internal SAWebDeleteItemResponse()
            {
                this.Result = null;
            }
        }

        internal static SAWSResponse DeleteItem(string driveID, string subPath)
        {
            if (string.IsNullOrEmpty(driveID))
            {
                throw new ArgumentNullException("driveID");
            }
            if (string.IsNullOrEmpty(subPath))
            {
                throw new ArgumentNullException("subPath");
            }
            // driveID "d1" and subPath "a/b.txt" give SignageDriveUri + "/d1/root/a/b.txt" with
            // query op=DELETE. subPath is inserted as is, so its slashes select nested items.
            var subPathToItemDelete = driveID + "/" + "root" + "/" + subPath;
            var queryString = "op=" + "DELETE";
            SAWSRequest request = new SAWSRequest() {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Post,
                RequestUri = SAWebConstants.SignageDriveUri + "/" + subPathToItemDelete,
                QueryString = queryString,
                WaitTimeout = new TimeSpan(0, 0, 30),
            };
            return SAWebDeleteItemAdapter.SendRequestAsync(request, null, null);
        }
    }

    /// <summary>
    /// Fetches an item under a drive's root to learn whether it exists; the response's "data"
    /// string maps to PathToDelete.
    /// </summary>
    internal class SAWebGetItemAdapter : SAWebServiceAdapter<DBNull, SAWebGetItemAdapter.SAWebGetItemResponse>
    {
        internal class SAWebGetItemResponse
        {
            [JsonProperty("response")]
            internal string Result { get; private set;  }
            [JsonProperty("message")]
            internal string Message { get; private set;  }
            [JsonProperty("data")]
            internal string PathToDelete { get; private set;  }

            internal SAWebGetItemResponse()
            {
                this.Result = null;
                this.Message = null;
                this.PathToDelete = null;
            }
        }

        /// <summary>
        /// Maps a finished CheckItemExistence response to three states. It returns true when the
        /// call was not a fault. It returns false only for a fault whose data Message starts with
        /// "file not found" and whose Result starts with "API_FAIL", both compared
        /// case-insensitively. It returns null for any other fault, including one with no response
        /// data, so callers must read null as unknown rather than absent.
        /// </summary>
        internal static bool? IsItemExists(SAWSResponse response)
        {
            if (response.ResponseData != null && response.IsFault)
            {
                // IndexOf == 0 is a prefix test: Message "File not found: /x" with Result
                // "API_FAIL" yields false, while "Error: file not found" yields null.
                if (response.ResponseData.Message.IndexOf("file not found", StringComparison.OrdinalIgnoreCase) == 0 && response.ResponseData.Result.IndexOf("API_FAIL", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return false;
                }
                return null;
            }
            if (!response.IsFault)
            {
                return true;
            }
            return null;
        }

        /// <summary>
        /// The only entry point that forwards a caller's CancellationToken. It builds the path the
        /// same way as delete but sends a GET with no query string.
        /// </summary>
        internal static SAWSResponse CheckItemExistence(string driveID, string subPathToContent, CancellationToken cancelToken)
        {
            if (string.IsNullOrEmpty(driveID))
            {
                throw new ArgumentNullException("driveID");
            }
            if (string.IsNullOrEmpty(subPathToContent))
            {
                throw new ArgumentNullException("subPathToContent");
            }
            var subPathToGetContentDir = driveID + "/" + "root" + "/" + subPathToContent;
            SAWSRequest request = new SAWSRequest() {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Get,
                RequestUri = SAWebConstants.SignageDriveUri + "/" + subPathToGetContentDir,
                WaitTimeout = new TimeSpan(0, 0, 30),
            };
            return SAWebGetItemAdapter.SendRequestAsync(request, null, cancelToken);
        }
    }

    /// <summary>
    /// Lists drives under a network path; "data" is an array with one entry per drive, holding the
    /// same fields as the single-drive authorization reply.
    /// </summary>
    internal class SAWebListDriveAdapter : SAWebServiceAdapter<DBNull, SAWebListDriveAdapter.SAWebListDriveResponse>
    {
        internal class SAWebListDriveResponseData
        {
            [JsonProperty("uuid")]
            internal string DriveID { get; private set;  }
            [JsonProperty("account")]
            internal string Account { get; private set;  }
            [JsonProperty("type")]
            internal string AccountType { get; private set;  }
            [JsonProperty("authorized")]
            internal bool Authorized { get; private set;  }

            internal SAWebListDriveResponseData()
            {
                this.DriveID = null;
                this.Account = null;
                this.AccountType = null;
                this.Authorized = false;
            }
        }

        internal class SAWebListDriveResponse
        {
            [JsonProperty("response")]
            internal string Result { get; private set;  }
            [JsonProperty("data")]
            internal SAWebListDriveResponseData[] Data { get; private set;  }

            internal SAWebListDriveResponse()
            {
                this.Result = null;
                this.Data = null;
            }
        }

        /// <summary>
        /// extendPath is appended to SignageNetUri after one slash without any check, so the caller
        /// supplies the whole network sub-path.
        /// </summary>
        internal static SAWSResponse CheckAccountAndDrive(string extendPath)
        {
            SAWSRequest request = new SAWSRequest() {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Get,
                RequestUri = SAWebConstants.SignageNetUri + "/" + extendPath,
            };
            return SAWebListDriveAdapter.SendRequestAsync(request, null, null);
        }
    }

    /// <summary>
    /// Asks the service to prepare a folder under a drive's root; the reply returns parent_id,
    /// mapped to FolderID, and an access token.
    /// </summary>
    internal class SAWebPrepareFolderAdapter : SAWebServiceAdapter<DBNull, SAWebPrepareFolderAdapter.SAWebPrepareFolderResponse>
    {
        internal class SAWebPrepareFolderResponseData
        {
            [JsonProperty("parent_id")]
            internal string FolderID { get; private set;  }
            [JsonProperty("access_token")]
            internal string AccessToken { get; private set;  }

            internal SAWebPrepareFolderResponseData()
            {
                this.FolderID = null;
                this.AccessToken = null;
            }
        }

        internal class SAWebPrepareFolderResponse
        {
            [JsonProperty("response")]
            internal string Result { get; private set;  }
            [JsonProperty("data")]
            internal SAWebPrepareFolderResponseData Data { get; private set;  }

            internal SAWebPrepareFolderResponse()
            {
                this.Result = null;
                this.Data = null;
            }
        }

        /// <summary>
        /// Uses the same path shape as delete, with query op=PREPARE_FOLDER, a POST with no form
        /// data, and a one-minute WaitTimeout (TimeSpan(0, 1, 0)), twice that of the other drive
        /// calls.
        /// </summary>
        internal static SAWSResponse PrepareFolder(string driveID, string subPath)
        {
            if (string.IsNullOrEmpty(driveID))
            {
                throw new ArgumentNullException("driveID");
            }
            if (string.IsNullOrEmpty(subPath))
            {
                throw new ArgumentNullException("subPath");
            }
            var subPathToFolder = driveID + "/" + "root" + "/" + subPath;
            var queryString = "op=" + "PREPARE_FOLDER";
            SAWSRequest request = new SAWSRequest() {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Post,
                RequestUri = SAWebConstants.SignageDriveUri + "/" + subPathToFolder,
                QueryString = queryString,
                WaitTimeout = new TimeSpan(0, 1, 0)
            };
            return SAWebPrepareFolderAdapter.SendRequestAsync(request, null, null);
        }
    }

    /// <summary>
    /// Renames an item in place under a drive's root; only the new final name is sent, not a new
    /// path.
    /// </summary>
    internal class SAWebRenameItemAdapter : SAWebServiceAdapter<DBNull, SAWebRenameItemAdapter.SAWebRenameItemResponse>
    {
        internal class SAWebRenameItemResponse
        {
            [JsonProperty("response")]
            internal string Result { get; private set;  }

            internal SAWebRenameItemResponse()
            {
                this.Result = null;
            }
        }

        internal static SAWSResponse RenameItem(string driveID, string originSubPath, string newName)
        {
            if (string.IsNullOrEmpty(driveID))
            {
                throw new ArgumentNullException("driveID");
            }
            if (string.IsNullOrEmpty(originSubPath))
            {
                throw new ArgumentNullException("originSubPath");
            }
            if (string.IsNullOrEmpty(newName))
            {
                throw new ArgumentNullException("newName");
            }
            // originSubPath selects the item in the URI, with op=RENAME in the query, while
            // newName travels as the "name" form field and is never joined into the path.
            var subPathToItemRename = driveID + "/" + "root" + "/" + originSubPath;
            var queryString = "op=" + "RENAME";
            var formData = new List<KeyValuePair<string, string>>();
            formData.Add(new KeyValuePair<string, string>("name", newName));
            SAWSRequest request = new SAWSRequest() {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Post,
                RequestUri = SAWebConstants.SignageDriveUri + "/" + subPathToItemRename,
                QueryString = queryString,
                WaitTimeout = new TimeSpan(0, 0, 30),
            };
            return SAWebRenameItemAdapter.SendRequestAsync(request, formData, null);
        }
    }
}
