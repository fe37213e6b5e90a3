/*
 * Shared enums and small types for the web library: statuses of cloud players, virtual devices,
 * logins, networks and web request jobs, job and request categories, device capability flags and
 * URL history flags. Values are explicit, so reordering members keeps their numbers.
 */
using System;

namespace ZennoLix.Weblib
{
    public enum ADDURL_FLAG : uint
    {
        ADDURL_ADDTOHISTORYANDCACHE = 0,
        ADDURL_ADDTOCACHE = 1,
    }

    public enum CloudPlayerContentStatus
    {
        Unknown = 0,
        Normal = 1,
        Downloading = 2,
        Error = 3,
    }

    public enum CloudPlayerOnlineStatus
    {
        Unknown = 0,
        Online = 1,
        Offline = 2,
    }

    /// <summary>
    /// Flag values are powers of two and combine, e.g. UpdateCloudContent | GetScreenshot is 5;
    /// None (0) means no function.
    /// </summary>
    [Flags]
    public enum DeviceFunction
    {
        None = 0,
        UpdateCloudContent = 1,
        ChangeConfiguration = 2,
        GetScreenshot = 4,
    }

    public interface IWebService
    {
        bool Enable();
        bool Disable();
    }

    public enum LoginStatus
    {
        Logout = 0,
        Login = 1,
        ProcessingLogin = 2,
        Login_Fail = 3,
        ProcessingLogout = 4,
    }

    /// <summary>
    /// Numbering starts at 1, so default(NetworkStatus) is 0 and matches no member; the same holds
    /// for SAWebRequestType, WanPlayerOnlineState and WebServiceErrorType.
    /// </summary>
    public enum NetworkStatus
    {
        Connected = 1,
        Disconnected = 2,
    }

    public enum PlayerChangeMode
    {
        Add = 0,
        Remove = 1,
        Update = 2,
    }

    public enum SAWebRequestType
    {
        GetPlayers = 1,
        UpdatePlayer = 2,
        GetUserInfo = 3,
    }

    public enum STATURLFLAGS : uint
    {
        STATURLFLAG_ISCACHED = 0x00000001,
        STATURLFLAG_ISTOPLEVEL = 0x00000002,
    }

    /// <summary>
    /// These take bits 16 to 19, apart from the STATURLFLAGS bits 0 and 1, so members of the two
    /// enums never share a bit.
    /// </summary>
    public enum STATURL_QUERYFLAGS : uint
    {
        STATURL_QUERYFLAG_ISCACHED = 0x00010000,
        STATURL_QUERYFLAG_NOURL = 0x00020000,
        STATURL_QUERYFLAG_NOTITLE = 0x00040000,
        STATURL_QUERYFLAG_TOPLEVEL = 0x00080000,
    }

    internal enum ServerJobType
    {
        Unknow = 0,
        Init = 1,
        UnInit = 2,
        UpdateAuthority = 3,
        ModifyConfiguration = 4,
        Upload = 5,
        Remove = 6,
    }

    /// <summary>
    /// Data4 is an array reference: it is null in a default UUID, and copying the struct shares the
    /// same array.
    /// </summary>
    public struct UUID
    {
        public int Data1;
        public short Data2;
        public short Data3;
        public byte[] Data4;
    }

    public enum VirtualDeviceOnlineStatus
    {
        Unknown = 0,
        Online = 1,
        Offline = 2,
        Disconnected = 3,
    }

    public enum WanPlayerOnlineState
    {
        Online = 1,
        NoBundle = 2,
        Offline = 3,
    }

    public enum WebRequestJobCategory
    {
        PairFromLAN = 0,
        PairByPairingCode = 1,
        UnPair = 2,
        UpdateName = 3,
        UpdateChannel = 4,
        HeartBeat = 5,
        /// <summary>
        /// Export of a playlist to a paired player.
        /// </summary>
        Export = 6,
        /// <summary>
        /// Export of a playlist to a cloud server player.
        /// </summary>
        Export2CloudServer = 7,
        /// <summary>
        /// Lookup of a paired player's channel index.
        /// </summary>
        QueryChannelIndex = 8,
    }

    public enum WebRequestJobErrorType
    {
        None = 0,
        NetworkError = 1,
        ServiceUnavailable = 2,
        RequestError = 3,
        ParameterFault = 4,
        TokenExpired = 5,
        PlayerBelongToAnotherAccount = 6,
        ServerQueryTimeout = 7,
        Unknown = 8,
    }

    public enum WebRequestJobStatus
    {
        Waiting = 0,
        Processing = 1,
        Fail = 2,
        Success = 3,
        GiveUp = 4,
        Cancel = 5,
    }

    /// <summary>
    /// None is 1 here, unlike WebRequestJobErrorType, where None is 0.
    /// </summary>
    public enum WebServiceErrorType
    {
        None = 1,
        NetworkError = 2,
        AccessDenied = 3,
        ServerError = 4,
    }
}
