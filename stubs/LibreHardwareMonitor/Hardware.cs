// Stand-in for the LibreHardwareMonitor sensor library, which NuGet does not serve here.
// It is not a device reader: it holds only the members the dashboard calls and finds no
// hardware, so the dashboard's gauges read -1 and its CPU and GPU names "N/A".
using System.Collections.Generic;

namespace LibreHardwareMonitor.Hardware
{
    public enum HardwareType
    {
        Cpu,
        GpuNvidia,
        GpuAmd
    }

    public enum SensorType
    {
        Temperature
    }

    public interface ISensor
    {
        SensorType SensorType { get; }
        string Name { get; }
        float? Value { get; }
    }

    public interface IHardware
    {
        HardwareType HardwareType { get; }
        string Name { get; }
        ISensor[] Sensors { get; }
        void Update();
    }

    public class Computer
    {
        public bool IsCpuEnabled { get; set; }
        public bool IsGpuEnabled { get; set; }
        public bool IsMotherboardEnabled { get; set; }
        public IList<IHardware> Hardware { get; } = new List<IHardware>();

        public void Open()
        {
        }

        public void Close()
        {
        }
    }
}
