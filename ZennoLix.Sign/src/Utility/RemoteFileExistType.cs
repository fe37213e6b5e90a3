/*
 * Three-state result: Unknown (2) is separate from NotExist (1).
 */
namespace ZennoLix.Sign.Utility
{
    public enum RemoteFileExistType
    {
        Exist = 0,

        NotExist = 1,

        Unknown = 2
    }
}
