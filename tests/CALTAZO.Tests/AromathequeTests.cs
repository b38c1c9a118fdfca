/*
 * Drives the aroma library page end to end through AppSession and HeadlessPlatform, then checks
 * both what the page shows and what a fresh AromaDbService reads back from storage. Each test
 * starts a session, sometimes seeding aromas first, opens the page from its "Aromathèque" tile,
 * and waits for the aroma counter before it touches rows, because the list fills only after the
 * page appears. The private helpers find the single list, the counter and the displayed names.
 * Every read or tap of a view goes through app.Ui.
 */
using CALTAZO.Models;
using CALTAZO.Services;

namespace CALTAZO.Tests;

public class AromathequeTests
{
    private static CollectionView List(AppSession app) => app.Find<CollectionView>(_ => true);
    /// <summary>
    /// The counter is the label inside a Border whose parent horizontal stack also holds the "Mes
    /// Arômes" caption. It follows the filtered list, as the drop to "1" for Menthe shows.
    /// </summary>
    private static string Count(AppSession app) => app.Find<Label>(l => l.Parent is Border b && b.Parent is HorizontalStackLayout h && h.Children.OfType<Label>().Any(x => x.Text == "Mes Arômes")).Text;
    /// <summary>
    /// Takes the second text of each row, because the first one is the reference, as in
    /// ["DEMO-001", "Exemple Arôme", ...].
    /// </summary>
    private static List<string> Names(AppSession app) =>
        app.Rows(List(app)).Select(r => app.Texts(r).ElementAt(1)).ToList();

    private static async Task Seed(AromaDbService db, params Arome[] aromes)
    {
        // Each save is awaited before the next, so the aromas are stored in argument order.
        foreach (var arome in aromes) await db.SaveAromeAsync(arome);
    }

    [Fact]
    public async Task Opening_EmptyStock_StoresExampleAndSuppliers_AndShowsRows()
    {
        var app = await AppSession.StartAsync();
        await app.Open<AromathequePage>("Aromathèque");
        // With nothing stored, the page stores a demo aroma, so the counter reaches "1" and not
        // "0".
        await app.Until(() => Count(app) == "1");

        var row = await app.Ui(() => app.Texts(app.Rows(List(app)).Single()).ToList());
        Assert.Equal(["DEMO-001", "Exemple Arôme", "Lavandula Angustifolia", "Fleurie", "1"], row);
        // A new AromaDbService reads the same storage, so it sees the three suppliers stored on
        // first open, in this order.
        Assert.Equal(["BioAroma", "PhytoScience", "Générique"], (await new AromaDbService().GetFabricantsAsync()).Select(f => f.Nom));
    }

