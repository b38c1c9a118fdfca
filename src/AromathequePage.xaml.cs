/*
 * Shows a searchable, filterable list of aromas loaded through AromaDbService and edits them in an
 * in-page popup. Each appearance reloads aromas and manufacturers. If either table comes back
 * empty, it first seeds a sample aroma or three manufacturers, then re-applies the filters. The
 * shared field _selectedArome links the steps: the add button or a double-tapped row sets it, save
 * writes the popup fields into it, and cancel clears it. Save and delete persist through the
 * service, hide the popup and reload both lists.
 */
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CALTAZO.Models;
using CALTAZO.Services;

namespace CALTAZO;

public partial class AromathequePage : ContentPage
{
    /// <summary>
    /// Every read and write goes through this service. It is also handed on to CommandePage.
    /// </summary>
    private readonly AromaDbService _dbService;
    /// <summary>
    /// In-memory copy that ApplyFilters queries. It is replaced on every reload.
    /// </summary>
    private List<Arome> _allAromes = new();
    private List<Fabricant> _allFabricants = new();
    /// <summary>
    /// The aroma open in the popup. When adding, it is a fresh Arome that only reaches the database
    /// on save.
    /// </summary>
    private Arome? _selectedArome;

    public AromathequePage(AromaDbService dbService)
    {
        InitializeComponent();
        // Set after InitializeComponent, because the generated AromaList field is only assigned
        // there.
        AromaList.ItemTemplate = CreateItemTemplate();
        _dbService = dbService;

        // Fixed family names. On edit, the stored Famille is matched against these strings by
        // SelectedItem.
        PickerFamille.ItemsSource = new List<string> { "Fleurie", "Fruité", "Herbacé", "Boisé", "Épicé", "Agrume", "Gourmand", "Résineux", "Terreux" };
    }

    public AromathequePage() : this(new AromaDbService()) { }

