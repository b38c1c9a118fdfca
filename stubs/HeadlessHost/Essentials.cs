// Stand-in for the MAUI platform: the device services that Essentials reads from the phone
// (preferences, app data folder, device identity), kept in the data folder given at start.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace HeadlessHost;

public sealed class HeadlessEssentials : IPreferences, IFileSystem, IDeviceInfo
{
    private readonly object _lock = new();
    private Dictionary<string, string> _values = new();

    public string DataDirectory { get; private set; } = "";
    private string PreferencesPath => Path.Combine(DataDirectory, "preferences.json");

    /// <summary>Points every service at a data folder, reading the preferences kept there.</summary>
    public void UseDataDirectory(string directory)
    {
        Directory.CreateDirectory(directory);
        lock (_lock)
        {
            DataDirectory = Path.GetFullPath(directory);
            _values = File.Exists(PreferencesPath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(PreferencesPath)) ?? new()
                : new();
        }
    }

    /// <summary>Plugs this object in where Essentials looks for the platform's implementations.</summary>
    public void Install()
    {
        static void Call(Type type, string method, object implementation) =>
            type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [implementation]);
        Call(typeof(Preferences), "SetDefault", this);
        Call(typeof(FileSystem), "SetCurrent", this);
        Call(typeof(DeviceInfo), "SetCurrent", this);
    }

    private static string Key(string key, string? sharedName) => sharedName == null ? key : sharedName + "/" + key;

    private void Save() => File.WriteAllText(PreferencesPath, JsonSerializer.Serialize(_values));

    // IPreferences
    public bool ContainsKey(string key, string? sharedName = null)
    {
        lock (_lock) return _values.ContainsKey(Key(key, sharedName));
    }

    public void Remove(string key, string? sharedName = null)
    {
        lock (_lock) { _values.Remove(Key(key, sharedName)); Save(); }
    }

    public void Clear(string? sharedName = null)
    {
        lock (_lock)
        {
            foreach (var k in _values.Keys.Where(k => sharedName == null ? !k.Contains('/') : k.StartsWith(sharedName + "/")).ToList())
                _values.Remove(k);
            Save();
        }
    }

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        lock (_lock)
        {
            // Any value is stored here as its invariant-culture text, whereas MAUI's preferences
            // throw NotSupportedException for types outside their supported set.
            if (value == null) _values.Remove(Key(key, sharedName));
            else _values[Key(key, sharedName)] = Convert.ToString(value, CultureInfo.InvariantCulture)!;
            Save();
        }
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        lock (_lock)
        {
            if (!_values.TryGetValue(Key(key, sharedName), out var text)) return defaultValue;
            return (T)Convert.ChangeType(text, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }
    }

    // IFileSystem
    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(DataDirectory, "cache")).FullName;
    public string AppDataDirectory => DataDirectory;
    /// <summary>
    /// Package files are read from the host program's own folder, standing in for the files MAUI
    /// bundles inside the app package.
    /// </summary>
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));

    // IDeviceInfo
    public string Model => "Headless";
    /// <summary>
    /// Device identity is fixed here or taken from the host machine and OS, unlike MAUI, which
    /// reports the phone's own hardware.
    /// </summary>
    public string Manufacturer => "HeadlessHost";
    public string Name => Environment.MachineName;
    public string VersionString => Environment.OSVersion.VersionString;
    public Version Version => Environment.OSVersion.Version;
    public DevicePlatform Platform => DevicePlatform.Create("Headless");
    public DeviceIdiom Idiom => DeviceIdiom.Desktop;
    public DeviceType DeviceType => DeviceType.Virtual;
}
