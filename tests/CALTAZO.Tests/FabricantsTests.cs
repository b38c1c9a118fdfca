/*
 * Runs the catalogue page against a real HTTP server. Each test instance writes a catalogue folder
 * with a version, suppliers and products into a temp directory. It serves that folder with
 * FolderServer on a free loopback port and starts the app pointed at that address. Open seeds one
 * aroma already held, pushes a FabricantsPage and waits for its cloud list. The tests then check
 * the product list, the supplier filters, the detail popup, adding to stock and the update flow,
 * including what happens once the server is disposed.
 */
using System.Net;
using System.Net.Sockets;
using CALTAZO.Models;
using CALTAZO.Services;
using CatalogueServer;

namespace CALTAZO.Tests;

public class FabricantsTests
{
    /// <summary>
    /// xUnit builds one instance per test, so each test gets its own folder, and rewriting
    /// catalogue.json stays local to that test.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("catalogue-").FullName;
    /// <summary>
    /// The port is chosen once per instance and reused when the update test starts a second server.
    /// </summary>
    private readonly int _port = FreePort();

    public FabricantsTests()
    {
        File.WriteAllText(Path.Combine(_folder, "version.txt"), "v2\n");
        // Suppliers are written in this order. The update test expects them stored in the same
        // order.
        File.WriteAllText(Path.Combine(_folder, "fabricants.json"), """[{ "Nom": "BioAroma" }, { "Nom": "PhytoScience" }, { "Nom": "Distillerie du Sud" }]""");
        File.WriteAllText(Path.Combine(_folder, "catalogue.json"), """
            [
              { "Reference": "BA-LAV-01", "Nom": "Lavande fine", "NomLatin": "Lavandula angustifolia", "Fabricant": "BioAroma", "Prix": 85 },
              { "Reference": "BA-CIT-02", "Nom": "Citron", "NomLatin": "Citrus limon", "Fabricant": "BioAroma", "Description": "Zeste frais.", "Dosage": "3-8 %", "Prix": 42.5, "Densite": 0.851 },
              { "Reference": "PS-MEN-10", "Nom": "Menthe poivrée", "NomLatin": "Mentha piperita", "Fabricant": "PhytoScience", "Prix": 60 },
              { "Reference": "DS-VAN-05", "Nom": "Vanille bourbon", "NomLatin": "Vanilla planifolia", "Fabricant": "Distillerie du Sud", "Prix": 310 }
            ]
            """);
    }

