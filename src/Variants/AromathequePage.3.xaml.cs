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
