using CALTAZO;
using CALTAZO.Services;

// The app and MAUI keep static state (the current application, the session, the preferences):
// the UI tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CALTAZO.Tests;

/// <summary>The app started on the headless platform, on a fresh data folder, as a user sees it.</summary>
public sealed class AppSession
{
    public HeadlessPlatform Platform { get; private set; } = null!;
    public string DataDirectory { get; } = Directory.CreateTempSubdirectory("caltazo-").FullName;
    /// <summary>The pages in the order they appeared.</summary>
    public List<Page> PagesShown { get; } = new();

    /// <summary>Starts the app and waits until the main page shows its counters.</summary>
    public static async Task<AppSession> StartAsync(Func<AromaDbService, Task>? seed = null, string? catalogueUrl = null)
    {
        var session = new AppSession();
        SessionManager.CurrentUser = null;
        session.Platform = await HeadlessPlatform.StartAsync(session.DataDirectory, catalogueUrl,
            platform =>
            {
                platform.PageShown += session.PagesShown.Add;
                seed?.Invoke(new AromaDbService()).GetAwaiter().GetResult();
            });
        await session.Until(() => session.Platform.CurrentPage is MainPage main && main.FindByName<Label>("LblCountAromes").Text != "...");
        return session;
    }

    public Task<T> Ui<T>(Func<T> func) => Platform.Ui.Invoke(func);
    public Task Ui(Action action) => Platform.Ui.Invoke(action);

    public Page Page => Platform.CurrentPage;

    /// <summary>Waits until the condition, read on the UI thread, holds.</summary>
    public async Task Until(Func<bool> condition, int timeoutMs = 15000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!await Ui(condition))
        {
            if (DateTime.UtcNow > end)
                throw new TimeoutException("Condition not met. Page shows: " + await Ui(() => string.Join(" | ", Texts(Page))));
            await Task.Delay(25);
        }
        Assert.Empty(Platform.Ui.Errors);
    }

    /// <summary>Taps a main page tile (or any tappable view holding that label) and waits for the page.</summary>
    public async Task<T> Open<T>(string tile) where T : Page
    {
        await Ui(() => HeadlessPlatform.Tap(Tappable(tile)));
        await Until(() => Page is T);
        return await Ui(() => (T)Page);
    }

    public IEnumerable<string> Texts(Element root) => Platform.VisibleTexts(root);

    // Lookups on the page the user sees (call on the UI thread).
    public T Find<T>(Func<T, bool> match, Element? root = null) where T : Element =>
        HeadlessPlatform.Descendants(root ?? Page).OfType<T>().First(match);

    public Button Button(string text, Element? root = null) => Find<Button>(b => b.Text == text, root);
    public Entry Entry(string placeholder, Element? root = null) => Find<Entry>(e => e.Placeholder == placeholder, root);
    public Label Label(string text, Element? root = null) => Find<Label>(l => l.Text == text, root);

    /// <summary>The nearest view holding the text that has a tap recognizer.</summary>
    public View Tappable(string text, Element? root = null)
    {
        Element? e = Label(text, root);
        while (e is not View { GestureRecognizers.Count: > 0 }) e = e!.Parent;
        return (View)e;
    }

    /// <summary>The check box on the same line as the text.</summary>
    public CheckBox CheckBoxBeside(string text, Element? root = null) =>
        HeadlessPlatform.Descendants(Label(text, root).Parent).OfType<CheckBox>().First();

    public IReadOnlyList<View> Rows(CollectionView list) => Platform.Rows(list);
    public IReadOnlyList<View> Rows(string listName) => Rows(Page.FindByName<CollectionView>(listName));
    public View Row(CollectionView list, string text) => Rows(list).First(r => Texts(r).Contains(text));

    public List<string> Alerts => Platform.Alerts;
    public async Task AlertShown(string alert) => await Until(() => { lock (Alerts) return Alerts.Contains(alert); });
}
