/*
 * Checks that the credential factory reads an IAM credentials CSV by its header names, returns
 * null for input it cannot read, and reads back the text it writes for an access key.
 */
using System;
using System.IO;
using Amazon.IdentityManagement.Model;
using Xunit;
using ZennoLix.Weblib.CloudServer.AWS;

namespace weblib.Tests
{
    public class AWSCredentialsTests
    {
        private static readonly string NL = Environment.NewLine;

        [Fact]
        public void CsvFileIsReadByHeaderWhateverTheColumnOrder()
        {
            // A real file is needed because GenerateCredential takes a path, and the finally block
            // deletes it even when an assertion fails.
            var path = Path.GetTempFileName();
            try
            {
                // The leading empty line, the lower-case "user name" header and the shuffled
                // columns show that values are matched to fields by header text, not by position
                // or that header's capitalisation.
                File.WriteAllLines(path, new[]
                {
                    "",
                    "Access key ID,user name,Secret access key,Console login link,Password",
                    "AKIA1,alice,s3cr3t,https://console.example/login,pw",
                });

                var credential = AWSCredentialsFactory.GenerateCredential(path);

                Assert.Equal("alice", credential.UserName);
                Assert.Equal("pw", credential.Password);
                Assert.Equal("AKIA1", credential.AccessKeyID);
                Assert.Equal("s3cr3t", credential.SecretAccessKey);
                Assert.Equal("https://console.example/login", credential.ConsoleLoginLink);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void MalformedCsvGivesNoCredential()
        {
            // Three separate null cases: a value row shorter than the header, a header with no
            // value row, and a path to a file that does not exist.
            Assert.Null(AWSCredentialsFactory.GenerateCredentialByString("User name,Access key ID" + NL + "alice"));
            Assert.Null(AWSCredentialsFactory.GenerateCredentialByString("User name,Access key ID,Secret access key"));
            Assert.Null(AWSCredentialsFactory.GenerateCredential(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv")));
        }

        [Fact]
        public void CredentialStringReadsBackAsTheSameKey()
        {
            var text = AWSCredentialsFactory.GetCredentialString(new AccessKey() { UserName = "bob", AccessKeyId = "AKIA2", SecretAccessKey = "k2" });

            var credential = AWSCredentialsFactory.GenerateCredentialByString(text);

            Assert.Equal("bob", credential.UserName);
            Assert.Equal("AKIA2", credential.AccessKeyID);
            Assert.Equal("k2", credential.SecretAccessKey);
            // The AccessKey has no password, so after the round trip Password stays null.
            Assert.Null(credential.Password);
        }
    }
}
