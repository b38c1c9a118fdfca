/*
 * Shows stored recipes split into two status tabs, Dev and Valid, and reloads them from the
 * database service each time the page appears. Loading fills the shared recipe list, seeds three
 * demo recipes when the store returns none, then calls ApplyFilter, which shows only recipes whose
 * Status equals the current tab. The tab buttons, the add prompt and the open action all work
 * through that list and the tab field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CALTAZO.Models;
using CALTAZO.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CALTAZO;

public partial class FormulateurPage : ContentPage
{
    private readonly AromaDbService _dbService;
    private List<Recette> _allRecettes = new();
    /// <summary>
    /// Holds the CommandParameter text of the last pressed tab button, compared by exact string
    /// equality with each recipe's Status.
    /// </summary>
    private string _currentTab = "Dev";

    public FormulateurPage() : this(new AromaDbService()) { }

    public FormulateurPage(AromaDbService dbService)
    {
        InitializeComponent();
        _dbService = dbService;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so the list is refreshed when navigating back from a pushed
        // page.
        await ChargerRecettes();
    }

    private async Task ChargerRecettes()
    {
        _allRecettes = await _dbService.GetRecettesAsync();

        // Données de démo si vide
        if (_allRecettes.Count == 0)
        {
            await _dbService.SaveRecetteAsync(new Recette { Nom = "Synergie Sommeil Profond", Description = "Mélange apaisant Lavande/Mandarine", Status = "Dev", DateCreation = DateTime.Now });
            await _dbService.SaveRecetteAsync(new Recette { Nom = "Baume du Tigre Maison", Description = "Pour les douleurs musculaires", Status = "Valid", DateCreation = DateTime.Now.AddDays(-5) });
            await _dbService.SaveRecetteAsync(new Recette { Nom = "Spray Anti-Moustique", Description = "Citronnelle et Géranium", Status = "Dev", DateCreation = DateTime.Now.AddDays(-1) });
            // Re-reads after seeding so the list holds what the store returns rather than the
            // local objects.
            _allRecettes = await _dbService.GetRecettesAsync();
        }

        ApplyFilter();
    }

    private void OnTabChanged(object sender, EventArgs e)
    {
        var btn = sender as Button;
        // Sender must be a Button with a non-null CommandParameter.
        _currentTab = btn.CommandParameter.ToString();

        if (_currentTab == "Dev")
        {
            BtnDev.BackgroundColor = (Color)Application.Current.Resources["LabDarkText"];
            BtnDev.TextColor = Colors.White;
            BtnValid.BackgroundColor = Colors.Transparent;
            BtnValid.TextColor = (Color)Application.Current.Resources["Gray500"];
        }
        else
        {
            BtnValid.BackgroundColor = (Color)Application.Current.Resources["LabPrimary"];
            BtnValid.TextColor = Colors.White;
            BtnDev.BackgroundColor = Colors.Transparent;
            BtnDev.TextColor = (Color)Application.Current.Resources["Gray500"];
        }

        ApplyFilter();
    }

    private void ApplyFilter()
    {
        // With the tab at "Dev", the three demo recipes yield two rows; a Status other than "Dev"
        // or "Valid" never appears in either tab.
        RecettesList.ItemsSource = _allRecettes.Where(r => r.Status == _currentTab).ToList();
    }

    private async void OnAddRecetteClicked(object sender, EventArgs e)
    {
        string nom = await DisplayPromptAsync("Nouvelle Formule", "Nom de la recette :", "OK", "Cancel");
        if (!string.IsNullOrWhiteSpace(nom))
        {
            var nouvelle = new Recette { Nom = nom, Description = "Nouvelle création", Status = "Dev", DateCreation = DateTime.Now };
            await _dbService.SaveRecetteAsync(nouvelle);
            await ChargerRecettes();
            // New recipes are saved as "Dev", so this switches tabs by reusing BtnDev as sender;
            // it relies on BtnDev's CommandParameter being "Dev".
            if (_currentTab != "Dev") OnTabChanged(BtnDev, null);
        }
    }

    private async void OnRetourClicked(object sender, EventArgs e) => await Navigation.PopAsync();

    private async void OnOpenRecetteClicked(object sender, EventArgs e)
    {
        // Only a tapped element whose BindingContext is a Recette opens the editor; anything else
        // is ignored.
        if (sender is VisualElement ve && ve.BindingContext is Recette recette)
        {
            await Navigation.PushAsync(new RecetteEditorPage(recette, _dbService));
        }
    }
}
