/*
 * Edits the composition of one recipe. Each aroma line keeps its percentage, its volume in mL and
 * its weight in grams consistent with the recipe's target total and the line's density.
 * ChargerDonnees fills the stock list and the recipe lines. Each Entry handler parses its text,
 * recomputes the line's other quantities while _isCalculating is set, then calls UpdateTotaux to
 * refresh the footer sums. Lines are added from the stock list and removed with a button. Only
 * deletions of stored lines reach the database at once; everything else is written when Save is
 * pressed.
 */
using CALTAZO.Models;
using CALTAZO.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace CALTAZO;

public partial class RecetteEditorPage : ContentPage
{
    private readonly AromaDbService _dbService;
    private Recette _currentRecette;
    /// <summary>
    /// ItemsSource of ListComposition, so Add and Remove show up in the list at once; every footer
    /// total is summed from this collection.
    /// </summary>
    private ObservableCollection<LigneRecette> _lignesRecette = new();
    /// <summary>
    /// Unfiltered stock; the search handler always filters from this list, so clearing the search
    /// restores every aroma.
    /// </summary>
    private List<Arome> _allStock = new();

    // Protection anti-boucle
    private bool _isCalculating = false;

    // Densité par défaut
    private const double DEFAULT_DENSITY = 1.0;

    public RecetteEditorPage(Recette recette, AromaDbService dbService)
    {
        InitializeComponent();
        _currentRecette = recette;
        _dbService = dbService;

        LblTitreRecette.Text = _currentRecette.Nom;
        // Written with the invariant culture so that ParseDouble reads it back the same way.
        EntryTotal.Text = _currentRecette.QuantiteTotale.ToString(CultureInfo.InvariantCulture);
        ListComposition.ItemsSource = _lignesRecette;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await ChargerDonnees();
    }

    private async Task ChargerDonnees()
    {
        _allStock = await _dbService.GetAromesAsync();
        ListStock.ItemsSource = _allStock;

        // Reloading runs on every appearance: the collection is cleared and refilled from the
        // database, so lines added since the last save are not kept.
        var lignes = await _dbService.GetLignesRecetteAsync(_currentRecette.Id);
        _lignesRecette.Clear();
        foreach (var l in lignes)
        {
            // A stored density of zero or less would make grams and mL conversions meaningless, so
            // it is replaced by 1.0 before display.
            if (l.Densite <= 0) l.Densite = DEFAULT_DENSITY;
            _lignesRecette.Add(l);
        }

        UpdateTotaux();
    }

