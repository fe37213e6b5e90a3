/*
 * Read-only license views: combined licenses add function scope to expiry and activation state;
 * single licenses expose a partial code.
 */
namespace ZennoLix.Weblib.ZennoLixCare
{
    public interface ILicenseInfo
    {
        string expiryDate { get; }
        bool isExpired { get; }
        bool isCurrentActivated { get; }
    }

    public interface ICombinedLicenseInfo : ILicenseInfo
    {
        string[] FunctionScope { get; }
    }

    public interface ISingleLicense
    {
        string PartialCode { get; }
    }
}
