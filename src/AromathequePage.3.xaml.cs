using CALTAZO.MAUI.Shared.Data;
using Microsoft.Maui.Controls.Shapes;
using System.Collections.ObjectModel;

namespace CALTAZO;

public partial class AromathequePage : ContentPage
{
    private ObservableCollection<AromathequeViewModel> _items;

    public AromathequePage()
    {
        InitializeComponent();
        _items = new ObservableCollection<AromathequeViewModel>();
        _inventoryList.ItemsSource = _items;
        _inventoryList.ItemTemplate = CreateItemTemplate();
        
        // Fires on every Clear and Add, so the count label drops to zero and then climbs while a
        // reload runs.
        _items.CollectionChanged += (s, e) => UpdateCount();
        
        _btnAdd.Clicked += async (s, e) => await AddItem();
        // The spinner is cleared only after the reload finishes, so it stays visible for the whole
        // fetch.
        _refresh.Refreshing += async (s, e) => { await LoadData(); _refresh.IsRefreshing = false; };
        
        // A constructor cannot await, so loading starts here and completes after the page is
        // built.
        LoadData();
    }

    private DataTemplate CreateItemTemplate() => new DataTemplate(() =>
    {
        var row = new Border { StrokeThickness = 0, Padding = new Thickness(15, 12), Margin = new Thickness(0, 0, 5, 1) };
        // The Normal state has no setters, so outside hover the bound RowColor applies and
        // PointerOver overrides it.
        row.SetBinding(VisualElement.BackgroundColorProperty, "RowColor");

        var doubleTap = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
        doubleTap.Tapped += OnItemDoubleTapped;
        row.GestureRecognizers.Add(doubleTap);

        var pointerOver = new VisualState { Name = "PointerOver" };
        pointerOver.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromArgb("#F0F8FF") });
        var states = new VisualStateGroup { Name = "CommonStates" };
        states.States.Add(new VisualState { Name = "Normal" });
        states.States.Add(pointerOver);
        VisualStateManager.GetVisualStateGroups(row).Add(states);

        // Star widths 0.8 : 2 : 1.5 : 1 split 5.3 shares, so the names column gets about 38% of
        // the row.
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(0.8, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(1.5, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star))
            }
        };

        var reference = new Label { FontSize = 13, VerticalOptions = LayoutOptions.Center };
        reference.SetBinding(Label.TextProperty, "Reference");
        reference.SetDynamicResource(Label.TextColorProperty, "Gray500");
        grid.Add(reference, 0);

        var names = new VerticalStackLayout { VerticalOptions = LayoutOptions.Center };
        var name = new Label { FontAttributes = FontAttributes.Bold, FontSize = 14 };
        name.SetBinding(Label.TextProperty, "Nom");
        name.SetDynamicResource(Label.TextColorProperty, "LabDarkText");
        names.Add(name);
        var latin = new Label { FontAttributes = FontAttributes.Italic, FontSize = 11 };
        latin.SetBinding(Label.TextProperty, "NomLatin");
        latin.SetDynamicResource(Label.TextColorProperty, "Gray400");
        names.Add(latin);
        var lowStock = new Label { Text = "⚠\uFE0F Stock Bas", TextColor = Colors.Red, FontSize = 10, FontAttributes = FontAttributes.Bold };
        lowStock.SetBinding(VisualElement.IsVisibleProperty, "IsLowStock");
        names.Add(lowStock);
        grid.Add(names, 1);

        var family = new Label { FontSize = 11, FontAttributes = FontAttributes.Bold };
        family.SetBinding(Label.TextProperty, "Famille");
        family.SetDynamicResource(Label.TextColorProperty, "LabPrimary");
        var familyBadge = new Border
        {
            BackgroundColor = Color.FromArgb("#E0F2F1"),
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            Padding = new Thickness(8, 2),
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(5) },
            Content = family
        };
        grid.Add(familyBadge, 2);

        var stock = new Label { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontSize = 13 };
        stock.SetBinding(Label.TextProperty, "StockKgStr");
        stock.SetDynamicResource(Label.TextColorProperty, "LabDarkText");
        grid.Add(stock, 3);

        row.Content = grid;
        return row;
    });

    private void OnItemDoubleTapped(object? sender, EventArgs e)
    {
        // The recognizer sits on the row Border, so the sender is that Border and its
        // BindingContext is the item.
        if (sender is Border border && border.BindingContext is AromathequeViewModel vm)
        {
            CopyToClipboard(vm.Reference, vm.DisplayName);
        }
    }

    private void OnRowTapped(object? sender, TappedEventArgs e)
    {
    }

    private async void CopyToClipboard(string reference, string name)
    {
        await Clipboard.Default.SetTextAsync(reference);
        await DisplayAlert("Copied!", $"{name}\nReference {reference} on press-papier.", "OK");
    }

    private void UpdateCount()
    {
        // With 0 or 1 items the label reads "produit", and from 2 up it reads "produits".
        _lblCount.Text = $"{_items.Count} produit{(_items.Count > 1 ? "s" : "")}";
    }

    private async Task LoadData()
    {
        // The list is emptied first so a reload never duplicates rows.
        _items.Clear();
        var items = await DbService.GetAromathequeDisplayAsync();
        foreach (var i in items) _items.Add(i);
    }

    private async Task AddItem()
    {
        // An empty or non-numeric stock becomes 0 and the threshold becomes 15.0. The Type default
        // applies only when Text is null, not when it is "".
        var aro = new Aromatheque 
        { 
            Type = _eType.Text ?? "Huile Essentielle", 
            NomLatin = _eLatin.Text, 
            NomCommun = _eCommun.Text, 
            StockKg = double.TryParse(_eStock.Text, out var s) ? s : 0,
            SeuilAlerte = double.TryParse(_eAlerte.Text, out var sa) ? sa : 15.0
        };
        
        // Dates are parsed in the current culture and labelled UTC without conversion, so the
        // entered clock time is kept as is.
        if (!string.IsNullOrEmpty(_eAchat.Text))
            aro.DateAchat = DateTime.SpecifyKind(DateTime.Parse(_eAchat.Text), DateTimeKind.Utc);
        if (!string.IsNullOrEmpty(_eExp.Text))
            aro.DatePeremption = DateTime.SpecifyKind(DateTime.Parse(_eExp.Text), DateTimeKind.Utc);

        await DbService.CreateAromathequeAsync(aro);
        
        _eType.Text = _eLatin.Text = _eCommun.Text = _eStock.Text = _eAlerte.Text = _eAchat.Text = _eExp.Text = "";
        
        await LoadData();
        UpdateCount();
    }
}
