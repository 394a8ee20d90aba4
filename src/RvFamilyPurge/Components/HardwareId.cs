using System.Collections.Generic;
using System.Management;

namespace RvFamilyPurge.Components
{
    /// <summary>
    /// This computer's hardware ids, read through WMI, to which a Single licence is bound.
    /// </summary>
    public static class HardwareId
    {
        public static string biosId() => Read("Win32_BIOS", "SerialNumber");

        public static string boardId() => Read("Win32_BaseBoard", "SerialNumber");

        public static string cpuId() => Read("Win32_Processor", "ProcessorId");

        public static string diskId() => Read("Win32_DiskDrive", "SerialNumber");

        public static string vidControllerId() => Read("Win32_VideoController", "PNPDeviceID");

        /// <summary>
        /// The five ids in the order of HardwareData's fields.
        /// </summary>
        public static List<string> GetHardwareIds()
        {
            return new List<string> { biosId(), boardId(), cpuId(), diskId(), vidControllerId() };
        }

        /// <summary>
        /// The first non-empty value of the property, or Utils.defaultStr when WMI has none.
        /// </summary>
        private static string Read(string wmiClass, string property)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
            {
                foreach (ManagementBaseObject item in searcher.Get())
                {
                    string value = item[property]?.ToString().Trim();
                    if (!string.IsNullOrEmpty(value)) return value;
                }
            }
            return Utils.defaultStr;
        }
    }
}
