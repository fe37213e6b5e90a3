/*
 * Defines the XML shape of a license request and a machine identifier. MachineId fills its Id and
 * Type from the first source that yields a value: the Windows MachineGuid registry value, then the
 * baseboard serial number through WMI, then the processor ID. Passing a type limits the search to
 * that one source. Each probe resets Type to Unknown when it fails, and the constructors throw
 * when nothing is found, which the GetInstance factories turn into a null result.
 */
using System;
using System.Management;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace ZennoLix.Panda
{
    /// <summary>
    /// Serialized as a licenseRequest element in Namespace, with coa, productCode and hardwareId
    /// child elements; LicenseService also writes its license file under this namespace.
    /// </summary>
    [XmlRoot(ElementName = "licenseRequest", Namespace = LicenseRequestXml.Namespace)]
    internal class LicenseRequestXml
    {
        public const string Namespace = "http://schemas.adfotain.org/manager-express-1.0";

        [XmlElement("coa")]
        public string Coa { get; set; }

        [XmlElement("productCode")]
        public string ProductCode { get; set; }

        [XmlElement("hardwareId")]
        public string HardwareId { get; set; }
    }

    public class MachineId
    {
        /// <summary>
        /// Returns null instead of throwing when no source yields an id.
        /// </summary>
        public static MachineId GetInstance()
        {
            try
            {
                return new MachineId();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Tries only the source named by type; Unknown, or a source that fails, gives null.
        /// </summary>
        public static MachineId GetInstance(MachineIdType type)
        {
            try
            {
                return new MachineId(type);
            }
            catch
            {
                return null;
            }
        }

        public MachineIdType Type { get { return m_Type; } }

        public string Id { get { return m_Id; } }

        private MachineIdType m_Type = MachineIdType.Unknown;
        private string m_Id;

        private MachineId()
        {
            // Try get in order Windows id, MotherBoard id and then CPU id

            if (_get_windows_id()) return;
            if (_get_motherboard_id()) return;
            if (_get_cpu_id()) return;

            // Reached when all three probes fail.
            throw new System.Exception();
        }

        private MachineId(MachineIdType type)
        {
            if (type == MachineIdType.Windows && _get_windows_id()) return;
            if (type == MachineIdType.MotherBoard && _get_motherboard_id()) return;
            if (type == MachineIdType.CPU && _get_cpu_id()) return;

            throw new System.Exception();
        }

        /// <summary>
        /// Formats as "[MotherBoard]: ABC123"; an empty id prints N/A.
        /// </summary>
        public override string ToString()
        {
            return "[" + m_Type.ToString() + "]: " + (m_Id.Length > 0 ? m_Id : "N/A");
        }

        private bool _get_windows_id()
        {
            try
            {
                using (RegistryKey localMachineKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    // A missing key makes localMachineKey null, and a value that is not a GUID
                    // fails parsing; both land in the catch. Parsing through Guid also rewrites
                    // the value in Guid's default lowercase hyphenated form.
                    var guid = new Guid(localMachineKey.GetValue("MachineGuid").ToString());
                    m_Id = guid.ToString();
                    m_Type = MachineIdType.Windows;
                    return true;
                }
            }
            catch
            {
                m_Type = MachineIdType.Unknown;
                return false;
            }
        }

        private bool _get_motherboard_id()
        {
            try
            {
                ManagementClass mbs = new ManagementClass("Win32_BaseBoard");
                ManagementObjectCollection mboc = mbs.GetInstances();
                // The first board with a non-blank trimmed serial wins. A null SerialNumber throws
                // and abandons the remaining boards, and finding no usable board reaches the
                // explicit throw; both return false.
                foreach (ManagementObject mo in mboc)
                {
                    string serial = mo["SerialNumber"].ToString().Trim();
                    if (serial.Length > 0)
                    {
                        m_Id = serial;
                        m_Type = MachineIdType.MotherBoard;
                        return true;
                    }
                }
                throw new Exception();
            }
            catch
            {
                m_Type = MachineIdType.Unknown;
                return false;
            }
        }


        private bool _get_cpu_id()
        {
            try
            {                                              
                // Follows the same pattern as the baseboard probe, reading ProcessorID from each
                // Win32_Processor instance.
                ManagementClass mc = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    string serial = mo["ProcessorID"].ToString().Trim();
                    if (serial.Length > 0)
                    {
                        m_Id = serial;
                        m_Type = MachineIdType.CPU;
                        return true;
                    }
                }
                throw new Exception();
            }
            catch
            {
                m_Type = MachineIdType.Unknown;
                return false;
            }
        }
    }
}
