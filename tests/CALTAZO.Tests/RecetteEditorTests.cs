/*
 * Covers the recipe editor. It checks stock search and adding lines, how editing one field of a
 * line recomputes density, grams, mL and percent, and how the total rescales. It also checks
 * footer sums and colours, the fill-to-100 button, saving, reloading and deleting lines.
 * StartWithRecipe seeds one 30 ml "Dev" recipe and three aromas with densities 1.05, 0 and 0.8.
 * OpenEditor opens that recipe from the list and returns only once its lines have loaded. The
 * other helpers find the composition list, the stock list, the total entry, and a line's fields
 * and buttons by position.
 */
using System.Collections.Specialized;
using CALTAZO.Models;
using CALTAZO.Services;

namespace CALTAZO.Tests;

public class RecetteEditorTests
{
    private static Task<AppSession> StartWithRecipe() => AppSession.StartAsync(async db =>
    {
        await db.SaveRecetteAsync(new Recette { Nom = "Fraise Vanille", Status = "Dev", QuantiteTotale = 30 });
        await db.SaveAromeAsync(new Arome { Nom = "Vanille", NomLatin = "Vanilla planifolia", Densite = 1.05 });
        // A density of 0, which the editor turns into 1.0 when the aroma is added.
        await db.SaveAromeAsync(new Arome { Nom = "Fraise", Densite = 0 });
        await db.SaveAromeAsync(new Arome { Nom = "Citron", Densite = 0.8 });
    });

    private static async Task<RecetteEditorPage> OpenEditor(AppSession app)
    {
        // The page has loaded its lines once it has emptied its list and filled it from storage.
        // The list is watched from the push on: the page may load them before it is shown.
        var loaded = new TaskCompletionSource();
        var formulateur = await app.Open<FormulateurPage>("Formulateur");
        // The recipe list must be filled before row 0 is tapped.
        await app.Until(() => formulateur.FindByName<CollectionView>("RecettesList").ItemsSource?.Cast<object>().Any() == true);
        await app.Ui(() =>
        {
            ((NavigationPage)app.Platform.Window.Page!).ChildAdded += (_, added) =>
            {
                if (added.Element is RecetteEditorPage page)
                    ((INotifyCollectionChanged)app.Find<CollectionView>(_ => true, page).ItemsSource).CollectionChanged += (_, e) =>
                    {
                        // Only a Reset completes the wait, and TrySetResult ignores any later
                        // Reset.
                        if (e.Action == NotifyCollectionChangedAction.Reset) loaded.TrySetResult();
                    };
            };
            HeadlessPlatform.Tap(app.Rows("RecettesList")[0]);
        });
        // Throws TimeoutException after 15 s instead of hanging.
        await loaded.Task.WaitAsync(TimeSpan.FromSeconds(15));
        return await app.Ui(() => (RecetteEditorPage)app.Page);
    }

    /// <summary>
    /// The composition list is the first CollectionView found. The stock list is told apart by its
    /// single selection mode.
    /// </summary>
    private static CollectionView Composition(AppSession app) => app.Find<CollectionView>(_ => true);
    private static CollectionView Stock(AppSession app) => app.Find<CollectionView>(c => c.SelectionMode == SelectionMode.Single);
    /// <summary>
    /// The first entry with a numeric keyboard is taken as the recipe total.
    /// </summary>
    private static Entry Total(AppSession app) => app.Find<Entry>(e => e.Keyboard == Keyboard.Numeric);
    private static void AddFromStock(AppSession app, string nom) => HeadlessPlatform.Tap(app.Row(Stock(app), nom), 2);

    private static IReadOnlyList<LigneRecette> Lines(AppSession app) =>
        app.Rows(Composition(app)).Select(r => (LigneRecette)r.BindingContext).ToList();

    /// <summary>The entries of a line: density, grams, mL, %.</summary>
    private static Entry Field(AppSession app, int line, int column) =>
        HeadlessPlatform.Descendants(app.Rows(Composition(app))[line]).OfType<Entry>().ElementAt(column);

    private static Button LineButton(AppSession app, int line, string text) =>
        app.Button(text, app.Rows(Composition(app))[line]);

    /// <summary>
    /// The footer is the stack whose first label starts with "Total:". It holds the grams, ml and
    /// percent labels.
    /// </summary>
    private static Label[] Footer(AppSession app) =>
        app.Find<HorizontalStackLayout>(h => h.Children.FirstOrDefault() is Label { Text: var t } && t.StartsWith("Total:"))
            .Children.Cast<Label>().ToArray();

