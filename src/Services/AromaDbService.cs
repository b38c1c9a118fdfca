using CALTAZO.Models;
using SQLite;

namespace CALTAZO.Services;

/// <summary>
/// The laboratory's local SQLite database, in the app data folder. Every call opens it first.
/// </summary>
public class AromaDbService
{
    private SQLiteAsyncConnection? _db;

    public static string DatabasePath => Path.Combine(FileSystem.AppDataDirectory, "caltazo.db3");

    public async Task Init()
    {
        if (_db != null) return;
        var db = new SQLiteAsyncConnection(DatabasePath);
        await db.CreateTableAsync<Arome>();
        await db.CreateTableAsync<Fabricant>();
        await db.CreateTableAsync<Recette>();
        await db.CreateTableAsync<LigneRecette>();
        await db.CreateTableAsync<Utilisateur>();
        _db = db;
    }

    private async Task<SQLiteAsyncConnection> Db()
    {
        await Init();
        return _db!;
    }

    private async Task<int> SaveAsync<T>(T item, int id) where T : new()
    {
        var db = await Db();
        return id != 0 ? await db.UpdateAsync(item) : await db.InsertAsync(item);
    }

    // --- Arômes ---
    public async Task<List<Arome>> GetAromesAsync() => await (await Db()).Table<Arome>().ToListAsync();
    public Task<int> SaveAromeAsync(Arome arome) => SaveAsync(arome, arome.Id);
    public async Task<int> DeleteAromeAsync(Arome arome) => await (await Db()).DeleteAsync(arome);

    // --- Fabricants ---
    public async Task<List<Fabricant>> GetFabricantsAsync() => await (await Db()).Table<Fabricant>().ToListAsync();
    public Task<int> SaveFabricantAsync(Fabricant fabricant) => SaveAsync(fabricant, fabricant.Id);

    /// <summary>Adds the catalogue's suppliers whose name the local table does not hold yet.</summary>
    public async Task SyncFabricantsFromCloud(List<Fabricant> cloudFabricants)
    {
        var noms = (await GetFabricantsAsync()).Select(f => f.Nom).ToHashSet();
        foreach (var fab in cloudFabricants.Where(f => !string.IsNullOrWhiteSpace(f.Nom)))
        {
            if (noms.Add(fab.Nom))
                await (await Db()).InsertAsync(new Fabricant { Nom = fab.Nom });
        }
    }

    // --- Recettes ---
    public async Task<List<Recette>> GetRecettesAsync() => await (await Db()).Table<Recette>().ToListAsync();
    public Task<int> SaveRecetteAsync(Recette recette) => SaveAsync(recette, recette.Id);
    public async Task<List<LigneRecette>> GetLignesRecetteAsync(int recetteId) =>
        await (await Db()).Table<LigneRecette>().Where(l => l.RecetteId == recetteId).ToListAsync();
    public Task<int> SaveLigneRecetteAsync(LigneRecette ligne) => SaveAsync(ligne, ligne.Id);
    public async Task<int> DeleteLigneRecetteAsync(LigneRecette ligne) => await (await Db()).DeleteAsync(ligne);

    // --- Utilisateurs ---
    public async Task<int> GetUserCountAsync() => await (await Db()).Table<Utilisateur>().CountAsync();
    public async Task<List<Utilisateur>> GetUsersAsync() => await (await Db()).Table<Utilisateur>().ToListAsync();
    public Task<int> SaveUserAsync(Utilisateur user) => SaveAsync(user, user.Id);
    public async Task<int> DeleteUserAsync(Utilisateur user) => await (await Db()).DeleteAsync(user);

    public async Task<Utilisateur?> LoginAsync(string? nom, string? motDePasse) =>
        await (await Db()).Table<Utilisateur>().Where(u => u.Nom == nom && u.MotDePasse == motDePasse).FirstOrDefaultAsync();
}
