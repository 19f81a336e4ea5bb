using System;

/// <summary>
/// Reads the sensors once through MonitorManager and prints each reading, then the reading of each
/// full sensor name given on the command line.
/// </summary>
internal static class Program
{
    private static void Main(string[] args)
    {
        MonitorManager.Init();
        MonitorManager.Update();
        Console.WriteLine("CPU temperature: {0}", MonitorManager.GetCpuTemperature());
        Console.WriteLine("GPU temperature: {0}", MonitorManager.GetGpuTemperature());
        Console.WriteLine("Motherboard temperature: {0}", MonitorManager.GetMotherboardTemperature());
        Console.WriteLine("Storage temperature: {0}", MonitorManager.GetStorageTemperature());
        Console.WriteLine("CPU core average: {0}", MonitorManager.GetAverageCpuCoreTemperature());
        Console.WriteLine("CPU core maximum: {0}", MonitorManager.GetMaxCpuCoreTemperature());
        Console.WriteLine("CPU fan: {0}", MonitorManager.GetCpuFanRpmInternal());
        Console.WriteLine("GPU fan: {0}", MonitorManager.GetGpuFanRpmInternal());
        foreach (string name in args)
        {
            Console.WriteLine("{0}: {1}", name, MonitorManager.GetSpecificSensorValueInternal(name));
        }
    }
}
