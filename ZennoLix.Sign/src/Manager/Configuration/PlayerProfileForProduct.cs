using ZennoLix.Panda;

namespace ZennoLix.Sign.Manager.Configuration
{
    /// <summary>
    /// One named model of a product, bound to the shared player profile for its device type.
    /// </summary>
    public class PlayerProfileForProduct
    {
        public PlayerProfile PlayerProfile;
        public string Name;
        public string Description;

        /// <summary>
        /// Unknown when no PlayerProfile is set. Otherwise it is the type of the underlying
        /// profile.
        /// </summary>
        public DeviceType DeviceType
        {
            get
            {
                if (null == PlayerProfile)
                    return DeviceType.Unknown;

                return PlayerProfile.Profile.InternalType;
            }
        }
    }
}
