/*
 * Read-only set of console and access-key credentials for the cloud storage account.
 */
namespace ZennoLix.Weblib.CloudServer.AWS
{
    public interface IAWSCredential
    {
        string UserName { get; }
        string Password { get; }
        string AccessKeyID { get; }
        string SecretAccessKey { get; }
        string ConsoleLoginLink { get; }
    }
}