    [Fact]
    public async Task Search_AndFamilyBoxes_NarrowTheList_ResetClearsThem()
    {
        var app = await AppSession.StartAsync(db => Seed(db,
            new Arome { Nom = "Fraise", Reference = "FR-01", Famille = "Fruité", StockKg = 2, SeuilAlerteKg = 1 },
            new Arome { Nom = "Caramel", Reference = "GO-02", Famille = "Gourmand", StockKg = 0.1, SeuilAlerteKg = 1 },
            new Arome { Nom = "Menthe", Reference = "MN-03", Famille = "Menthol", StockKg = 2, SeuilAlerteKg = 1 },
            new Arome { Nom = "Rose", Reference = "FL-04", Famille = "Fleurie", StockKg = 2, SeuilAlerteKg = 1 }));
        await app.Open<AromathequePage>("Aromathèque");
        await app.Until(() => Count(app) == "4");
        // Caramel holds 0.1 kg, under its 1 kg threshold, so its row carries the low-stock marker.
        // The others hold 2 kg against a 1 kg threshold.
        Assert.Contains("⚠\uFE0F Stock Bas", await app.Ui(() => app.Texts(app.Row(List(app), "Caramel"))));

        // The search also matches references and ignores case: "fr-0" hits FR-01 only, and "CARA"
        // below hits the name Caramel.
        await app.Ui(() => HeadlessPlatform.Type(app.Entry("Nom, Réf..."), "fr-0"));
        Assert.Equal(["Fraise"], await app.Ui(() => Names(app)));
        await app.Ui(() => HeadlessPlatform.Type(app.Entry("Nom, Réf..."), "CARA"));
        Assert.Equal(["Caramel"], await app.Ui(() => Names(app)));

        // The search is cleared first. Ticked family boxes then add up, so Fruité plus Gourmand
        // shows both rows in stored order.
        await app.Ui(() =>
        {
            app.Entry("Nom, Réf...").Text = "";
            app.CheckBoxBeside("Fruité").IsChecked = true;
            app.CheckBoxBeside("Gourmand").IsChecked = true;
        });
        Assert.Equal(["Fraise", "Caramel"], await app.Ui(() => Names(app)));
        await app.Ui(() =>
        {
            app.CheckBoxBeside("Fruité").IsChecked = false;
            app.CheckBoxBeside("Gourmand").IsChecked = false;
            // The box labelled "Frais / Mentholé" selects the Famille value "Menthol", and the
            // counter drops to "1" with the list.
            app.CheckBoxBeside("Frais / Mentholé").IsChecked = true;
        });
        Assert.Equal(["Menthe"], await app.Ui(() => Names(app)));
        Assert.Equal("1", await app.Ui(() => Count(app)));

        // The search text and the reset click share one UI turn. The reset must clear both the
        // text and the ticked box and bring back all four rows.
        await app.Ui(() =>
        {
            app.Entry("Nom, Réf...").Text = "rose";
            HeadlessPlatform.Click(app.Button("Réinitialiser"));
        });
        Assert.Equal(4, await app.Ui(() => Names(app).Count));
        Assert.False(await app.Ui(() => app.CheckBoxBeside("Frais / Mentholé").IsChecked));
        Assert.Equal("", await app.Ui(() => app.Entry("Nom, Réf...").Text));
    }