    // --- Helpers ---
    private static double ParseDouble(string? txt)
    {
        // Empty or unparsable text yields 0; each caller decides what 0 means for its field.
        if (string.IsNullOrWhiteSpace(txt)) return 0;
        // Accepts a comma decimal separator: "1,5" becomes "1.5" and parses as 1.5.
        txt = txt.Replace(',', '.');
        return double.TryParse(txt, NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : 0;
    }

    private static double Clamp(double v, double min, double max)
        => Math.Max(min, Math.Min(max, v));

    private double GetDensity(LigneRecette ligne)
    {
        // Always returns a positive value, so dividing by the density in OnLineGrChanged cannot
        // divide by zero.
        if (ligne == null) return DEFAULT_DENSITY;
        return ligne.Densite <= 0 ? DEFAULT_DENSITY : ligne.Densite;
    }

    // --- Recalcul global quand Total final change ---
    private void OnTotalChanged(object sender, TextChangedEventArgs e)
    {
        if (_isCalculating) return;

        double total = ParseDouble(e.NewTextValue);
        // A zero, negative or unreadable total is ignored, and the lines keep their last values.
        if (total <= 0) return;

        _currentRecette.QuantiteTotale = total;

        // While the flag is set, any TextChanged raised by bound entries as line values change
        // returns early, so one edit does not trigger a chain of recalculations.
        _isCalculating = true;
        foreach (var ligne in _lignesRecette)
        {
            // Percentages stay fixed and volumes and weights follow: a total of 30 at 20% gives 6
            // mL, and with density 1.05 that is 6.3 g.
            double d = GetDensity(ligne);

            // mL = % * total / 100
            ligne.VolumeMl = Math.Round(ligne.Pourcentage * total / 100.0, 2);
            // g = mL * densité
            ligne.PoidsGr = Math.Round(ligne.VolumeMl * d, 2);
        }
        _isCalculating = false;

        UpdateTotaux();
    }

    // --- Changement densité ---
    private void OnLineDensityChanged(object sender, TextChangedEventArgs e)
    {
        if (_isCalculating) return;
        if (sender is not Entry entry) return;
        if (entry.BindingContext is not LigneRecette ligne) return;

        // An invalid or non-positive density falls back to 1.0. Only the weight is recomputed;
        // volume and percentage stay as they were.
        double d = ParseDouble(e.NewTextValue);
        if (d <= 0) d = DEFAULT_DENSITY;

        _isCalculating = true;
        ligne.Densite = d;
        ligne.PoidsGr = Math.Round(ligne.VolumeMl * d, 2);
        _isCalculating = false;

        UpdateTotaux();
    }

    // --- Grammes éditable : recalcule mL + % ---
    private void OnLineGrChanged(object sender, TextChangedEventArgs e)
    {
        if (_isCalculating) return;
        if (sender is not Entry entry) return;
        if (entry.BindingContext is not LigneRecette ligne) return;

        double g = ParseDouble(e.NewTextValue);

        _isCalculating = true;

        // g = mL * d  -> mL = g / d
        ligne.PoidsGr = g;

        double d = GetDensity(ligne);
        // Example: 12 g at density 1.2 gives 10 mL, and with a total of 50 that is 20%.
        ligne.VolumeMl = d > 0 ? Math.Round(g / d, 2) : 0;

        double total = _currentRecette.QuantiteTotale;
        // With no positive total the percentage is set to 0 rather than divided by zero.
        ligne.Pourcentage = total > 0 ? Math.Round(ligne.VolumeMl / total * 100.0, 2) : 0;

        _isCalculating = false;

        UpdateTotaux();
    }

    // --- mL éditable : recalcule g + % ---
    private void OnLineMlChanged(object sender, TextChangedEventArgs e)
    {
        if (_isCalculating) return;
        if (sender is not Entry entry) return;
        if (entry.BindingContext is not LigneRecette ligne) return;

        double ml = ParseDouble(e.NewTextValue);

        _isCalculating = true;

        ligne.VolumeMl = ml;

        double d = GetDensity(ligne);
        ligne.PoidsGr = Math.Round(ml * d, 2);

        double total = _currentRecette.QuantiteTotale;
        ligne.Pourcentage = total > 0 ? Math.Round(ml / total * 100.0, 2) : 0;

        _isCalculating = false;

        UpdateTotaux();
    }

    // --- % éditable : recalcule mL + g ---
    private void OnLinePctChanged(object sender, TextChangedEventArgs e)
    {
        if (_isCalculating) return;
        if (sender is not Entry entry) return;
        if (entry.BindingContext is not LigneRecette ligne) return;

        double pct = ParseDouble(e.NewTextValue);
        // Keeps a single line between 0 and 100%; the sum over all lines can still exceed 100,
        // which UpdateTotaux shows in red.
        pct = Clamp(pct, 0, 100);

        double total = _currentRecette.QuantiteTotale;

        _isCalculating = true;

        ligne.Pourcentage = pct;

        // mL = total * pct / 100
        ligne.VolumeMl = total > 0 ? Math.Round((total * pct) / 100.0, 2) : 0;

        // PoidsGr = mL * densité
        double d = GetDensity(ligne);
        ligne.PoidsGr = Math.Round(ligne.VolumeMl * d, 2);

        _isCalculating = false;

        UpdateTotaux();
    }

    // --- Boutons ⇒100 : complète la ligne pour atteindre 100% ---
    private async void OnFillTo100Clicked(object sender, EventArgs e)
    {
        if (_isCalculating) return;
        if ((sender as Button)?.CommandParameter is not LigneRecette ligne) return;

        // Adds the gap to 100% onto this line: the sum is 85 and the line is at 10, so the line
        // goes to 25%. With a total of 50 that is 12.5 mL, and at density 1.2 it is 15 g.
        double currentSum = _lignesRecette.Sum(x => x.Pourcentage);

        double delta = 100.0 - currentSum;
        if (Math.Abs(delta) < 0.0001) return;

        _isCalculating = true;

        double newPct = ligne.Pourcentage + delta;

        // on évite de passer négatif
        if (newPct < 0)
        {
            // The flag is cleared before the alert is awaited, so the other handlers keep working
            // while the dialog is open.
            _isCalculating = false;
            await DisplayAlert("Impossible", "La recette dépasse trop 100% : la ligne sélectionnée devrait passer en négatif.\nRéduis un peu les autres pour revenir proche de 100% puis réessaie.", "OK");
            return;
        }
        else
        {
            ligne.Pourcentage = Math.Round(newPct, 2);
        }

        double total = _currentRecette.QuantiteTotale;

        ligne.VolumeMl = total > 0 ? Math.Round((total * ligne.Pourcentage) / 100.0, 2) : 0;

        double d = GetDensity(ligne);
        ligne.PoidsGr = Math.Round(ligne.VolumeMl * d, 2);

        _isCalculating = false;

        UpdateTotaux();
    }

    // --- Ajout depuis le stock ---
    private void OnStockDoubleTapped(object sender, TappedEventArgs e)
    {
        var aromeSelectionne = (sender as VisualElement)?.BindingContext as Arome;
        if (aromeSelectionne == null) return;

        // An aroma already in the recipe is not added twice.
        if (_lignesRecette.Any(x => x.AromeId == aromeSelectionne.Id)) return;

        // New lines start at the aroma's stored density (1.0 when not positive) and zero
        // quantities; the user fills them in afterwards.
        double densite = aromeSelectionne.Densite > 0 ? aromeSelectionne.Densite : DEFAULT_DENSITY;
        var l = new LigneRecette
        {
            RecetteId = _currentRecette.Id,
            AromeId = aromeSelectionne.Id,
            NomArome = aromeSelectionne.Nom,

            Densite = densite,
            PoidsGr = 0,
            VolumeMl = 0,
            Pourcentage = 0
        };

        _lignesRecette.Add(l);
        UpdateTotaux();
    }

    // --- Suppression ---
    private async void OnDeleteLineClicked(object sender, EventArgs e)
    {
        var btn = sender as Button;
        if (btn?.CommandParameter is not LigneRecette ligne) return;

        _lignesRecette.Remove(ligne);

        // An Id of 0 marks a line never saved, so it only leaves the list.
        if (ligne.Id != 0)
            await _dbService.DeleteLigneRecetteAsync(ligne);

        UpdateTotaux();
    }

    // --- Footer totaux ---
    private void UpdateTotaux()
    {
        double mlSum = _lignesRecette.Sum(x => x.VolumeMl);
        double grSum = _lignesRecette.Sum(x => x.PoidsGr);
        double pctSum = _lignesRecette.Sum(x => x.Pourcentage);

        LblTotalMl.Text = $"{mlSum:F2}ml";
        LblTotalGr.Text = $"Total: {grSum:F2}g";
        LblTotalPercent.Text = $"{pctSum:F2}%";

        // warnings
        LblTotalMl.TextColor = (mlSum > _currentRecette.QuantiteTotale) ? Colors.Red : Colors.Gray;
        LblTotalPercent.TextColor = (pctSum > 100.0) ? Colors.Red : (Color)Microsoft.Maui.Controls.Application.Current.Resources["LabPrimary"];
    }

    // --- Save ---
    private async void OnSaveClicked(object sender, EventArgs e)
    {
        // The recipe is saved first, then each line in turn, with non-positive densities reset to
        // 1.0 once more before writing.
        await _dbService.SaveRecetteAsync(_currentRecette);
        foreach (var l in _lignesRecette)
        {
            if (l.Densite <= 0) l.Densite = DEFAULT_DENSITY;
            await _dbService.SaveLigneRecetteAsync(l);
        }
        await DisplayAlert("Succès", "Recette enregistrée", "OK");
    }

    // --- Retour ---
    private async void OnRetourClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    // --- Recherche stock ---
    private void OnSearchStockChanged(object sender, TextChangedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(e.NewTextValue))
        {
            ListStock.ItemsSource = _allStock;
        }
        else
        {
            // A case-insensitive substring match on the aroma name.
            string q = e.NewTextValue.ToLowerInvariant();
            ListStock.ItemsSource = _allStock.Where(a => a.Nom.ToLowerInvariant().Contains(q)).ToList();
        }
    }
}
