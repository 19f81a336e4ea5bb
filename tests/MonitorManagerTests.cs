/*
 * Tests MonitorManager against a semicolon-separated sensor file, with each test asserting which
 * reading each getter picks and when readings change. The static constructor writes the baseline
 * file and sets LHM_SENSORS before any test runs. Each test then calls Refresh, or Write followed
 * by an update call, so MonitorManager reads the rewritten file. Because the file is shared, every
 * test starts from Refresh so an earlier test's changes don't leak into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

/// <summary>
/// One test a job, through MonitorManager and the sensor file stand-in. MonitorManager opens one
/// computer per process, so every test shares one sensor file, set before the first call, and
/// changes readings by rewriting it and updating.
/// </summary>
public class MonitorManagerTests
{
    /// <summary>
    /// Each key must equal the first four fields of a Baseline entry exactly, because Write looks
    /// changes up by that text; a key with no Baseline match changes nothing.
    /// </summary>
    private const string Package = "Cpu;CPU X;Temperature;CPU Package";
    private const string CoreAverage = "Cpu;CPU X;Temperature;Core Average";
    private const string CoreMax = "Cpu;CPU X;Temperature;Core Max";
    private const string NvidiaTemperature = "GpuNvidia;Nvidia GPU;Temperature;GPU Core";
    private const string AmdTemperature = "GpuAmd;AMD GPU;Temperature;GPU Core";
    private const string IntelTemperature = "GpuIntel;Intel GPU;Temperature;GPU Core";
    private const string NvidiaFan = "GpuNvidia;Nvidia GPU;Fan;GPU Fan";
    private const string AmdFan = "GpuAmd;AMD GPU;Fan;GPU Fan";
    private const string CpuFan = "Cpu;CPU X;Fan;CPU Fan";
    private const string BoardTemperature = "Motherboard;Board;Temperature;System";
    private const string SuperIOTemperature = "SuperIO;Chip;Temperature;Auxiliary";

    /// <summary>
    /// The file lives beside the test assembly, so runs in other directories all find it at the
    /// same path.
    /// </summary>
    private static readonly string SensorFile = Path.Combine(AppContext.BaseDirectory, "sensors.txt");

    /// <summary>
    /// Each sensor of the file with its usual reading, in file order.
    /// </summary>
    private static readonly (string Sensor, string Reading)[] Baseline =
    {
        ("Cpu;CPU X;Temperature;Core #1", "50"),
        ("Cpu;CPU X;Temperature;CPU Core #2", "54"),
        ("Cpu;CPU X;Temperature;Core #3 Distance", "90"),
        (CoreMax, "60"),
        (CoreAverage, "55"),
        (Package, "70"),
        (CpuFan, "1200"),
        (NvidiaTemperature, "65"),
        (NvidiaFan, "1500"),
        (AmdTemperature, "62"),
        (AmdFan, "1400"),
        (IntelTemperature, "58"),
        ("GpuIntel;Intel GPU;Fan;GPU Fan", "1300"),
        ("Motherboard;Board;Fan;System Fan", "900"),
        (BoardTemperature, "35"),
        ("Motherboard;Board;Temperature;Chipset", "45"),
        (SuperIOTemperature, "40"),
        ("SuperIO;Chip;Fan;Fan #1", "800"),
        ("SuperIO;Chip;Fan;CPU Fan", "1100"),
        ("Storage;Drive;Temperature;Composite", "38.5"),
        ("Storage;Drive;Temperature;Sensor 2", "41"),
    };

    /// <summary>
    /// Writing the file before setting the variable means the file already exists when
    /// MonitorManager first opens the computer.
    /// </summary>
    static MonitorManagerTests()
    {
        Write();
        Environment.SetEnvironmentVariable("LHM_SENSORS", SensorFile);
    }

    /// <summary>
    /// Writes the baseline file with the given sensors' readings changed; an empty reading is none.
    /// </summary>
    private static void Write(params (string Sensor, string Reading)[] changes)
    {
        Dictionary<string, string> readings = new Dictionary<string, string>();
        // When one sensor appears twice in the changes, the later reading wins.
        foreach ((string sensor, string reading) in changes)
        {
            readings[sensor] = reading;
        }
        List<string> lines = new List<string>();
        foreach ((string sensor, string reading) in Baseline)
        {
            // A changed reading of "" leaves the fifth field empty, which the parser reads as no
            // reading, i.e. null.
            lines.Add(sensor + ";" + (readings.TryGetValue(sensor, out string changed) ? changed : reading));
        }
        File.WriteAllLines(SensorFile, lines);
    }

    /// <summary>
    /// Writes the file and updates all hardware, so every reading is the file's.
    /// </summary>
    private static void Refresh(params (string Sensor, string Reading)[] changes)
    {
        Write(changes);
        // Init comes before Update so that whichever test runs first has an opened computer to
        // update.
        MonitorManager.Init();
        MonitorManager.Update();
    }

    [Fact]
    public void UpdateReadsChangedReadingsOnlyWhenCalled()
    {
        Refresh();
        Assert.Equal(70, MonitorManager.GetCpuTemperature());
        Assert.Equal(40, MonitorManager.GetSpecificSensorValueInternal("Chip - Temperature - Auxiliary"));
        Write((Package, "80"), (SuperIOTemperature, "44"));
        // Rewriting the file alone leaves the last read value of 70 in place.
        Assert.Equal(70, MonitorManager.GetCpuTemperature());
        MonitorManager.Update();
        Assert.Equal(80, MonitorManager.GetCpuTemperature());
        // The Auxiliary sensor sits on the Super I/O chip below the board, so Update must reach
        // sub-hardware too.
        Assert.Equal(44, MonitorManager.GetSpecificSensorValueInternal("Chip - Temperature - Auxiliary"));
    }

    [Fact]
    public void SpecificUpdateRefreshesOnlyTheNamedKind()
    {
        Refresh();
        Write((Package, "80"), (NvidiaTemperature, ""), (AmdTemperature, "72"), (SuperIOTemperature, "44"));
        // These codes are not HardwareType values: 3 refreshes the CPU, while the enum's 3 is
        // Memory.
        MonitorManager.SpecificUpdate(3);
        Assert.Equal(80, MonitorManager.GetCpuTemperature());
        Assert.Equal(65, MonitorManager.GetGpuTemperature());
        MonitorManager.SpecificUpdate(2);
        Assert.Equal(44, MonitorManager.GetSpecificSensorValueInternal("Chip - Temperature - Auxiliary"));
        MonitorManager.SpecificUpdate(0);
        MonitorManager.SpecificUpdate(12);
        // Codes 0 and 12 leave both GPUs unread, so the GPU temperature is still the old Nvidia
        // 65.
        Assert.Equal(65, MonitorManager.GetGpuTemperature());
        MonitorManager.SpecificUpdate(5);
        // Seeing 72 means code 5 refreshed both GPU makers: Nvidia's blank reading must be read
        // before the AMD fallback applies.
        Assert.Equal(72, MonitorManager.GetGpuTemperature());
    }

    [Fact]
    public void CpuTemperatureIsThePackageSensorOnly()
    {
        Refresh();
        Assert.Equal(70, MonitorManager.GetCpuTemperature());
        Refresh((Package, ""));
        // With no package reading, the result is -1 even though Core Max and Core Average still
        // read 60 and 55.
        Assert.Equal(-1, MonitorManager.GetCpuTemperature());
    }

    [Fact]
    public void GpuTemperatureFallsBackFromNvidiaToAmdToIntel()
    {
        Refresh();
        Assert.Equal(65, MonitorManager.GetGpuTemperature());
        Refresh((NvidiaTemperature, ""));
        Assert.Equal(62, MonitorManager.GetGpuTemperature());
        Refresh((NvidiaTemperature, ""), (AmdTemperature, ""));
        Assert.Equal(58, MonitorManager.GetGpuTemperature());
        Refresh((NvidiaTemperature, ""), (AmdTemperature, ""), (IntelTemperature, ""));
        Assert.Equal(-1, MonitorManager.GetGpuTemperature());
    }

    [Fact]
    public void MotherboardAndStorageGiveTheirFirstTemperatureSensor()
    {
        Refresh();
        Assert.Equal(35, MonitorManager.GetMotherboardTemperature());
        // 38.5 is Composite, the first storage sensor, not Sensor 2 at 41.
        Assert.Equal(38.5, MonitorManager.GetStorageTemperature());
        Refresh((BoardTemperature, ""));
        // With System blank, the expected 40 comes from the Super I/O Auxiliary sensor, not the
        // board's own Chipset sensor at 45.
        Assert.Equal(40, MonitorManager.GetMotherboardTemperature());
    }

    [Fact]
    public void AverageCoreTemperaturePrefersCoreAverageElseMeansTheCores()
    {
        Refresh();
        Assert.Equal(55, MonitorManager.GetAverageCpuCoreTemperature());
        Refresh((CoreAverage, ""));
        // (50 + 54) / 2 = 52: Core #1 and CPU Core #2 count, but Core #3 Distance at 90 does not,
        // or the mean would be about 64.7.
        Assert.Equal(52, MonitorManager.GetAverageCpuCoreTemperature());
    }

    [Fact]
    public void MaxCoreTemperaturePrefersCoreMaxElseTakesTheHighestCore()
    {
        Refresh();
        Assert.Equal(60, MonitorManager.GetMaxCpuCoreTemperature());
        Refresh((CoreMax, ""));
        // 54 is the highest of Core #1 and CPU Core #2; the Distance sensor's 90 is again left
        // out.
        Assert.Equal(54, MonitorManager.GetMaxCpuCoreTemperature());
    }

    [Fact]
    public void FanSpeedsComeFromTheFirstFanAndTheGpuTriesNvidiaThenAmdOnly()
    {
        Refresh();
        Assert.Equal(1200, MonitorManager.GetCpuFanRpmInternal());
        Assert.Equal(1500, MonitorManager.GetGpuFanRpmInternal());
        Refresh((CpuFan, ""));
        // 1100 is the Super I/O CPU Fan, not Fan #1 at 800 or the board's System Fan at 900.
        Assert.Equal(1100, MonitorManager.GetCpuFanRpmInternal());
        Refresh((NvidiaFan, ""));
        Assert.Equal(1400, MonitorManager.GetGpuFanRpmInternal());
        Refresh((NvidiaFan, ""), (AmdFan, ""));
        // The Intel GPU fan at 1300 is never tried, so the result is -1.
        Assert.Equal(-1, MonitorManager.GetGpuFanRpmInternal());
    }

    [Fact]
    public void SpecificSensorNeedsTheExactFullName()
    {
        Refresh();
        Assert.Equal(1400, MonitorManager.GetSpecificSensorValueInternal("AMD GPU - Fan - GPU Fan"));
        // Names have the form hardware name, sensor kind and sensor name joined by " - ", and
        // matching is case-sensitive: an unknown name gives -1 and null gives -99.
        Assert.Equal(-1, MonitorManager.GetSpecificSensorValueInternal("amd gpu - Fan - GPU Fan"));
        Assert.Equal(-99, MonitorManager.GetSpecificSensorValueInternal(null));
    }
}
