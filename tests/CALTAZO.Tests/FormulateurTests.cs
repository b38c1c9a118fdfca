/*
 * Checks the recipe list page: the demo recipes stored on first open, the status tabs, the "+
 * Nouvelle" prompt and opening the editor on tap. Shown reads the first text of each row, which is
 * the recipe name.
 */
using CALTAZO.Models;
using CALTAZO.Services;

namespace CALTAZO.Tests;

public class FormulateurTests
{
    private static List<string> Shown(AppSession app) =>
        app.Rows("RecettesList").Select(r => app.Texts(r).First()).ToList();

    [Fact]
    public async Task FirstOpen_StoresDemos_TabsFilterByStatus_AddAsksName_TapOpensEditor()
    {
        var app = await AppSession.StartAsync();
        var page = await app.Open<FormulateurPage>("Formulateur");
        await app.Until(() => page.FindByName<CollectionView>("RecettesList").ItemsSource?.Cast<object>().Any() == true);
        Assert.Equal(3, (await new AromaDbService().GetRecettesAsync()).Count);
        // Three demos are stored, but the opening tab shows only two of them. BtnValid switches to
        // the third.
        Assert.Equal(["Synergie Sommeil Profond", "Spray Anti-Moustique"], await app.Ui(() => Shown(app)));
        await app.Ui(() => HeadlessPlatform.Click(page.FindByName<Button>("BtnValid")));
        Assert.Equal(["Baume du Tigre Maison"], await app.Ui(() => Shown(app)));

        // A blank answer or a cancelled prompt adds nothing.
        foreach (var answer in new[] { "  ", null })
        {
            // Each reply is set before its click. The blank one and the cancelled one both show
            // the prompt, so it is counted twice, and neither stores anything.
            app.Platform.Answer(answer);
            await app.Ui(() => HeadlessPlatform.Click(app.Button("+ Nouvelle")));
        }
        await app.Until(() => app.Alerts.Count(a => a == "Nouvelle Formule: Nom de la recette :") == 2);
        Assert.Equal(3, (await new AromaDbService().GetRecettesAsync()).Count);

        // A named one is stored as "Dev", and the Dev tab comes back to show it.
        app.Platform.Answer("Ma synergie");
        await app.Ui(() => HeadlessPlatform.Click(app.Button("+ Nouvelle")));
        await app.Until(() => Shown(app).Contains("Ma synergie"));
        Assert.Equal(["Synergie Sommeil Profond", "Spray Anti-Moustique", "Ma synergie"], await app.Ui(() => Shown(app)));

        // Row 2 is the new recipe, listed third in the Dev tab.
        await app.Ui(() => HeadlessPlatform.Tap(app.Rows("RecettesList")[2]));
        await app.Until(() => app.Page is RecetteEditorPage);
        Assert.Contains("Ma synergie", await app.Ui(() => app.Texts(app.Page)));
    }
}
