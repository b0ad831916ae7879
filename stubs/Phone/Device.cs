// Stand-ins for what the phone's operating system gives the app: Preferences kept in a file of the app
// data folder, that folder (setting PHONE_DATA), an Android device, a browser that prints OPEN <url>,
// the last known location (setting PHONE_LOCATION, "latitude,longitude"; none when unset), reverse
// geocoding to the nearest place of places.json, and Android's named font sizes.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Storage;

namespace Phone;

static class Device
{
    public static void Install(string dataDirectory, Action<string> print)
    {
        Directory.CreateDirectory(dataDirectory);
        Set(typeof(Preferences), "SetDefault", new PhonePreferences(Path.Combine(dataDirectory, "preferences.json")));
        Set(typeof(FileSystem), "SetCurrent", new PhoneFileSystem(dataDirectory));
        Set(typeof(DeviceInfo), "SetCurrent", new PhoneDeviceInfo());
        Set(typeof(Launcher), "SetDefault", new PhoneLauncher(print));
        Set(typeof(Geolocation), "SetDefault", new PhoneGeolocation());
        Set(typeof(Geocoding), "SetCurrent", new PhoneGeocoding());
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new PhoneFontSizes());
    }

    static void Set(Type api, string method, object implementation) =>
        api.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, [implementation]);
}

sealed class PhonePreferences(string file) : IPreferences
{
    readonly Dictionary<string, string> _values = File.Exists(file)
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
        : new Dictionary<string, string>();

    static string Name(string key, string sharedName) => sharedName == null ? key : $"{sharedName}/{key}";

    public bool ContainsKey(string key, string sharedName = null) => _values.ContainsKey(Name(key, sharedName));

    public void Remove(string key, string sharedName = null)
    {
        _values.Remove(Name(key, sharedName));
        Save();
    }

    public void Clear(string sharedName = null)
    {
        foreach (var key in _values.Keys.Where(k => sharedName == null ? !k.Contains('/') : k.StartsWith(sharedName + "/")).ToList())
            _values.Remove(key);
        Save();
    }

    public void Set<T>(string key, T value, string sharedName = null)
    {
        if (value == null)
            _values.Remove(Name(key, sharedName));
        else
            _values[Name(key, sharedName)] = Convert.ToString(value, CultureInfo.InvariantCulture);
        Save();
    }

    public T Get<T>(string key, T defaultValue, string sharedName = null) =>
        _values.TryGetValue(Name(key, sharedName), out var value)
            ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture)
            : defaultValue;

    void Save() => File.WriteAllText(file, JsonSerializer.Serialize(_values));
}

sealed class PhoneFileSystem(string dataDirectory) : IFileSystem
{
    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(dataDirectory, "cache")).FullName;
    public string AppDataDirectory => dataDirectory;
    /// <summary>
    /// Package files are read from the running program's folder, whereas Android reads them from
    /// the app package's assets.
    /// </summary>
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

sealed class PhoneDeviceInfo : IDeviceInfo
{
    public string Model => "Stand-in";
    public string Manufacturer => "Stand-in";
    public string Name => "Stand-in phone";
    public string VersionString => "14";
    public Version Version => new Version(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;
}

sealed class PhoneLauncher(Action<string> print) : ILauncher
{
    /// <summary>
    /// Every URI counts as openable here; the real launcher asks whether an app can handle it.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri)
    {
        print($"OPEN {uri}");
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request) => OpenAsync(new Uri(request.File.FullPath));

    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}

sealed class PhoneGeolocation : IGeolocation
{
    public Task<Location> GetLastKnownLocationAsync()
    {
        var setting = Environment.GetEnvironmentVariable("PHONE_LOCATION");
        if (string.IsNullOrWhiteSpace(setting))
            return Task.FromResult<Location>(null);
        var parts = setting.Split(',');
        return Task.FromResult(new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// The request and cancellation token are ignored and the same setting is read, whereas the
    /// real service asks for a fresh fix.
    /// </summary>
    public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => GetLastKnownLocationAsync();

    public bool IsListeningForeground => false;
    public bool IsEnabled => true;
    public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged { add { } remove { } }
    public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed { add { } remove { } }
    /// <summary>
    /// Listening never starts and both events drop their handlers, so LocationChanged is never
    /// raised, unlike with the real service.
    /// </summary>
    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);
    public void StopListeningForeground() { }
}

sealed class PhoneGeocoding : IGeocoding
{
    static readonly List<Placemark> Places = JsonSerializer.Deserialize<List<Placemark>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "places.json")));

    public Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
    {
        var here = new Location(latitude, longitude);
        return Task.FromResult<IEnumerable<Placemark>>(Places.OrderBy(p => Location.CalculateDistance(here, p.Location, DistanceUnits.Kilometers)).Take(1).ToList());
    }

    /// <summary>
    /// Forward geocoding here only matches places whose locality appears in the address, with no
    /// geocoder behind it.
    /// </summary>
    public Task<IEnumerable<Location>> GetLocationsAsync(string address) =>
        Task.FromResult<IEnumerable<Location>>(Places.Where(p => address.Contains(p.Locality, StringComparison.OrdinalIgnoreCase)).Select(p => p.Location).ToList());
}

sealed class PhoneFontSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small => 14,
        NamedSize.Medium => 17,
        NamedSize.Large => 22,
        NamedSize.Body => 16,
        NamedSize.Header => 96,
        NamedSize.Title => 24,
        NamedSize.Subtitle => 16,
        NamedSize.Caption => 12,
        _ => 14
    };
}
