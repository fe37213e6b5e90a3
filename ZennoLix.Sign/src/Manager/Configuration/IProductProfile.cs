using System;

namespace ZennoLix.Sign.Manager.Configuration
{
    /// <summary>
    /// What the configuration says about one product: its identity, update file, limits and the
    /// player models it supports.
    /// </summary>
    public interface IProductProfile
    {
        string ProductCode { get; }
        string ProductName { get; }
        string TemplateFilterKey { get; }
        Guid UpgradeCode { get; }
        string UpdateXMLFileName { get; }
        string SupportEmail { get; }

        int MaxPlaylistCount { get; }
        int MaxPlayerCountAssignToPlaylist { get; }
        int MaxScheduleCount { get; }
        int MaxPresentationCount { get; }
        int MaxGPIOCount { get; }

        PlayerProfileForProduct[] PlayerProfiles { get; }
    }
}
