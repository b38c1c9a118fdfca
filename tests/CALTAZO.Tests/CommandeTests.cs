/*
 * Checks the order page reached from the aroma library. It looks at which suppliers are offered,
 * which aromas each one lists, and how a line's tick box and quantity entry drive each other.
 * OpenCommande opens the library, taps "🚚 Commande" and returns the pushed CommandePage. Line
 * reads a row's box and entry together. The seeds mix suppliers with and without aromas, and an
 * aroma whose supplier has no record.
 */
using CALTAZO.Models;
using CALTAZO.Services;

namespace CALTAZO.Tests;

public class CommandeTests
{
    private static async Task<CommandePage> OpenCommande(AppSession app)
    {
        await app.Open<AromathequePage>("Aromathèque");
        await app.Ui(() => HeadlessPlatform.Click(app.Button("🚚 Commande")));
        await app.Until(() => app.Page is CommandePage);
        return await app.Ui(() => (CommandePage)app.Page);
    }

    /// <summary>
    /// Each order row holds one CheckBox and one Entry. Find, rooted at the row, reads that row's
    /// own pair.
    /// </summary>
    private static (bool Ticked, string Quantity) Line(AppSession app, View row) =>
        (app.Find<CheckBox>(_ => true, row).IsChecked, app.Find<Entry>(_ => true, row).Text);

    [Fact]
    public async Task Order_OffersSuppliersWithStock_FillsGaps_AndTicksFollowQuantities()
    {
        var app = await AppSession.StartAsync(async db =>
        {
            // "Orphelin" has no aroma, and "SansFiche" on Anis has no supplier record, so neither
            // may be offered.
            foreach (var nom in new[] { "PhytoScience", "BioAroma", "Orphelin" })
                await db.SaveFabricantAsync(new Fabricant { Nom = nom });
            await db.SaveAromeAsync(new Arome { Nom = "Lavande", Fabricant = "BioAroma", StockKg = 0.2, SeuilAlerteKg = 1 });
            await db.SaveAromeAsync(new Arome { Nom = "Citron", Fabricant = "BioAroma", StockKg = 2, SeuilAlerteKg = 1 });
            await db.SaveAromeAsync(new Arome { Nom = "Menthe", Fabricant = "PhytoScience", StockKg = 0, SeuilAlerteKg = 0.5 });
            await db.SaveAromeAsync(new Arome { Nom = "Anis", Fabricant = "SansFiche", StockKg = 0, SeuilAlerteKg = 1 });
        });
        var page = await OpenCommande(app);
        var picker = await app.Ui(() => page.FindByName<Picker>("PickerFabricant"));
        await app.Until(() => picker.ItemsSource != null);
        // Only the two suppliers with both a record and an aroma are listed, in name order and not
        // in insertion order. With two offered, none is preselected.
        Assert.Equal(["BioAroma", "PhytoScience"], await app.Ui(() => picker.ItemsSource.Cast<Fabricant>().Select(f => f.Nom).ToList()));
        Assert.Equal(-1, await app.Ui(() => picker.SelectedIndex));

        await app.Ui(() => picker.SelectedIndex = 0);
        var rows = await app.Ui(() => app.Rows("ListCommande"));
        // Index 0 is BioAroma. Its aromas come sorted by name, and PhytoScience's Menthe stays
        // out.
        Assert.Equal(["Citron", "Lavande"], await app.Ui(() => rows.Select(r => app.Texts(r).First()).ToList()));
        var (citron, lavande) = (rows[0], rows[1]);
        Assert.Equal((false, "0"), await app.Ui(() => Line(app, citron)));
        // For Lavande, threshold 1 kg minus stock 0.2 kg gives 0.8, so the line is ticked.
        // Citron's 2 kg is over its threshold, so it gets "0" and no tick.
        Assert.Equal((true, "0,8"), await app.Ui(() => Line(app, lavande)));

        // Unticking zeroes the quantity; ticking again restores the gap, or 0.10 with none.
        await app.Ui(() => app.Find<CheckBox>(_ => true, lavande).IsChecked = false);
        Assert.Equal((false, "0"), await app.Ui(() => Line(app, lavande)));
        await app.Ui(() => app.Find<CheckBox>(_ => true, lavande).IsChecked = true);
        Assert.Equal((true, "0,8"), await app.Ui(() => Line(app, lavande)));
        await app.Ui(() => app.Find<CheckBox>(_ => true, citron).IsChecked = true);
        // Citron has no gap, so ticking it falls back to 0.1, shown as "0,1".
        Assert.Equal((true, "0,1"), await app.Ui(() => Line(app, citron)));

        // A typed quantity ticks the row, a zero one unticks it.
        await app.Ui(() => HeadlessPlatform.Type(app.Find<Entry>(_ => true, citron), "0"));
        Assert.False(await app.Ui(() => Line(app, citron).Ticked));
        await app.Ui(() => HeadlessPlatform.Type(app.Find<Entry>(_ => true, citron), "2,5"));
        // "2,5" is parsed with a comma decimal into 2.5 on the bound LigneCommande.
        Assert.Equal(2.5, await app.Ui(() => ((LigneCommande)citron.BindingContext).QuantiteACommander));
        Assert.True(await app.Ui(() => Line(app, citron).Ticked));
    }

    [Fact]
    public async Task Order_WithASingleSupplier_PicksItAtOnce()
    {
        var app = await AppSession.StartAsync(async db =>
        {
            await db.SaveFabricantAsync(new Fabricant { Nom = "BioAroma" });
            await db.SaveAromeAsync(new Arome { Nom = "Lavande", Fabricant = "BioAroma", StockKg = 0.2, SeuilAlerteKg = 1 });
        });
        var page = await OpenCommande(app);
        // With a single supplier, SelectedIndex goes to 0 without any pick, and that supplier's
        // lines load.
        await app.Until(() => page.FindByName<Picker>("PickerFabricant").SelectedIndex == 0);
        Assert.Equal("Lavande", await app.Ui(() => ((LigneCommande)app.Rows("ListCommande").Single().BindingContext).Nom));
    }
}
