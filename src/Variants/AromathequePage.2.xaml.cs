using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;

namespace CALTAZO;

/// <summary>
/// Page Aromathèque — gestion du stock et des références des arômes.
/// La mise en page est construite en C#.
/// </summary>
public partial class AromathequePage : ContentPage
{
    // Listes chargées depuis la DB
    private List<CALTAZO.Essentials.OdooProduct> _allProducts = new();
    private List<CALTAZO.Essentials.OdooProduct> _filteredProducts = new();
    private bool _isLoading = true;
    private CALTAZO.Essentials.OdooProduct? _selectedProductFromList = null;

    // getter null-safe du convertisseur global
    public CALTAZO.Essentials.ConvertisseurService Convertisseur => CALTAZO.Essentials.ConvertisseurService.Instance;

    public AromathequePage()
    {
        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The token is loaded before the products are requested.
        await CALTAZO.Essentials.AuthenticationService.LoadTokenAsync();
        await LoadDataAsync();
    }

    private async Task LoadDataAsync()
    {
        _isLoading = true;
        try
        {
            // Chargement depuis la DB via RequestProductsAsync
            _allProducts = await CALTAZO.Essentials.ApiClient.RequestProductsAsync();
        }
        catch (Exception ex)
        {
            // A failed load is only logged. The previous list stays and FilterList still runs on
            // it.
            Console.WriteLine($"[Aromathèque] Erreur chargement: {ex.Message}");
        }
        finally
        {
            // Cleared before FilterList so the list refreshes even after an error.
            _isLoading = false;
        }
        FilterList();
    }

    // ─── ACTIONS ────────────────────────────────────────────────
    private async void OnRetourClicked(object? s, EventArgs e) => await Shell.Current.GoToAsync("..");
    private void OnFilterChanged(object? s, EventArgs e) => FilterList();

    private void OnOpenEditPopup(object? s, EventArgs e)
    {
        if (_selectedProductFromList == null) return;
        EditNom.Text = _selectedProductFromList.Name;
        EditNomLatin.Text = _selectedProductFromList.NomLatin ?? "";
        EditRef.Text = _selectedProductFromList.Ref ?? "";
        // The picker sources are reassigned on every opening, so they show whatever lists
        // ApiClient holds at that moment.
        PickerFamille.ItemsSource = CALTAZO.Essentials.ApiClient._familyTags;
        PickerFamille.SelectedItem = _selectedProductFromList.FamilyOlfactive;
        PickerFab.ItemsSource = CALTAZO.Essentials.ApiClient._fournisseurs;
        PickerFab.SelectedItem = _selectedProductFromList.Manufacturer;
        // No density shows an empty field, while no stock or threshold shows 0.
        EditDensite.Text = _selectedProductFromList.Density?.ToString() ?? "";
        EditStock.Text = _selectedProductFromList.StockKg?.ToString() ?? "0";
        EditSeuil.Text = _selectedProductFromList.MinStockKg?.ToString() ?? "0";
        PopupEdit.IsVisible = true;
    }

    private void OnCancelPopupClicked(object? s, EventArgs e) => PopupEdit.IsVisible = false;

    private async Task CreateNewAromeAsync()
    {
        var newArome = new CALTAZO.Essentials.OdooProduct
        {
            Id = _allProducts.Count > 0 ? _allProducts.Max(p => p.Id) + 1 : 1,
            Name = "Nouvel arôme",
            NomLatin = "",
            Ref = "",
            CategoryName = "Arome",
            Density = 1.0,
            StockKg = 0,
            MinStockKg = 5.0,
            FamilyOlfactive = CALTAZO.Essentials.ApiClient.GetFamilleNameFromCategId(CALTAZO.Essentials.ApiClient._familleMap.ContainsKey(13) ? 13 : 0),
            Manufacturer = CALTAZO.Essentials.ApiClient.GetFournisseurGroupFromPartnerId(CALTAZO.Essentials.ApiClient._fournisseurMap.ContainsKey(1) ? 1 : 0),
            TracabiliteLots = new(),
            PrixParPalier = new()
        };

        // The product joins the list before the popup is filled. Cancelling leaves it in the list
        // under the name "Nouvel arôme".
        _allProducts.Add(newArome);
        _selectedProductFromList = newArome;

        // The name fields start blank while the product keeps its default values, so saving with
        // blank fields stores empty text.
        EditNom.Text = "";
        EditNomLatin.Text = "";
        EditRef.Text = "";
        PickerFamille.ItemsSource = CALTAZO.Essentials.ApiClient._familyTags;
        PickerFamille.SelectedItem = newArome.FamilyOlfactive;
        PickerFab.ItemsSource = CALTAZO.Essentials.ApiClient._fournisseurs;
        PickerFab.SelectedItem = newArome.Manufacturer;
        EditDensite.Text = "1.0";
        EditStock.Text = "0";
        EditSeuil.Text = "5.0";
        PopupEdit.IsVisible = true;

        FilterList();
    }

