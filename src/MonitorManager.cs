/*
 * Wraps one LibreHardwareMonitor Computer behind static methods that read temperatures, fan speeds
 * and named sensors. Init opens it once with every hardware group enabled. Each reader calls Init,
 * walks the hardware tree depth first and returns the first matching sensor value. Readers never
 * call Update, so callers refresh with Update or SpecificUpdate between reads. Failures come back
 * as numbers: -99 when no Computer exists and -1 when nothing matches or a sensor has no value.
 * The CPU core helpers use -1 for both cases.
 */
using System;
public static class MonitorManager
{
    /// <summary>
    /// Typed as object, so every user casts it back to Computer; it stays null until Init has
    /// opened one.
    /// </summary>
    private static object computer;

    /// <summary>
    /// Looks for a missing assembly by its simple name in the folder of the executing assembly. For
    /// example, a request for "Foo, Culture=neutral" tries Foo.dll there. Returning null lets the
    /// load fail as it would without this handler.
    /// </summary>
    private static System.Reflection.Assembly ResolveAssembly(object sender, ResolveEventArgs args)
    {
        string folder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        // AssemblyName parses the display name, so version, culture and key token are dropped and
        // only the simple name is used.
        string fileName = new System.Reflection.AssemblyName(args.Name).Name + ".dll";
        string path = System.IO.Path.Combine(folder, fileName);
        if (System.IO.File.Exists(path))
        {
            return System.Reflection.Assembly.LoadFrom(path);
        }
        return null;
    }

    static MonitorManager()
    {
        computer = null;
        // The handler is registered when the type is first used, so assemblies that fail normal
        // probing are then looked for next to this one.
        AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
    }

    public static void Init()
    {
        // Only the first successful call opens a Computer; later calls return at once.
        if (computer == null)
        {
            LibreHardwareMonitor.Hardware.Computer computer = new LibreHardwareMonitor.Hardware.Computer();
            computer.IsCpuEnabled = true;
            computer.IsGpuEnabled = true;
            computer.IsMotherboardEnabled = true;
            computer.IsStorageEnabled = true;
            computer.IsMemoryEnabled = true;
            computer.IsControllerEnabled = true;
            computer.IsNetworkEnabled = true;
            computer.Open();
            // The Computer is stored only after Open returns, so if Open throws the field stays
            // null and the next call tries again.
            MonitorManager.computer = computer;
        }
    }

    /// <summary>
    /// Each hardware of the list followed by its sub-hardware, depth first. The Super I/O chip, for
    /// one, is sub-hardware of the motherboard and never stands in the computer's own list.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<LibreHardwareMonitor.Hardware.IHardware> AllHardware(System.Collections.Generic.IEnumerable<LibreHardwareMonitor.Hardware.IHardware> hardware)
    {
        foreach (LibreHardwareMonitor.Hardware.IHardware current in hardware)
        {
            yield return current;
            // Recurses into each sub-hardware list, so nesting of any depth is flattened into one
            // sequence.
            foreach (LibreHardwareMonitor.Hardware.IHardware sub in AllHardware(current.SubHardware))
            {
                yield return sub;
            }
        }
    }
    
    /// <summary>
    /// Refreshes every hardware item, including sub-hardware. Unlike the readers it doesn't call
    /// Init, so before the first Init it does nothing.
    /// </summary>
    public static void Update()
    {
        LibreHardwareMonitor.Hardware.Computer computer = (LibreHardwareMonitor.Hardware.Computer)MonitorManager.computer;
        if (computer != null)
        {
            foreach (LibreHardwareMonitor.Hardware.IHardware current in AllHardware(computer.Hardware))
            {
                current.Update();
            }
        }
    }

