using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Amazon;

namespace ZennoLix.Weblib.CloudServer.AWS
{
    /// <summary>
    /// Settings of one S3 bucket used as cloud server. The credential comes from an IAM
    /// credentials CSV file; BindingAccount names the device-care account the server belongs to.
    /// Saved with XmlSerializer, so every stored value is a public read/write property.
    /// </summary>
    public class AWSS3ServerConfig : ICloudServerProperty
    {
        public AWSS3ServerConfig()
        {
            Uuid = Guid.NewGuid();
            Name = string.Empty;
            PlayerCheckFrequency = 5;
            EnablePlaylog = false;
            BucketRegionSystemName = RegionEndpoint.USEast1.SystemName;
        }

        public Guid Uuid { get; set; }
        public string Name { get; set; }
        public int PlayerCheckFrequency { get; set; }
        public bool EnablePlaylog { get; set; }

        public string BucketName { get; set; }
        public string BucketRegionSystemName { get; set; }
        /// <summary>
        /// A credentials file given here sets CredentialUserID to its user's ID (empty when it
        /// cannot be read or checked).
        /// </summary>
        public string CredentialFilepath
        {
            get { return _credentialFilepath; }
            set
            {
                _credentialFilepath = value;
                CredentialUserID = AWSCredentialsFactory.GetCredentialUserID(AWSCredentialsFactory.GenerateCredential(value));
            }
        }
        private string _credentialFilepath;
        /// <summary>
        /// The IAM user ID behind the credential; it names the user's folder in the bucket.
        /// </summary>
        public string CredentialUserID { get; set; }
        public string BindingAccount { get; set; }

        [XmlIgnore]
        public RegionEndpoint BucketRegion
        {
            get { return RegionEndpoint.GetBySystemName(BucketRegionSystemName); }
            set { BucketRegionSystemName = value.SystemName; }
        }

        /// <summary>
        /// Host players reach the bucket's website at; empty until the bucket is named.
        /// </summary>
        [XmlIgnore]
        public string HostName
        {
            get
            {
                if (string.IsNullOrEmpty(BucketName)) { return string.Empty; }
                try { return new Uri(ServerHelper.WebsiteHost(this)).Authority; }
                catch (NotImplementedException) { return BucketName; }
            }
        }

        /// <summary>
        /// Regions a bucket can be made in, as (system name, display name).
        /// </summary>
        public static IEnumerable<Tuple<string, string>> AllRegions
        {
            get { return ServerHelper.SupportRegions.Select(r => new Tuple<string, string>(r.SystemName, r.DisplayName)).ToArray(); }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
