// Stand-in for the MAUI platform (the phone or desktop that hosts the app). It does what the
// platform would do and no more: a UI thread and dispatcher, the Essentials device services,
// a handler on the window and its root page (navigation, animations, alerts and prompts), and
// the user's input: taps, clicks, typing, and the rows a CollectionView shows.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;

namespace HeadlessHost;

public sealed class HeadlessPlatform
{
    private static readonly CultureInfo French = CultureInfo.GetCultureInfo("fr-FR");
    private static UiLoop? _loop;
    private static readonly HeadlessEssentials EssentialsImpl = new();

    private readonly Queue<object?> _answers = new();
    private readonly ConditionalWeakTable<CollectionView, RowCache> _rows = new();
    private IMauiContext _context = null!;

    public UiLoop Ui => _loop!;
    public Application App { get; private set; } = null!;
    public Window Window { get; private set; } = null!;
    /// <summary>Every alert and prompt shown, as "Title: Message".</summary>
    public List<string> Alerts { get; } = new();
    public event Action<Page>? PageShown;
    public event Action<string, object?>? AlertShown;

    /// <summary>
    /// Starts the app as a platform does: MauiProgram.CreateMauiApp(), then the application's
    /// window. The data folder holds the app's files and preferences.
    /// </summary>
    public static async Task<HeadlessPlatform> StartAsync(string dataDirectory, string? catalogueUrl = null,
        Action<HeadlessPlatform>? beforeStart = null)
    {
        if (_loop == null)
        {
            CultureInfo.DefaultThreadCurrentCulture = French;
            CultureInfo.DefaultThreadCurrentUICulture = French;
            _loop = new UiLoop(French);
            DispatcherProvider.SetCurrent(_loop);
            EssentialsImpl.Install();
        }
        EssentialsImpl.UseDataDirectory(dataDirectory);
        if (catalogueUrl != null) Preferences.Set("Catalogue_Url", catalogueUrl);

        var platform = new HeadlessPlatform();
        beforeStart?.Invoke(platform);
        await _loop.Invoke(platform.Launch);
        return platform;
    }

    private void Launch()
    {
        var mauiApp = CALTAZO.MauiProgram.CreateMauiApp();
        _context = new MauiContext(new PlatformServices(mauiApp.Services, this));
        App = (Application)mauiApp.Services.GetRequiredService<IApplication>();
        App.PageAppearing += OnPageAppearing;
        App.ChildAdded += (_, e) =>
        {
            if (e.Element is not Window window) return;
            window.FlowDirection = FlowDirection.LeftToRight;
            window.Handler = new PlatformHandler(_context);
            // The window's root page gets the platform's handler as soon as it is set, before it appears.
            window.ChildAdded += (_, added) => Attach(added.Element as Page);
            Attach(window.Page);
        };
        Window = (Window)((IApplication)App).CreateWindow(new ActivationState(_context));
    }

    private void Attach(Page? page)
    {
        if (page != null && page.Handler == null) page.Handler = new PlatformHandler(_context);
    }

    private void OnPageAppearing(object? sender, Page page)
    {
        page.IsPlatformEnabled = true;
        PageShown?.Invoke(page);
    }

    /// <summary>The answer to the next alert (true or false) or prompt (text, or null to cancel).</summary>
    public void Answer(object? answer) { lock (_answers) _answers.Enqueue(answer); }

    private object? NextAnswer(object? fallback)
    {
        lock (_answers) return _answers.Count > 0 ? _answers.Dequeue() : fallback;
    }

    private Task<bool> ShowAlert(Page page, AlertArguments args)
    {
        var answer = args.Accept != null && (bool)NextAnswer(true)!;
        lock (Alerts) Alerts.Add($"{args.Title}: {args.Message}");
        AlertShown?.Invoke($"{args.Title}: {args.Message}", answer ? args.Accept : args.Cancel);
        return Task.FromResult(answer);
    }

    private Task<string> ShowPrompt(Page page, PromptArguments args)
    {
        var answer = (string?)NextAnswer(null);
        lock (Alerts) Alerts.Add($"{args.Title}: {args.Message}");
        AlertShown?.Invoke($"{args.Title}: {args.Message}", answer);
        return Task.FromResult(answer!);
    }

    /// <summary>The page the user sees: the top of the window's navigation stack.</summary>
    public Page CurrentPage => Window.Page is NavigationPage nav ? nav.CurrentPage : Window.Page!;

    // --- The user's input ---------------------------------------------------------------

