// Stand-in for the MAUI platform: the start program. It launches the app headless, prints each
// page as it appears (its visible texts) and each alert with the answer given (alerts are
// accepted), and ends once the main page has loaded its counters.
using HeadlessHost;

string? data = null, catalogue = null;
for (int i = 0; i < args.Length - 1; i++)
{
    if (args[i] == "--data") data = args[i + 1];
    if (args[i] == "--catalogue") catalogue = args[i + 1];
}
if (data == null)
{
    Console.Error.WriteLine("usage: HeadlessHost --data <folder> [--catalogue <url>]");
    return 2;
}

HeadlessPlatform? platform = null;
var done = new TaskCompletionSource<bool>();
void Print(Page page, string? title = null) =>
    Console.WriteLine($"[{title ?? page.GetType().Name}] " + string.Join(" | ", platform!.VisibleTexts(page)));

platform = await HeadlessPlatform.StartAsync(data, catalogue, p =>
{
    platform = p;
    p.PageShown += page =>
    {
        if (page is NavigationPage) return;
        Print(page);
        if (page is CALTAZO.MainPage main)
        {
            var aromes = main.FindByName<Label>("LblCountAromes");
            aromes.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(Label.Text) && aromes.Text != "...")
                    main.Dispatcher.Dispatch(() => { Print(main, "MainPage loaded"); done.TrySetResult(true); });
            };
        }
    };
    p.AlertShown += (alert, answer) => Console.WriteLine($"[Alert] {alert} -> {answer}");
});

var finished = await Task.WhenAny(done.Task, Task.Delay(TimeSpan.FromSeconds(60)));
if (finished != done.Task || !platform.Ui.Errors.IsEmpty)
{
    Console.Error.WriteLine("The main page did not load its counters.");
    return 1;
}
return 0;