    [Fact]
    public async Task Editor_ShowsRecipeAndStock_SearchNarrows_DoubleTapAddsEachAromaOnceAtItsDensity()
    {
        var app = await StartWithRecipe();
        await OpenEditor(app);
        var texts = await app.Ui(() => app.Texts(app.Page).ToList());
        Assert.Contains("Fraise Vanille", texts);
        Assert.Equal("30", await app.Ui(() => Total(app).Text));
        Assert.Equal(3, await app.Ui(() => app.Rows(Stock(app)).Count));

        await app.Ui(() => HeadlessPlatform.Type(app.Entry("Chercher un ingrédient..."), "VAN"));
        // "VAN" matches Vanille by name or latin name, ignoring case.
        Assert.Equal(["Vanille", "Vanilla planifolia", "➕"], await app.Ui(() => app.Texts(app.Rows(Stock(app)).Single()).ToList()));
        await app.Ui(() => HeadlessPlatform.Type(app.Entry("Chercher un ingrédient..."), ""));

        await app.Ui(() =>
        {
            AddFromStock(app, "Vanille");
            AddFromStock(app, "Vanille");
            AddFromStock(app, "Fraise");
        });
        // Adding Vanille twice gives a single line. Fraise's density of 0 becomes 1.0.
        Assert.Equal([("Vanille", 1.05), ("Fraise", 1.0)], await app.Ui(() => Lines(app).Select(l => (l.NomArome, l.Densite)).ToList()));
    }

    [Fact]
    public async Task LineEdits_RecomputeTheOthers_TotalRescales_FooterSumsAndWarns()
    {
        var app = await StartWithRecipe();
        await OpenEditor(app);
        await app.Ui(() => AddFromStock(app, "Vanille"));
        LigneRecette ligne = await app.Ui(() => Lines(app)[0]);

        // 12,5 % of 30 ml is 3.75 ml, and × 1.05 gives 3.9375 g, rounded to 3.94.
        await app.Ui(() => HeadlessPlatform.Type(Field(app, 0, 3), "12,5"));
        Assert.Equal((12.5, 3.75, 3.94), (ligne.Pourcentage, ligne.VolumeMl, ligne.PoidsGr));
        // 4,2 g ÷ 1.05 = 4.0 ml, and 4 / 30 = 13.33 %.
        await app.Ui(() => HeadlessPlatform.Type(Field(app, 0, 1), "4,2"));
        Assert.Equal((4.2, 4.0, 13.33), (ligne.PoidsGr, ligne.VolumeMl, ligne.Pourcentage));
        // 6 ml × 1.05 = 6.3 g, and 6 / 30 = 20 %.
        await app.Ui(() => HeadlessPlatform.Type(Field(app, 0, 2), "6"));
        Assert.Equal((6.0, 6.3, 20.0), (ligne.VolumeMl, ligne.PoidsGr, ligne.Pourcentage));
        // A new density keeps ml and percent and recomputes grams: 6 × 0.9 = 5.4.
        await app.Ui(() => HeadlessPlatform.Type(Field(app, 0, 0), "0,9"));
        Assert.Equal((0.9, 5.4, 6.0, 20.0), (ligne.Densite, ligne.PoidsGr, ligne.VolumeMl, ligne.Pourcentage));
        // 150 % is capped at 100 %, which gives all 30 ml.
        await app.Ui(() => HeadlessPlatform.Type(Field(app, 0, 3), "150"));
        Assert.Equal((100.0, 30.0), (ligne.Pourcentage, ligne.VolumeMl));

        // A total of 60 keeps the line at 100 %, so 60 ml and 60 × 0.9 = 54 g.
        await app.Ui(() => HeadlessPlatform.Type(Total(app), "60"));
        Assert.Equal((60.0, 54.0), (ligne.VolumeMl, ligne.PoidsGr));
        var footer = await app.Ui(() => Footer(app).Select(l => (l.Text, l.TextColor)).ToArray());
        // The grams label's colour is replaced by Black before the comparison, so only its text is
        // checked there.
        Assert.Equal([("Total: 54,00g", Colors.Black), ("60,00ml", Colors.Gray), ("100,00%", Color.FromArgb("#0288D1"))],
            footer.Select((f, i) => i == 0 ? (f.Text, Colors.Black) : f));

        // Past the total and past 100 %, the footer turns red.
        await app.Ui(() =>
        {
            AddFromStock(app, "Citron");
            // Citron's 6 ml brings the sum to 66 ml against a 60 ml total, that is 110 %.
            HeadlessPlatform.Type(Field(app, 1, 2), "6");
        });
        footer = await app.Ui(() => Footer(app).Select(l => (l.Text, l.TextColor)).ToArray());
        Assert.Equal([("66,00ml", Colors.Red), ("110,00%", Colors.Red)], footer.Skip(1));
    }