    private async void OnSavePopupClicked(object? s, EventArgs e)
    {
        if (_selectedProductFromList == null) return;

        // Nothing is changed until the user confirms. Answering "Non" leaves the popup open with
        // its edits.
        var res = await Shell.Current.DisplayAlertAsync("Assistant", "Enregistrer les modifications de cet arôme ?", "Oui", "Non");
        if (!res) return;

        _selectedProductFromList.Name = EditNom.Text;
        _selectedProductFromList.NomLatin = EditNomLatin.Text;
        // Stores the pickers' display text, or an empty string when nothing is selected.
        _selectedProductFromList.FamilyOlfactive = PickerFamille.SelectedItem?.ToString() ?? "";
        _selectedProductFromList.Manufacturer = PickerFab.SelectedItem?.ToString() ?? "";
        _selectedProductFromList.Ref = EditRef.Text;
        // Text that fails to parse falls back to 1.0 for density and 0 for stock and threshold.
        // The parse uses the current culture, so a decimal comma or point may be rejected
        // depending on the machine.
        _selectedProductFromList.Density = double.TryParse(EditDensite.Text, out double d) ? d : 1.0;
        _selectedProductFromList.StockKg = double.TryParse(EditStock.Text, out double st) ? st : 0;
        _selectedProductFromList.MinStockKg = double.TryParse(EditSeuil.Text, out double se) ? se : 0;

        PopupEdit.IsVisible = false;
        FilterList();
    }

    private async void OnDeletePopupClicked(object? s, EventArgs e)
    {
        if (_selectedProductFromList == null) return;
        string nom = _selectedProductFromList.Name;

        var res = await Shell.Current.DisplayAlertAsync("⚠️ Suppression", $"Supprimer définitivement l'arôme '{nom}' ?", "Supprimer", "Annuler");
        if (!res) return;

        // Only the in-memory list is changed here.
        _allProducts.Remove(_selectedProductFromList);
        PopupEdit.IsVisible = false;
        FilterList();
    }

    private async void OnCommandeClicked(object? s, EventArgs e) => await Shell.Current.GoToAsync("ReassortPage");
    private async void OnAddAromeClicked(object? s, EventArgs e) => await CreateNewAromeAsync();

    private void OnResetClicked(object? s, EventArgs e)
    {
        SearchEntry.Text = "";
        ChkFruite.IsChecked = false;
        ChkGourmand.IsChecked = false;
        ChkBonbon.IsChecked = false;
        ChkComplexe.IsChecked = false;
        ChkFrais.IsChecked = false;
        FilterList();
    }

    private void FilterList()
    {
        // Returns while a load is in progress so partly loaded data never reaches the list.
        // LoadDataAsync calls this once itself after clearing the flag.
        if (_isLoading) return;

        // Lower-cased once so the search is case-insensitive. An empty box skips the text filter.
        string query = (SearchEntry.Text ?? "").ToLower();
        bool onlyFruit = ChkFruite.IsChecked;
        bool onlyGourm = ChkGourmand.IsChecked;
        bool onlyBonb = ChkBonbon.IsChecked;
        bool onlyComp = ChkComplexe.IsChecked;
        bool onlyFrais = ChkFrais.IsChecked;

        // Filtre : uniquement les arômes (DB Aromathèque)
        var filtered = _allProducts.Where(p =>
            p.DisplayAsAssistantDisplay() && 
            !p.Category.ToUpper().Contains("FLACON") && 
            !p.Category.ToUpper().Contains("EMBALLAGE") && 
            !p.Name.ToUpper().StartsWith("FLACON") && 
            !p.Name.ToLower().Contains("etui") && 
            !p.Name.ToLower().Contains("étui") && 
            !p.Category.ToUpper().Contains("ETUI") && 
            !p.Category.ToUpper().Contains("ÉTUI") && 
            !p.Name.Contains("Plan:") &&
            (p.PlanName ?? "").Contains("Aromathèque")
        );

        if (!string.IsNullOrEmpty(query))
        {
            filtered = filtered.Where(p =>
                (p.Name ?? "").ToLower().Contains(query) ||
                (p.NomLatin ?? "").ToLower().Contains(query) ||
                (p.Ref ?? "").ToLower().Contains(query) ||
                (p.FamilyOlfactive ?? "").ToLower().Contains(query)
            );
        }

        // When no family box is ticked, every family passes. Ticked boxes combine with OR: Fruité
        // and Gourmand together show both families. "Frais" also matches any family containing
        // "Menth".
        if (onlyFruit || onlyGourm || onlyBonb || onlyComp || onlyFrais)
        {
            filtered = filtered.Where(p =>
                (onlyFruit && (p.FamilyOlfactive ?? "").Contains("Fruité")) ||
                (onlyGourm && (p.FamilyOlfactive ?? "").Contains("Gourmand")) ||
                (onlyBonb && (p.FamilyOlfactive ?? "").Contains("Bonbon")) ||
                (onlyComp && (p.FamilyOlfactive ?? "").Contains("Complexe")) ||
                (onlyFrais && ((p.FamilyOlfactive ?? "").Contains("Frais") || (p.FamilyOlfactive ?? "").Contains("Menth")))
            );
        }

        _filteredProducts = filtered.ToList();
        LblCount.Text = _filteredProducts.Count.ToString();
        AromaList.ItemsSource = _filteredProducts;
    }
}
