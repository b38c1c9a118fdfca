/*
 * Starts the app with two seeded aromas and no users, then checks that the loading page comes
 * first, followed by the main page with its counters, the first-start welcome alert and the
 * database file in the data directory.
 */
using CALTAZO.Models;

namespace CALTAZO.Tests;

public class StartTests
{
    [Fact]
    public async Task Start_ShowsLoadingPage_ThenMainPageWithCountersOfStoredAromas()
    {
        var app = await AppSession.StartAsync(async db =>
        {
            await db.SaveAromeAsync(new Arome { Nom = "Vanille", StockKg = 0.1, SeuilAlerteKg = 1 });
            await db.SaveAromeAsync(new Arome { Nom = "Fraise", StockKg = 5, SeuilAlerteKg = 1 });
        });

        Assert.IsType<LoadingPage>(app.PagesShown[0]);
        Assert.IsType<MainPage>(app.Page);
        Assert.Contains("Bienvenue: Mode configuration activé.", app.Alerts);
        Assert.Equal("2", await app.Ui(() => app.Page.FindByName<Label>("LblCountAromes").Text));
        // Only Vanille counts as an alert: its 0.1 kg is under its 1 kg threshold, while Fraise's
        // 5 kg is not.
        Assert.Equal("1", await app.Ui(() => app.Page.FindByName<Label>("LblCountAlertes").Text));
        Assert.True(File.Exists(Path.Combine(app.DataDirectory, "caltazo.db3")));
    }
}
