using System;
using System.Management;

namespace PC_Optimisation_Interface.Hardware
{
    public class HardwareInfo
    {
        public string ramId;
        public uint ramConfiguredSpeed;
        public ulong ramCapacity;

        // Reads the memory modules once; the part number and speed are those of the first module
        public HardwareInfo()
        {
            ulong totalBytes = 0;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT PartNumber, ConfiguredClockSpeed, Capacity FROM Win32_PhysicalMemory"))
            {
                foreach (ManagementObject module in searcher.Get())
                {
                    if (ramId == null)
                    {
                        ramId = module["PartNumber"]?.ToString().Trim();
                        ramConfiguredSpeed = Convert.ToUInt32(module["ConfiguredClockSpeed"] ?? 0u);
                    }
                    totalBytes += Convert.ToUInt64(module["Capacity"] ?? 0ul);
                }
            }
            ramCapacity = totalBytes / (1024 * 1024 * 1024);
        }
    }
}
