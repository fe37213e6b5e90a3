/*
 * Builds IAWSCredential objects from a two-line comma-separated text, with a header row and a
 * value row, read from a file or a string, or from explicit keys, and writes that same layout from
 * an IAM AccessKey. The file and string entry points both go through
 * _generate_credential_by_string, which returns null instead of throwing on any parse error.
 * GetCredentialUserID asks STS GetCallerIdentity for the caller's user ID and caches it in a
 * process-wide concurrent dictionary keyed by access key ID plus secret.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Amazon.IdentityManagement.Model;
using Amazon.SecurityToken;
using Amazon.SecurityToken.Model;
using SignApp.Web.Logger;

namespace ZennoLix.Weblib.CloudServer.AWS
{
    public static class AWSCredentialsFactory
    {
        /// <summary>
        /// Private implementation of IAWSCredential; callers see only the interface, and any
        /// property not supplied stays null.
        /// </summary>
        private class AWSCredentials : IAWSCredential
        {
            public string UserName
            {
                get;
                set;
            }
            public string Password
            {
                get;
                set;
            }
            public string AccessKeyID
            {
                get;
                set;
            }
            public string SecretAccessKey
            {
                get;
                set;
            }
            public string ConsoleLoginLink
            {
                get;
                set;
            }
        }

        static readonly string HEADER_USER_NAME = "User name";
        static readonly string HEADER_PASSWORD = "Password";
        static readonly string HEADER_ACCESS_KEY_ID = "Access key ID";
        static readonly string HEADER_SECRET_KEY = "Secret access key";
        static readonly string HEADER_CONSOLE_LOGIN_LINK = "Console login link";
        /// <summary>
        /// Shared across threads; keys are access key ID concatenated with secret key, values are
        /// STS user IDs. This class only adds or updates entries and never removes them.
        /// </summary>
        static ConcurrentDictionary<string, string> s_dirCredentialUserID = new ConcurrentDictionary<string, string>();
        enum CredentialColumn
        {
            Unknown=0,
            UserName = 1,
            Password,
            AccessKeyID,
            SecretAccessKey,
            ConsoleLoginLink
        }

        public static IAWSCredential GenerateCredential(string filepath)
        {
            try
            {
                // Lines are rejoined with Environment.NewLine because the string parser splits on
                // that same separator. A read failure is logged to the console and yields null.
                var lines = File.ReadAllLines(filepath);
                var strCredential = String.Join(Environment.NewLine, lines);
                return _generate_credential_by_string(strCredential);
            }
            catch (Exception ex)
            {
                Console.WriteLine("AWSCredentialsFactory GenerateCredentialFile read file failed! : " + ex.Message);
                return null;
            }
        }

        public static IAWSCredential GenerateCredentialByString(string strCredential)
        {
            return _generate_credential_by_string(strCredential);
        }
        public static IAWSCredential GenerateCredential(string accessKey, string secreteKey, string username)
        {
            // Unlike the text-based overloads, bad input here throws rather than returning null;
            // Password and ConsoleLoginLink are left null.
            if (string.IsNullOrEmpty(accessKey) || string.IsNullOrEmpty(secreteKey) || string.IsNullOrEmpty(username))
            {
                throw new ArgumentException("argument cannot be null or empty");
            }
            return new AWSCredentials
            {
                AccessKeyID = accessKey,
                SecretAccessKey = secreteKey,
                UserName = username
            };
        }

        public static string GetCredentialUserID(IAWSCredential credential)
        {
            string userId = String.Empty;
            if (credential != null)
            {
                try
                {         
                    // A cache hit returns without any network call.
                    if(s_dirCredentialUserID.TryGetValue(credential.AccessKeyID+credential.SecretAccessKey,out userId))
                    {
                        return userId;
                    }

                    // A new STS client is created and disposed on every cache miss.
                    using (var stsClient =
                    new AmazonSecurityTokenServiceClient(credential.AccessKeyID, credential.SecretAccessKey, AWSEndpointSettings.CreateSTSConfig()))
                    {
                        var response = stsClient.GetCallerIdentity(new GetCallerIdentityRequest());
                        userId = response.UserId;
                    }
                }
                catch
                {
                    // Any STS or network failure gives an empty string, which is returned but not
                    // cached, so the next call tries again.
                    userId = String.Empty;
                }
            }
            // A null credential leaves userId empty, so this block is skipped and the null is
            // never dereferenced.
            if (!String.IsNullOrEmpty(userId))
            {
                s_dirCredentialUserID.AddOrUpdate(credential.AccessKeyID + credential.SecretAccessKey, userId, (key, oldValue) => {
                    oldValue = userId;
                    return oldValue;
                });
            }
            return userId;
        }

        public static string GetCredentialString(AccessKey accessKey)
        {
            var kvps = new []{
                new KeyValuePair<string, string>(HEADER_USER_NAME, accessKey.UserName),
                new KeyValuePair<string,string>(HEADER_ACCESS_KEY_ID,accessKey.AccessKeyId),
                new KeyValuePair<string,string>(HEADER_SECRET_KEY,accessKey.SecretAccessKey)
            };
            // Produces "User name,Access key ID,Secret access key", a newline, then the three
            // values in the same order, which the parser below reads back. Password and console
            // link are not written.
            return String.Join(",", kvps.Select(kvp => kvp.Key)) + Environment.NewLine + String.Join(",", kvps.Select(kvp => kvp.Value));
        }

        private static IAWSCredential _generate_credential_by_string(string strCredential)
        {
            try
            {

                SignStaticLogger.LogInfo("Generate S3 credential by string");
                // RemoveEmptyEntries drops blank lines. Only the first two remaining lines are
                // used, and fewer than two throws IndexOutOfRangeException, which the catch turns
                // into null.
                var headerTokens = strCredential.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                var headerName = headerTokens[0].Split(new[] { ',' });
                var token = headerTokens[1].Split(new[] { ',' });
                // Each header needs exactly one value in the same position. For example, 3 headers
                // and 2 values throws and returns null.
                if (headerName.Count() != token.Count())
                {
                    throw new Exception("header count is not same as token");
                }
                AWSCredentials credential = new AWSCredentials();
                foreach (var s in headerName)
                {
                    // IndexOf finds the first match, so a duplicated header name always takes the
                    // first column's value. Matching ignores case but not surrounding spaces, and
                    // unknown headers are skipped.
                    int headerIdx = Array.IndexOf(headerName, s);
                    if (String.Compare(s, HEADER_USER_NAME, true) == 0) { credential.UserName = token[headerIdx]; }
                    else if (String.Compare(s, HEADER_PASSWORD, true) == 0) { credential.Password = token[headerIdx]; }
                    else if (String.Compare(s, HEADER_ACCESS_KEY_ID, true) == 0) { credential.AccessKeyID = token[headerIdx]; }
                    else if (String.Compare(s, HEADER_SECRET_KEY, true) == 0) { credential.SecretAccessKey = token[headerIdx]; }
                    else if (String.Compare(s, HEADER_CONSOLE_LOGIN_LINK, true) == 0) { credential.ConsoleLoginLink = token[headerIdx]; }
                }
                return credential;
            }
            catch (Exception ex)
            {
                SignStaticLogger.LogInfo("Generate S3 credential exception " + ex.ToString());
                return null;
            }
        }
    }
}