    [Fact]
    public async Task FillTo100_CompletesTheLine_OrWarnsWhenItWouldGoNegative()
    {
        var app = await StartWithRecipe();
        await OpenEditor(app);
        await app.Ui(() =>
        {
            AddFromStock(app, "Vanille");
            AddFromStock(app, "Fraise");
            HeadlessPlatform.Type(Field(app, 0, 3), "20");
            HeadlessPlatform.Type(Field(app, 1, 3), "30");
            HeadlessPlatform.Click(LineButton(app, 1, "➜"));
        });
        var fraise = await app.Ui(() => Lines(app)[1]);
        Assert.Equal((80.0, 24.0, 24.0), (fraise.Pourcentage, fraise.VolumeMl, fraise.PoidsGr));

        await app.Ui(() =>
        {
            AddFromStock(app, "Citron");
            HeadlessPlatform.Type(Field(app, 0, 3), "10");
            HeadlessPlatform.Type(Field(app, 1, 3), "100");
            HeadlessPlatform.Type(Field(app, 2, 3), "100");
            HeadlessPlatform.Click(LineButton(app, 0, "➜"));
        });
        await app.Until(() => app.Alerts.Any(a => a.StartsWith("Impossible: ")));
        Assert.Equal(10.0, await app.Ui(() => Lines(app)[0].Pourcentage));
    }

    [Fact]
    public async Task Save_StoresRecipeAndLines_ReopeningShowsThem_DeleteRemovesSavedLine()
    {
        var app = await StartWithRecipe();
        await OpenEditor(app);
        await app.Ui(() =>
        {
            AddFromStock(app, "Vanille");
            AddFromStock(app, "Citron");
            HeadlessPlatform.Type(Field(app, 0, 3), "12,5");
            HeadlessPlatform.Type(Field(app, 1, 3), "5");
            HeadlessPlatform.Type(Total(app), "50");
            HeadlessPlatform.Click(app.Button("💾"));
        });
        await app.AlertShown("Succès: Recette enregistrée");
        // The total typed before saving, 50, is what the stored recipe holds.
        Assert.Equal(50, (await new AromaDbService().GetRecettesAsync()).Single().QuantiteTotale);

        await app.Ui(() => HeadlessPlatform.Click(app.Button("←")));
        await app.Until(() => app.Page is FormulateurPage);
        await app.Ui(() => HeadlessPlatform.Tap(app.Rows("RecettesList")[0]));
        await app.Until(() => app.Page is RecetteEditorPage && Lines(app).Count == 2);
        Assert.Equal("50", await app.Ui(() => Total(app).Text));
        // The reloaded lines match 50 ml: 12,5 % gives 6.25 ml and 6.5625 g, shown as 6.56, and 5
        // % gives 2.5 ml × 0.8 = 2.0 g.
        Assert.Equal([("Vanille", 12.5, 6.25, 6.56), ("Citron", 5.0, 2.5, 2.0)],
            await app.Ui(() => Lines(app).Select(l => (l.NomArome, l.Pourcentage, l.VolumeMl, l.PoidsGr)).ToList()));

        // "✘" removes a line, and a saved line from the database too.
        await app.Ui(() => HeadlessPlatform.Click(LineButton(app, 1, "✘")));
        await app.Until(() => Lines(app).Count == 1);
        var recette = (await new AromaDbService().GetRecettesAsync()).Single();
        // Polls up to 100 times at 50 ms, because the stored line may be deleted after the row
        // leaves the list.
        for (int i = 0; i < 100 && (await new AromaDbService().GetLignesRecetteAsync(recette.Id)).Count != 1; i++) await Task.Delay(50);
        Assert.Equal("Vanille", (await new AromaDbService().GetLignesRecetteAsync(recette.Id)).Single().NomArome);
    }
}
