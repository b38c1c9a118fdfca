using System.Net.Http.Json;
using System.Text.Json;
using CALTAZO.Models;

namespace CALTAZO.Services;

/// <summary>
/// The PRO supplier catalogue, read over HTTP from the server named by the preference
/// "Catalogue_Url": version.txt, catalogue.json (products) and fabricants.json (suppliers).
/// An update keeps a copy of the catalogue in the app data folder and records its version.
/// </summary>
public class FabricantService
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };
    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };

    private static string LocalCatalogPath => Path.Combine(FileSystem.AppDataDirectory, "catalogue.json");

    private static Uri Url(string fichier)
    {
        var baseUrl = Preferences.Get("Catalogue_Url", "https://catalogue.example/");
        return new Uri(new Uri(baseUrl.EndsWith('/') ? baseUrl : baseUrl + "/"), fichier);
    }

    private static async Task<string> GetServerVersionAsync() => (await Http.GetStringAsync(Url("version.txt"))).Trim();

    public async Task<bool> IsUpdateAvailableAsync() =>
        await GetServerVersionAsync() != Preferences.Get("Catalogue_Version", string.Empty);

    public async Task PerformUpdate()
    {
        var version = await GetServerVersionAsync();
        var catalogue = await Http.GetStringAsync(Url("catalogue.json"));
        await File.WriteAllTextAsync(LocalCatalogPath, catalogue);
        Preferences.Set("Catalogue_Version", version);
    }

    public async Task<List<Arome>> GetCloudCatalogAsync()
    {
        if (File.Exists(LocalCatalogPath))
            return JsonSerializer.Deserialize<List<Arome>>(await File.ReadAllTextAsync(LocalCatalogPath), Json) ?? [];
        return await Http.GetFromJsonAsync<List<Arome>>(Url("catalogue.json"), Json) ?? [];
    }

    public async Task<List<Fabricant>> GetCloudFabricantsAsync() =>
        await Http.GetFromJsonAsync<List<Fabricant>>(Url("fabricants.json"), Json) ?? [];
}