    private static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer)
        .GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;

    /// <summary>A tap (or a double tap) on the view fires its tap recognizers for that count.</summary>
    public static void Tap(View view, int taps = 1)
    {
        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired == taps).ToList())
            SendTapped.Invoke(tap, [view, null]);
    }

    public static void Click(Button button) => ((IButton)button).Clicked();

    /// <summary>Focuses the entry, as the user's tap would, and types the text into it.</summary>
    public static void Type(Entry entry, string text)
    {
        if (entry.Parent is Element root)
        {
            while (root.Parent != null) root = root.Parent;
            foreach (var other in Descendants(root).OfType<VisualElement>().Where(v => v.IsFocused && v != entry))
                ((IView)other).IsFocused = false;
        }
        ((IView)entry).IsFocused = true;
        entry.Text = text;
    }

    /// <summary>The rows the list shows: its template built for each item, the item as binding context.</summary>
    public IReadOnlyList<View> Rows(CollectionView list)
    {
        var cache = _rows.GetOrCreateValue(list);
        if (!ReferenceEquals(cache.Source, list.ItemsSource))
        {
            cache.Source = list.ItemsSource;
            cache.Views.Clear();
        }
        var rows = new List<View>();
        foreach (var item in list.ItemsSource?.Cast<object>() ?? [])
        {
            if (!cache.Views.TryGetValue(item, out var row))
            {
                var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                row = (View)template.CreateContent();
                row.BindingContext = item;
                row.Parent = list;
                cache.Views[item] = row;
            }
            rows.Add(row);
        }
        return rows;
    }

    private sealed class RowCache
    {
        public IEnumerable? Source;
        public readonly Dictionary<object, View> Views = new(ReferenceEqualityComparer.Instance);
    }

    /// <summary>The element and everything under it, the rows of its lists included.</summary>
    public static IEnumerable<Element> Descendants(Element root)
    {
        yield return root;
        foreach (var child in ((IVisualTreeElement)root).GetVisualChildren().OfType<Element>())
            foreach (var e in Descendants(child))
                yield return e;
    }

    /// <summary>The texts a person sees on the page: visible labels, buttons, entries and list rows.</summary>
    public IEnumerable<string> VisibleTexts(Element root)
    {
        if (root is VisualElement { IsVisible: false }) yield break;
        var text = root switch
        {
            Label l => l.Text,
            Button b => b.Text,
            Entry e => string.IsNullOrEmpty(e.Text) ? null : e.Text,
            _ => null
        };
        if (!string.IsNullOrWhiteSpace(text)) yield return text;
        var children = root is CollectionView list ? Rows(list).Cast<IVisualTreeElement>() : ((IVisualTreeElement)root).GetVisualChildren();
        foreach (var child in children.OfType<Element>())
            foreach (var t in VisibleTexts(child))
                yield return t;
    }

    // --- What the platform serves to the app's handlers -----------------------------------

    /// <summary>The app's services, plus what the platform provides: animations, alerts, prompts.</summary>
    private sealed class PlatformServices(IServiceProvider app, HeadlessPlatform platform) : IServiceProvider, IKeyedServiceProvider
    {
        private readonly IAnimationManager _animations = new AnimationManager(new UiTicker(_loop!));

        public object? GetService(Type serviceType) =>
            serviceType == typeof(IAnimationManager) ? _animations : app.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey) => serviceKey switch
        {
            "Microsoft.Maui.Controls.DisplayAlert" => new Func<Page, AlertArguments, Task<bool>>(platform.ShowAlert),
            "Microsoft.Maui.Controls.DisplayPrompt" => new Func<Page, PromptArguments, Task<string>>(platform.ShowPrompt),
            _ => (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey)
        };

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} keyed {serviceKey}");
    }

    /// <summary>Animation frames, ticked on the UI thread.</summary>
    private sealed class UiTicker : Ticker
    {
        private readonly IDispatcherTimer _timer;

        public UiTicker(IDispatcher dispatcher)
        {
            _timer = dispatcher.CreateTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(16);
            _timer.Tick += (_, _) => Fire?.Invoke();
        }

        public override bool IsRunning => _timer.IsRunning;
        public override void Start() => _timer.Start();
        public override void Stop() => _timer.Stop();
    }

    /// <summary>
    /// The platform's view of the window and of its root page. Navigation requests complete at
    /// once, as a platform does when its transition ends.
    /// </summary>
    private sealed class PlatformHandler(IMauiContext context) : IViewHandler
    {
        public IMauiContext? MauiContext { get; private set; } = context;
        public IElement? VirtualView { get; private set; }
        IView? IViewHandler.VirtualView => VirtualView as IView;
        public object? PlatformView => VirtualView;
        public object? ContainerView => null;
        public bool HasContainer { get; set; }

        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void DisconnectHandler() => VirtualView = null;
        public Size GetDesiredSize(double widthConstraint, double heightConstraint) => new(widthConstraint, heightConstraint);
        public void PlatformArrange(Rect frame) { }

        public void Invoke(string command, object? args = null)
        {
            if (command == nameof(IStackNavigation.RequestNavigation) && VirtualView is IStackNavigation stack && args is NavigationRequest request)
                stack.NavigationFinished(request.NavigationStack);
        }
    }
}