    [Fact]
    public async Task NewAndEdit_StoreTheAroma_AndMainPageCountsIt()
    {
        var app = await AppSession.StartAsync();
        await app.Open<AromathequePage>("Aromathèque");
        await app.Until(() => Count(app) == "1");

        await app.Ui(() => HeadlessPlatform.Click(app.Button("+ Nouveau")));
        // A new form starts with an empty name, "0.5" in the "ex: 3" field and "1.0" in the "ex:
        // 1.04" field. The stored values below show that "ex: 12.5" is the stock, "ex: 3" the
        // alert threshold and "ex: 1.04" the density.
        Assert.Equal(("", "0.5", "1.0"), await app.Ui(() => (app.Entry("Nom usuel").Text, app.Entry("ex: 3").Text, app.Entry("ex: 1.04").Text)));
        await app.Ui(() =>
        {
            HeadlessPlatform.Type(app.Entry("Nom usuel"), "Caramel");
            HeadlessPlatform.Type(app.Entry("Référence"), "GO-02");
            HeadlessPlatform.Type(app.Entry("ex: 12.5"), "0.2");
            HeadlessPlatform.Type(app.Entry("ex: 3"), "1");
            app.Find<Picker>(p => p.Title == "Famille").SelectedItem = "Gourmand";
            // Index 1 picks PhytoScience, the second of the suppliers stored on first open
            // (BioAroma, PhytoScience, Générique).
            app.Find<Picker>(p => p.Title == "Fabricant / Fournisseur").SelectedIndex = 1;
            HeadlessPlatform.Click(app.Button("Valider"));
        });
        await app.Until(() => Count(app) == "2");
        var stored = (await new AromaDbService().GetAromesAsync()).Single(a => a.Nom == "Caramel");
        Assert.Equal(("GO-02", "Gourmand", "PhytoScience", 0.2, 1.0, 1.0),
            (stored.Reference, stored.Famille, stored.Fabricant, stored.StockKg, stored.SeuilAlerteKg, stored.Densite));

        // A double tap opens the row filled; a comma decimal is read, a density of 0 is floored.
        await app.Ui(() => HeadlessPlatform.Tap(app.Row(List(app), "Caramel"), 2));
        Assert.Equal(("Caramel", "0.2", "Gourmand"), await app.Ui(() =>
            (app.Entry("Nom usuel").Text, app.Entry("ex: 12.5").Text, (string)app.Find<Picker>(p => p.Title == "Famille").SelectedItem)));
        await app.Ui(() =>
        {
            HeadlessPlatform.Type(app.Entry("ex: 12.5"), "0,5");
            HeadlessPlatform.Type(app.Entry("ex: 1.04"), "0");
            HeadlessPlatform.Click(app.Button("Valider"));
        });
        // The row shows the stock as "0,5", so this waits until the edit has reached the list
        // before the store is read.
        await app.Until(() => app.Texts(app.Row(List(app), "Caramel")).Contains("0,5"));
        stored = (await new AromaDbService().GetAromesAsync()).Single(a => a.Nom == "Caramel");
        // The floor for density is 0.0001, not 1.0.
        Assert.Equal((0.5, 0.0001), (stored.StockKg, stored.Densite));

        // "Annuler" closes the popup and saves nothing.
        await app.Ui(() =>
        {
            HeadlessPlatform.Tap(app.Row(List(app), "Caramel"), 2);
            HeadlessPlatform.Type(app.Entry("Nom usuel"), "Autre");
            HeadlessPlatform.Click(app.Button("Annuler"));
        });
        // The popup is the overlay Grid found by its 0.6-alpha background. Hidden means it is
        // closed.
        Assert.False(await app.Ui(() => app.Find<Grid>(g => g.BackgroundColor?.Alpha == 0.6f).IsVisible));
        Assert.DoesNotContain(await new AromaDbService().GetAromesAsync(), a => a.Nom == "Autre");

        await app.Ui(() => HeadlessPlatform.Tap(app.Tappable("Retour")));
        // Back on MainPage, the counters must be refreshed: two aromas, and the alert counter at
        // "1" in red.
        await app.Until(() => app.Page is MainPage && app.Page.FindByName<Label>("LblCountAromes").Text == "2");
        var alertes = await app.Ui(() => app.Page.FindByName<Label>("LblCountAlertes"));
        Assert.Equal(("1", Colors.Red), await app.Ui(() => (alertes.Text, alertes.TextColor)));
    }

    [Fact]
    public async Task Delete_AsksFirst_KeepsOnNon_DeletesOnOui()
    {
        var app = await AppSession.StartAsync();
        await app.Open<AromathequePage>("Aromathèque");
        await app.Until(() => Count(app) == "1");

        // The reply to the confirmation is set before the tap. With false the aroma must survive,
        // and the dialog title is still checked.
        app.Platform.Answer(false);
        await app.Ui(() =>
        {
            HeadlessPlatform.Tap(app.Row(List(app), "Exemple Arôme"), 2);
            HeadlessPlatform.Click(app.Button("🗑 Supprimer cet arôme"));
        });
        await app.AlertShown("Attention: Supprimer ?");
        Assert.Single(await new AromaDbService().GetAromesAsync());

        app.Platform.Answer(true);
        await app.Ui(() => HeadlessPlatform.Click(app.Button("🗑 Supprimer cet arôme")));
        // The stock is empty again, so the page seeds its example anew under a new id.
        await app.Until(() => ((Arome)app.Rows(List(app)).Single().BindingContext).Id != 1);
        // The example that is stored again has id 2.
        Assert.Equal(2, (await new AromaDbService().GetAromesAsync()).Single().Id);
    }
}