    /// <summary>
    /// Calls Init, then refreshes hardware of one kind chosen by number: 1 motherboard, 2 Super
    /// I/O, 3 CPU, 4 memory, 5 Nvidia, AMD or Intel GPU, 6 storage, 7 network, 8 cooler, 9 embedded
    /// controller, 10 PSU, 11 battery. Any other number walks the tree and refreshes nothing.
    /// </summary>
    public static void SpecificUpdate(int componentId) 
    {
        Init();
        LibreHardwareMonitor.Hardware.Computer computer = (LibreHardwareMonitor.Hardware.Computer)MonitorManager.computer;
        if (computer != null)
        {
            foreach (LibreHardwareMonitor.Hardware.IHardware current in AllHardware(computer.Hardware))
            {
                // The id is tested for each item rather than once, so every id costs a full walk
                // of the tree.
                switch (componentId)
                {
                    case 1:
                        if (current.HardwareType == LibreHardwareMonitor.Hardware.HardwareType.Motherboard)
                        {
                            current.Update();
                        }
                        break;
                    case 2:
                        if (current.HardwareType == LibreHardwareMonitor.Hardware.HardwareType.SuperIO)
                        {
                            current.Update();
                        }
                        break;
                    case 3:
                        if (current.HardwareType == LibreHardwareMonitor.Hardware.HardwareType.Cpu)
                        {
                            current.Update();
                        }
                        break;
                    case 4:
                        if (current.HardwareType == LibreHardwareMonitor.Hardware.HardwareType.Memory)
                        {
                            current.Update();
                        }
                        break;
                    case 5:
                        if (current.HardwareType == LibreHardwareMonitor.Hardware.HardwareType.GpuNvidia 
                            || current.HardwareType == LibreHardwareMonitor.Hardware.HardwareType.GpuAmd 
                            || current.HardwareType == LibreHardwareMonitor.Hardware.HardwareType.GpuIntel)
                        {
                            current.Update();
                        }
                        break;
                    case 6:
                        if (current.HardwareType == LibreHardwareMonitor.Hardware.HardwareType.Storage)
                        {
                            current.Update();
                        }
                        break;
                    case 7:
                        if (current.HardwareType == LibreHardwareMonitor.Hardware.HardwareType.Network)
                        {
                            current.Update();
                        }
                        break;
                    case 8:
                        if (current.HardwareType == LibreHardwareMonitor.Hardware.HardwareType.Cooler)
                        {
                            current.Update();
                        }
                        break;
                    case 9:
                        if (current.HardwareType == LibreHardwareMonitor.Hardware.HardwareType.EmbeddedController)
                        {
                            current.Update();
                        }
                        break;
                    case 10:
                        if (current.HardwareType == LibreHardwareMonitor.Hardware.HardwareType.Psu)
                        {
                            current.Update();
                        }
                        break;
                    case 11:
                        if (current.HardwareType == LibreHardwareMonitor.Hardware.HardwareType.Battery)
                        {
                            current.Update();
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Returns the first temperature sensor, in tree order, on hardware of the given type whose
    /// name contains the fragment; a null fragment accepts any name. For example, Cpu with
    /// "Package" picks the first CPU temperature sensor with Package in its name. A matching sensor
    /// without a value returns -1 at once, and later sensors are not tried.
    /// </summary>
    private static double GetTemperatureForHardwareType(LibreHardwareMonitor.Hardware.HardwareType type, string sensorNamePartialMatch)
    {
        Init();
        LibreHardwareMonitor.Hardware.Computer computer = (LibreHardwareMonitor.Hardware.Computer)MonitorManager.computer;
        if (computer == null)
        {
            return -99.0;
        }
        foreach (LibreHardwareMonitor.Hardware.IHardware current in AllHardware(computer.Hardware))
        {
            if (current.HardwareType == type)
            {
                foreach (LibreHardwareMonitor.Hardware.ISensor sensor in current.Sensors)
                {
                    if (sensor.SensorType == LibreHardwareMonitor.Hardware.SensorType.Temperature)
                    {
                        if (sensorNamePartialMatch == null || sensor.Name.Contains(sensorNamePartialMatch))
                        {
                            // The float reading widens to double. The -1f sentinel equals the
                            // not-found result, so callers can't tell the two cases apart.
                            return sensor.Value.HasValue ? sensor.Value.Value : -1f;
                        }
                    }
                }
            }
        }
        return -1.0;
    }

    /// <summary>
    /// Runs the same search as the temperature helper but over Fan sensors, whose values the
    /// callers treat as RPM.
    /// </summary>
    private static double GetFanRpmForHardwareType(LibreHardwareMonitor.Hardware.HardwareType type, string sensorNamePartialMatch)
    {
        Init();
        LibreHardwareMonitor.Hardware.Computer computer = (LibreHardwareMonitor.Hardware.Computer)MonitorManager.computer;
        if (computer == null)
        {
            return -99.0;
        }
        foreach (LibreHardwareMonitor.Hardware.IHardware current in AllHardware(computer.Hardware))
        {
            if (current.HardwareType == type)
            {
                foreach (LibreHardwareMonitor.Hardware.ISensor sensor in current.Sensors)
                {
                    if (sensor.SensorType == LibreHardwareMonitor.Hardware.SensorType.Fan)
                    {
                        if (sensorNamePartialMatch == null || sensor.Name.Contains(sensorNamePartialMatch))
                        {
                            return sensor.Value.HasValue ? sensor.Value.Value : -1f;
                        }
                    }
                }
            }
        }
        return -1.0;
    }

    public static double GetCpuTemperature()
    {
        return GetTemperatureForHardwareType(LibreHardwareMonitor.Hardware.HardwareType.Cpu, "Package");
    }

    /// <summary>
    /// Tries Nvidia, then AMD, then Intel, moving on only when the result is -1; a -99 from the
    /// first call is returned as is.
    /// </summary>
    public static double GetGpuTemperature()
    {
        double result = GetTemperatureForHardwareType(LibreHardwareMonitor.Hardware.HardwareType.GpuNvidia, null);
        if (result == -1.0)
        {
            result = GetTemperatureForHardwareType(LibreHardwareMonitor.Hardware.HardwareType.GpuAmd, null);
            if (result == -1.0)
            {
                result = GetTemperatureForHardwareType(LibreHardwareMonitor.Hardware.HardwareType.GpuIntel, null);
            }
        }
        return result;
    }
    
    /// <summary>
    /// The motherboard itself seldom has sensors; its Super I/O chip is tried when it gives -1.
    /// </summary>
    public static double GetMotherboardTemperature()
    {
        double result = GetTemperatureForHardwareType(LibreHardwareMonitor.Hardware.HardwareType.Motherboard, null);
        if (result == -1.0)
        {
            result = GetTemperatureForHardwareType(LibreHardwareMonitor.Hardware.HardwareType.SuperIO, null);
        }
        return result;
    }

    /// <summary>
    /// Accepts any sensor name, so with several drives only the first storage temperature in tree
    /// order is reported.
    /// </summary>
    public static double GetStorageTemperature()
    {
        return GetTemperatureForHardwareType(LibreHardwareMonitor.Hardware.HardwareType.Storage, null);
    }

    /// <summary>
    /// Returns the CPU's own "Core Average" sensor if one exists, otherwise the mean of the
    /// per-core readings. Only the top-level hardware list is searched, not sub-hardware. Example:
    /// Core #1 at 50, Core #2 at 60 and Core #3 at 70 give (50+60+70)/3 = 60, while "Core Max" and
    /// "Core #1 Distance" are skipped.
    /// </summary>
    public static double GetAverageCpuCoreTemperature()
    {
        Init();
        LibreHardwareMonitor.Hardware.Computer computer = (LibreHardwareMonitor.Hardware.Computer)MonitorManager.computer;
        if (computer == null)
        {
            // Unlike the shared helpers, a missing Computer gives -1 here, not -99.
            return -1.0;
        }

        // Prefer a dedicated "Core Average" sensor if exposed by the CPU hardware
        foreach (LibreHardwareMonitor.Hardware.IHardware hardware in computer.Hardware)
        {
            if (hardware.HardwareType != LibreHardwareMonitor.Hardware.HardwareType.Cpu)
            {
                continue;
            }
            foreach (LibreHardwareMonitor.Hardware.ISensor sensor in hardware.Sensors)
            {
                if (sensor.SensorType == LibreHardwareMonitor.Hardware.SensorType.Temperature)
                {
                    // A "Core Average" sensor with no value is passed over, and the computed mean
                    // is used instead.
                    if (sensor.Name.Contains("Core Average") && sensor.Value.HasValue)
                    {
                        return sensor.Value.Value;
                    }
                }
            }
        }

        double sum = 0.0;
        int count = 0;
        foreach (LibreHardwareMonitor.Hardware.IHardware hardware in computer.Hardware)
        {
            if (hardware.HardwareType != LibreHardwareMonitor.Hardware.HardwareType.Cpu)
            {
                continue;
            }
            foreach (LibreHardwareMonitor.Hardware.ISensor sensor in hardware.Sensors)
            {
                if (sensor.SensorType != LibreHardwareMonitor.Hardware.SensorType.Temperature)
                {
                    continue;
                }
                if (!sensor.Value.HasValue)
                {
                    continue;
                }
                string name = sensor.Name;
                // Exclude aggregate and debug-ish names
                if (name.Contains("Average") || name.Contains("Max") || name.Contains("Distance"))
                {
                    continue;
                }
                // Include only per-core temperature sensors
                if (!name.StartsWith("CPU Core #") && !name.StartsWith("Core #"))
                {
                    continue;
                }

                sum += sensor.Value.Value;
                count++;
            }
        }

        // When no per-core sensor was counted, -1 is returned instead of dividing by zero.
        return count > 0 ? (sum / count) : -1.0;
    }

    /// <summary>
    /// Uses the same two-stage search as the average: a "Core Max" sensor with a value comes first,
    /// else the highest per-core reading. Example: cores at 55, 72 and 64 give 72.
    /// </summary>
    public static double GetMaxCpuCoreTemperature()
    {
        Init();
        LibreHardwareMonitor.Hardware.Computer computer = (LibreHardwareMonitor.Hardware.Computer)MonitorManager.computer;
        if (computer == null)
        {
            return -1.0;
        }

        // Prefer a dedicated "Core Max" sensor if exposed by the CPU hardware
        foreach (LibreHardwareMonitor.Hardware.IHardware hardware in computer.Hardware)
        {
            if (hardware.HardwareType != LibreHardwareMonitor.Hardware.HardwareType.Cpu)
            {
                continue;
            }
            foreach (LibreHardwareMonitor.Hardware.ISensor sensor in hardware.Sensors)
            {
                if (sensor.SensorType == LibreHardwareMonitor.Hardware.SensorType.Temperature)
                {
                    if (sensor.Name.Contains("Core Max") && sensor.Value.HasValue)
                    {
                        return sensor.Value.Value;
                    }
                }
            }
        }

        // Starting at -1 makes -1 the result when no core sensor qualifies, and readings at or
        // below -1 are never chosen.
        double maxTemp = -1.0;
        foreach (LibreHardwareMonitor.Hardware.IHardware hardware in computer.Hardware)
        {
            if (hardware.HardwareType != LibreHardwareMonitor.Hardware.HardwareType.Cpu)
            {
                continue;
            }
            foreach (LibreHardwareMonitor.Hardware.ISensor sensor in hardware.Sensors)
            {
                if (sensor.SensorType != LibreHardwareMonitor.Hardware.SensorType.Temperature)
                {
                    continue;
                }
                if (!sensor.Value.HasValue)
                {
                    continue;
                }
                string name = sensor.Name;
                // Exclude aggregate and debug-ish names
                if (name.Contains("Average") || name.Contains("Max") || name.Contains("Distance"))
                {
                    continue;
                }
                // Include only per-core temperature sensors
                if (!name.StartsWith("CPU Core #") && !name.StartsWith("Core #"))
                {
                    continue;
                }

                if (sensor.Value.Value > maxTemp)
                {
                    maxTemp = sensor.Value.Value;
                }
            }
        }
        return maxTemp;
    }

    /// <summary>
    /// CPU hardware seldom has fan sensors; when it gives -1, the Super I/O chip's first fan whose
    /// name contains "CPU" is tried.
    /// </summary>
    public static double GetCpuFanRpmInternal()
    {
        double result = GetFanRpmForHardwareType(LibreHardwareMonitor.Hardware.HardwareType.Cpu, null);
        if (result == -1.0)
        {
            result = GetFanRpmForHardwareType(LibreHardwareMonitor.Hardware.HardwareType.SuperIO, "CPU");
        }
        return result;
    }

    /// <summary>
    /// Tries Nvidia GPUs, then AMD only when the first gives -1; Intel GPUs are not searched.
    /// </summary>
    public static double GetGpuFanRpmInternal()
    {
        double result = GetFanRpmForHardwareType(LibreHardwareMonitor.Hardware.HardwareType.GpuNvidia, null);
        if (result == -1.0)
        {
            result = GetFanRpmForHardwareType(LibreHardwareMonitor.Hardware.HardwareType.GpuAmd, null);
        }
        return result;
    }
    
    /// <summary>
    /// Finds a sensor by a key made of hardware name, sensor type and sensor name joined by " - ",
    /// for example "HW - Fan - Fan #2". The match is exact and case-sensitive, and the first hit in
    /// tree order wins. It returns -99 for a missing Computer or a null key, and -1 for no match or
    /// no value.
    /// </summary>
    public static double GetSpecificSensorValueInternal(string fullSensorNameManaged)
    {
        Init();
        LibreHardwareMonitor.Hardware.Computer computer = (LibreHardwareMonitor.Hardware.Computer)MonitorManager.computer;
        if (computer != null && fullSensorNameManaged != null)
        {
            foreach (LibreHardwareMonitor.Hardware.IHardware current in AllHardware(computer.Hardware))
            {
                foreach (LibreHardwareMonitor.Hardware.ISensor sensor in current.Sensors)
                {
                    // SensorType.ToString gives the enum member name, such as Temperature or Fan,
                    // which is what the key must spell.
                    if (string.Format("{0} - {1} - {2}", current.Name, sensor.SensorType.ToString(), sensor.Name).Equals(fullSensorNameManaged))
                    {
                        return sensor.Value.HasValue ? sensor.Value.Value : -1f;
                    }
                }
            }
            return -1.0;
        }
        return -99.0; 
    }
}