    /// <summary>
    /// Being async void, any exception not caught here would escape the page. Load failures are
    /// logged and shown with the full exception text.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        LoggerService.Log("Aromatheque: OnAppearing", "INFO");
        try
        {
            await ChargerDonnees();
        }
        catch (Exception ex)
        {
            LoggerService.LogError("CRASH AROMATHEQUE CHARGEMENT", ex);
            await DisplayAlert("Erreur", ex.ToString(), "OK");
        }
    }

    private async Task ChargerDonnees()
    {
        _allAromes = await _dbService.GetAromesAsync();
        _allFabricants = await _dbService.GetFabricantsAsync();

        // The sample aroma is saved and then re-read, so the list holds it as stored.
        if (_allAromes.Count == 0)
        {
            await _dbService.SaveAromeAsync(new Arome
            {
                Nom = "Exemple Arôme",
                NomLatin = "Lavandula Angustifolia",
                Famille = "Fleurie",
                Reference = "DEMO-001",
                StockKg = 1.0,
                SeuilAlerteKg = 0.5,
                Fabricant = "BioAroma",
                Densite = 0.9
            });
            _allAromes = await _dbService.GetAromesAsync();
        }

        if (_allFabricants.Count == 0)
        {
            await _dbService.SaveFabricantAsync(new Fabricant { Nom = "BioAroma" });
            await _dbService.SaveFabricantAsync(new Fabricant { Nom = "PhytoScience" });
            await _dbService.SaveFabricantAsync(new Fabricant { Nom = "Générique" });
            _allFabricants = await _dbService.GetFabricantsAsync();
        }

        // Re-filters the fresh data with whatever search text and boxes are currently set.
        ApplyFilters();
    }

    private void OnAddAromeClicked(object sender, EventArgs e)
    {
        _selectedArome = new Arome();
        EditNom.Text = string.Empty;
        EditNomLatin.Text = string.Empty;
        EditRef.Text = string.Empty;
        EditStock.Text = string.Empty;
        // New aromas start with a 0.5 kg threshold and density 1.0 unless the user edits them.
        EditSeuil.Text = "0.5";
        EditDensite.Text = "1.0";
        // Reassigned so the picker shows the manufacturers from the latest reload. Index -1 leaves
        // nothing selected.
        PickerFab.ItemsSource = _allFabricants;
        PickerFab.SelectedIndex = -1;
        PickerFamille.SelectedIndex = -1;
        PopupEdit.IsVisible = true;
    }

    private async void OnCommandeClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CommandePage(_dbService));
    }

    private void OnFilterChanged(object sender, EventArgs e)
    {
        ApplyFilters();
    }

    private void ApplyFilters()
    {
        IEnumerable<Arome> query = _allAromes;

        // The keyword is trimmed and lower-cased, then matched as a substring of the name or
        // reference. For example, "demo" matches reference "DEMO-001". Null names or references
        // simply don't match.
        var keyword = (SearchEntry.Text ?? string.Empty).Trim().ToLowerInvariant();
        if (!string.IsNullOrWhiteSpace(keyword))
        {
            query = query.Where(a =>
                (a.Nom?.ToLowerInvariant().Contains(keyword) ?? false) ||
                (a.Reference?.ToLowerInvariant().Contains(keyword) ?? false));
        }

        // Each ticked family box narrows the list, ticked boxes combining with OR by family name
        // contained; "Frais" also matches any family containing "Menth".
        if (ChkFruite.IsChecked || ChkGourmand.IsChecked || ChkBonbon.IsChecked || ChkComplexe.IsChecked || ChkFrais.IsChecked)
            query = query.Where(a =>
                (ChkFruite.IsChecked && (a.Famille ?? "").Contains("Fruité")) ||
                (ChkGourmand.IsChecked && (a.Famille ?? "").Contains("Gourmand")) ||
                (ChkBonbon.IsChecked && (a.Famille ?? "").Contains("Bonbon")) ||
                (ChkComplexe.IsChecked && (a.Famille ?? "").Contains("Complexe")) ||
                (ChkFrais.IsChecked && ((a.Famille ?? "").Contains("Frais") || (a.Famille ?? "").Contains("Menth"))));

        // Materialised once, so the list and the count shown come from the same result.
        var filtered = query.ToList();
        AromaList.ItemsSource = filtered;
        LblCount.Text = $"{filtered.Count}";
    }

    private void OnResetClicked(object sender, EventArgs e)
    {
        SearchEntry.Text = string.Empty;
        ChkFruite.IsChecked = false;
        ChkGourmand.IsChecked = false;
        ChkBonbon.IsChecked = false;
        ChkComplexe.IsChecked = false;
        ChkFrais.IsChecked = false;
        ApplyFilters();
    }

    private void OnItemDoubleTapped(object sender, TappedEventArgs e)
    {
        // The tapped view's binding context is the row's Arome. A tap on anything else leaves
        // nothing selected and opens no popup.
        _selectedArome = (sender as BindableObject)?.BindingContext as Arome;
        if (_selectedArome == null) return;

        EditNom.Text = _selectedArome.Nom;
        EditNomLatin.Text = _selectedArome.NomLatin;
        EditRef.Text = _selectedArome.Reference;
        PickerFamille.SelectedItem = _selectedArome.Famille;

        PickerFab.ItemsSource = _allFabricants;
        // Manufacturers are stored by name, so the picker entry is found by name. An unknown name
        // leaves the picker empty.
        var matched = _allFabricants.FirstOrDefault(f => f.Nom == _selectedArome.Fabricant);
        if (matched != null) PickerFab.SelectedItem = matched;
        else PickerFab.SelectedIndex = -1;

        // Invariant culture with "0.###" writes a dot separator and the three decimals (grams) that
        // the list shows, e.g. 1.256 as "1.256", which ParseDouble reads back.
        EditStock.Text = _selectedArome.StockKg.ToString("0.###", CultureInfo.InvariantCulture);
        EditSeuil.Text = _selectedArome.SeuilAlerteKg.ToString("0.###", CultureInfo.InvariantCulture);
        // A zero or negative stored density is shown as 1.0.
        EditDensite.Text = (_selectedArome.Densite > 0 ? _selectedArome.Densite : 1.0).ToString("0.###", CultureInfo.InvariantCulture);

        PopupEdit.IsVisible = true;
    }

    private async void OnSavePopupClicked(object sender, EventArgs e)
    {
        if (_selectedArome == null) return;

        _selectedArome.Nom = (EditNom.Text ?? string.Empty).Trim();
        _selectedArome.NomLatin = (EditNomLatin.Text ?? string.Empty).Trim();
        _selectedArome.Reference = (EditRef.Text ?? string.Empty).Trim();
        // The family is only overwritten when one is picked, so an unpicked picker keeps the old
        // value.
        if (PickerFamille.SelectedItem != null)
            _selectedArome.Famille = PickerFamille.SelectedItem.ToString() ?? string.Empty;

        // "Générique" is used only when no manufacturer is picked and none was stored before.
        if (PickerFab.SelectedItem is Fabricant selFab)
            _selectedArome.Fabricant = selFab.Nom;
        else if (string.IsNullOrWhiteSpace(_selectedArome.Fabricant))
            _selectedArome.Fabricant = "Générique";

        // Blank or unparsable fields keep the aroma's current value instead of writing zero.
        _selectedArome.StockKg = ParseDouble(EditStock.Text, _selectedArome.StockKg);
        _selectedArome.SeuilAlerteKg = ParseDouble(EditSeuil.Text, _selectedArome.SeuilAlerteKg);
        // Density is floored at 0.0001, so an entry of "0" or "-2" is saved as 0.0001.
        _selectedArome.Densite = Math.Max(0.0001, ParseDouble(EditDensite.Text, _selectedArome.Densite));

        await _dbService.SaveAromeAsync(_selectedArome);
        PopupEdit.IsVisible = false;
        await ChargerDonnees();
    }

    private async void OnDeletePopupClicked(object sender, EventArgs e)
    {
        // Deletion only happens after the user confirms with "Oui".
        if (_selectedArome != null && await DisplayAlert("Attention", "Supprimer ?", "Oui", "Non"))
        {
            await _dbService.DeleteAromeAsync(_selectedArome);
            PopupEdit.IsVisible = false;
            await ChargerDonnees();
        }
    }

    private void OnCancelPopupClicked(object sender, EventArgs e)
    {
        PopupEdit.IsVisible = false;
        // Popup edits are discarded here, because the aroma's fields are only written on save.
        _selectedArome = null;
    }

    private async void OnRetourClicked(object sender, EventArgs e) => await Navigation.PopAsync();

    /// <summary>
    /// Commas become dots before an invariant-culture parse, so "1,5" reads as 1.5. Mixed
    /// separators fail, though: "1.234,5" becomes "1.234.5" and the fallback is returned.
    /// </summary>
    private double ParseDouble(string? input, double fallback)
    {
        if (string.IsNullOrWhiteSpace(input)) return fallback;
        input = input.Trim().Replace(',', '.');
        return double.TryParse(input, NumberStyles.Any, CultureInfo.InvariantCulture, out var val) ? val : fallback;
    }
}