    private static int FreePort()
    {
        // Port 0 lets the OS pick a free port. It is read and then released so that FolderServer
        // can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Starts the app on the catalogue server and pushes the page, as the PRO tile would.</summary>
    private async Task<(AppSession, FabricantsPage)> Open()
    {
        // The seeded aroma shares only the reference BA-LAV-01 with "Lavande fine", not its name.
        // The "held" mark on that row therefore comes from the reference.
        var app = await AppSession.StartAsync(db => db.SaveAromeAsync(new Arome { Nom = "Ma lavande", Reference = "BA-LAV-01" }),
            $"http://127.0.0.1:{_port}/");
        var page = await app.Ui(() =>
        {
            var page = new FabricantsPage();
            // The push is not awaited inside the UI callback. The Until below covers its
            // completion.
            _ = app.Page.Navigation.PushAsync(page);
            return page;
        });
        // Waits until the page is on top and its cloud list is visible.
        await app.Until(() => app.Page == page && page.FindByName<CollectionView>("CloudList").IsVisible);
        return (app, page);
    }

    private static CollectionView Cloud(FabricantsPage page) => page.FindByName<CollectionView>("CloudList");
    private static List<string> Products(AppSession app, FabricantsPage page) =>
        app.Rows(Cloud(page)).Select(r => ((Arome)r.BindingContext).Nom).ToList();
    private static string RowButton(AppSession app, FabricantsPage page, string nom) =>
        app.Find<Button>(_ => true, app.Row(Cloud(page), nom)).Text;
    /// <summary>
    /// Matches by prefix, so a toast with trailing detail still matches.
    /// </summary>
    private static async Task Toast(AppSession app, FabricantsPage page, string text) =>
        await app.Until(() => page.FindByName<Border>("ToastBar").IsVisible && page.FindByName<Label>("ToastText").Text.StartsWith(text));

    [Fact]
    public async Task Opening_LoadsTheCatalogue_MarksHeldProducts_TicksEverySupplier_ShowsTheUpdateBanner_OrTheErrorAndAnEmptyListOffline()
    {
        using var server = new FolderServer(_folder, _port);
        var (app, page) = await Open();

        // Products are listed in the order of catalogue.json.
        Assert.Equal(["Lavande fine", "Citron", "Menthe poivrée", "Vanille bourbon"], await app.Ui(() => Products(app, page)));
        Assert.Equal(("Déjà dans votre aromathèque", "+ Ajouter"),
            await app.Ui(() => (RowButton(app, page, "Lavande fine"), RowButton(app, page, "Citron"))));
        // Row texts are reference, name, supplier, dosage, price and button. The price is
        // formatted with two decimals and a comma: 42.5 gives "42,50 €/kg".
        Assert.Equal(["BA-CIT-02", "Citron", "BioAroma", "3-8 %", "42,50 €/kg", "+ Ajouter"],
            await app.Ui(() => app.Texts(app.Row(Cloud(page), "Citron")).ToList()));
        // Suppliers are listed in name order, so "Distillerie du Sud" comes before PhytoScience,
        // and each starts ticked.
        Assert.Equal([("BioAroma", true), ("Distillerie du Sud", true), ("PhytoScience", true)], await app.Ui(() =>
            app.Rows("ListFabricants").Select(r => (app.Texts(r).Single(), app.Find<CheckBox>(_ => true, r).IsChecked)).ToList()));
        Assert.True(await app.Ui(() => page.FindByName<Border>("BannerUpdate").IsVisible));

        // Stopping the server makes the next load fail. A new page is pushed because the first one
        // has already loaded.
        server.Dispose();
        var offline = await app.Ui(() =>
        {
            var offline = new FabricantsPage();
            _ = app.Page.Navigation.PushAsync(offline);
            return offline;
        });
        await Toast(app, offline, "Erreur chargement : ");
        // After a failed load the list is still shown and the loader is hidden.
        await app.Until(() => Cloud(offline).IsVisible && !offline.FindByName<ActivityIndicator>("Loader").IsVisible);
    }

    [Fact]
    public async Task UntickingASupplier_HidesItsProducts_SearchNarrowsByNameLatinOrReference()
    {
        using var server = new FolderServer(_folder, _port);
        var (app, page) = await Open();

        // Unticking BioAroma hides both Lavande fine and Citron.
        await app.Ui(() => app.Find<CheckBox>(_ => true, app.Row(page.FindByName<CollectionView>("ListFabricants"), "BioAroma")).IsChecked = false);
        Assert.Equal(["Menthe poivrée", "Vanille bourbon"], await app.Ui(() => Products(app, page)));

        var search = await app.Ui(() => page.FindByName<Entry>("SearchEntry"));
        // The search trims spaces, ignores case, and matches the name, the latin name or the
        // reference.
        foreach (var (query, expected) in new[] { (" MENTHE ", "Menthe poivrée"), ("planifolia", "Vanille bourbon"), ("ds-van", "Vanille bourbon") })
        {
            await app.Ui(() => HeadlessPlatform.Type(search, query));
            Assert.Equal([expected], await app.Ui(() => Products(app, page)));
        }
        // "citron" finds nothing because its supplier is still unticked: the supplier filter and
        // the search apply together.
        await app.Ui(() => HeadlessPlatform.Type(search, "citron"));
        Assert.Empty(await app.Ui(() => Products(app, page)));
    }

    [Fact]
    public async Task Product_OpensItsDetail_AddingSavesItOnce()
    {
        using var server = new FolderServer(_folder, _port);
        var (app, page) = await Open();

        await app.Ui(() => HeadlessPlatform.Tap(app.Row(Cloud(page), "Citron")));
        // Density 0.851 shows as "0,851", with all three decimals kept.
        Assert.Equal(["Citron", "Citrus limon", "Zeste frais.", "BioAroma", "0,851", "42,50 €/kg"], await app.Ui(() =>
            new[] { "PopNom", "PopLatin", "PopDesc", "PopFab", "PopDensite", "PopPrix" }.Select(n => page.FindByName<Label>(n).Text).ToList()));

        await app.Ui(() => HeadlessPlatform.Click(page.FindByName<Button>("BtnPopAjouter")));
        await Toast(app, page, "Ajouté au stock");
        await app.Until(() => !page.FindByName<Grid>("PopupDetail").IsVisible);
        // After an add from the popup, the row button switches, and the stored aroma keeps the
        // catalogue's density and price.
        Assert.Equal("Déjà dans votre aromathèque", await app.Ui(() => RowButton(app, page, "Citron")));
        var stored = (await new AromaDbService().GetAromesAsync()).Single(a => a.Reference == "BA-CIT-02");
        Assert.Equal(("Citron", 0.851, 42.5), (stored.Nom, stored.Densite, stored.Prix));

        // The row's own button adds the product directly, without opening the popup.
        await app.Ui(() => HeadlessPlatform.Click(app.Find<Button>(_ => true, app.Row(Cloud(page), "Menthe poivrée"))));
        await app.Until(() => RowButton(app, page, "Menthe poivrée") == "Déjà dans votre aromathèque");

        await app.Ui(() =>
        {
            HeadlessPlatform.Tap(app.Row(Cloud(page), "Citron"));
            HeadlessPlatform.Click(page.FindByName<Button>("BtnPopAjouter"));
        });
        await Toast(app, page, "Déjà dans votre aromathèque.");
        // Three aromas remain: the seeded "Ma lavande", Citron and Menthe poivrée. The second
        // Citron add stored nothing.
        Assert.Equal(3, (await new AromaDbService().GetAromesAsync()).Count);
    }

    [Fact]
    public async Task Update_InstallsTheCatalogue_SyncsSuppliers_HidesTheBanner_OrShowsTheErrorWhenTheServerIsDown()
    {
        // Not in a using, because it is disposed by hand so that the first update fails.
        var server = new FolderServer(_folder, _port);
        var (app, page) = await Open();
        var banner = await app.Ui(() => page.FindByName<Border>("BannerUpdate"));
        server.Dispose();

        // The confirmation is answered yes ahead of the click.
        app.Platform.Answer(true);
        await app.Ui(() => HeadlessPlatform.Click(app.Button("METTRE À JOUR")));
        await Toast(app, page, "Problème MAJ : ");
        // A failed update leaves the banner up.
        Assert.True(await app.Ui(() => banner.IsVisible));

        using var again = new FolderServer(_folder, _port);
        // The catalogue is rewritten after the new server starts, so the update fetches the single
        // new product.
        File.WriteAllText(Path.Combine(_folder, "catalogue.json"), """[{ "Reference": "NEW-1", "Nom": "Nouveauté", "Fabricant": "BioAroma" }]""");
        app.Platform.Answer(true);
        await app.Ui(() => HeadlessPlatform.Click(app.Button("METTRE À JOUR")));
        await Toast(app, page, "Mise à jour OK");
        Assert.False(await app.Ui(() => banner.IsVisible));
        Assert.Equal(["Nouveauté"], await app.Ui(() => Products(app, page)));
        // The downloaded catalogue is installed as a file in the app data directory.
        Assert.True(File.Exists(Path.Combine(app.DataDirectory, "catalogue.json")));
        // Suppliers are stored in fabricants.json order.
        Assert.Equal(["BioAroma", "PhytoScience", "Distillerie du Sud"], (await new AromaDbService().GetFabricantsAsync()).Select(f => f.Nom));
        // Once installed, the served version no longer counts as an update.
        Assert.False(await new FabricantService().IsUpdateAvailableAsync());
    }
}
