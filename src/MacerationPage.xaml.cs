/*
 * Tracks a maceration period: a start date and a duration in days, set by slider or three preset
 * buttons, give the end date, days left and a progress bar. Every control change calls Recalculer,
 * which rereads both controls and rewrites all outputs, so the page keeps no state of its own.
 */
using System;

namespace CALTAZO;

public partial class MacerationPage : ContentPage
{
    public MacerationPage()
    {
        InitializeComponent();

        // Initialisation : Date du jour + calcul
        PickerDate.Date = DateTime.Now;
        Recalculer();
    }

    // --- ÉVÉNEMENTS DES BOUTONS ---
    void OnPresetFruite(object sender, EventArgs e) { SliderDuree.Value = 3; }      // 3 jours
    void OnPresetComplexe(object sender, EventArgs e) { SliderDuree.Value = 7; }    // 1 semaine
    void OnPresetGourmand(object sender, EventArgs e) { SliderDuree.Value = 21; }   // 3 semaines

    // --- ÉVÉNEMENTS DES CONTRÔLES ---
    void OnSliderChanged(object sender, ValueChangedEventArgs e)
    {
        var days = Math.Round(e.NewValue);
        LblJours.Text = $"{days} jours";
        Recalculer();
    }

    void OnDateChanged(object sender, DateChangedEventArgs e)
    {
        Recalculer();
    }

    // --- LOGIQUE DE CALCUL ---
    void Recalculer()
    {
        DateTime dateDebut = PickerDate.Date.Value;
        // Rounding matches the slider label, so 6.6 both shows and counts as 7 days.
        int dureeJours = (int)Math.Round(SliderDuree.Value);

        // 1. Date de fin théorique
        DateTime dateFin = dateDebut.AddDays(dureeJours);
        LblDateFin.Text = dateFin.ToString("dddd d MMMM");

        // 2. Calcul de la progression (Aujourd'hui vs Début)
        DateTime today = DateTime.Now;
        // A future start date gives a negative count, so the remaining days exceed the duration.
        double joursEcoules = (today.Date - dateDebut).TotalDays;
        double joursRestants = dureeJours - joursEcoules;

        // 3. Affichage Interactif
        if (joursRestants <= 0)
        {
            LblReste.Text = "C'est prêt ! Bonne vape 💨";
            BarProgression.Progress = 1.0;
            LblPourcent.Text = "100%";
            BarProgression.ProgressColor = Colors.LightGreen;
        }
        else
        {
            // Ceiling rounds a fractional remainder up, so 2.4 days left shows 3.
            LblReste.Text = $"Encore {Math.Ceiling(joursRestants)} jours de patience...";

            // Pourcentage
            double percent = (dureeJours > 0) ? joursEcoules / dureeJours : 0;
            // Clamps keep the bar within 0 to 1: a 7-day run starting in 2 days gives -2/7, shown
            // as 0%.
            if (percent < 0) percent = 0;
            if (percent > 1) percent = 1;

            BarProgression.Progress = percent;
            LblPourcent.Text = $"{Math.Round(percent * 100)}%";

            // Couleur fixe
            BarProgression.ProgressColor = Color.FromArgb("#FFEB3B");
        }
    }

    async void OnRetourClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
}
