using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace CALTAZO
{
    public partial class RatioPage : ContentPage
    {
        // Rho (Densité approximative)
        const double DensitePG = 1.04;
        const double DensiteVG = 1.26;
        const double DensiteArome = 1.00; // Moyenne

        public RatioPage()
        {
            InitializeComponent();
            // Index 0 is "%" in the picker's item list.
            PickerUnitArome.SelectedIndex = 0; // % par défaut
        }

        // --- GESTION DU MODE (Switch) ---
        void OnModeChanged(object sender, ToggledEventArgs e)
        {
            // Changement visuel de l'unité finale (g vs ml)
            LblUnitResult.Text = SwitchWeightMode.IsToggled ? "(en Grammes)" : "(en Millilitres)";
            Calculer();
        }

        // --- GESTION DES TAUX (PG / VG) ---
        void OnPgChanged(object sender, TextChangedEventArgs e)
        {
            if (double.TryParse(EntryPG.Text, out double taux))
            {
                // PG above 100 is capped so the VG shown never drops below zero.
                if (taux > 100) taux = 100;
                double restant = 100 - taux;
                // Setting EntryVG does not fire OnPgChanged, because only EntryPG has that
                // handler.
                EntryVG.Text = restant.ToString();
                Calculer();
            }
        }

        void OnCalculer(object sender, EventArgs e) { Calculer(); }
        void OnCalculer(object sender, TextChangedEventArgs e) { Calculer(); }

        // --- LE CŒUR DU SYSTÈME : CALCUL ---
        void Calculer()
        {
            // Commas become dots so both decimal separators parse with the invariant culture. A
            // failed parse leaves 0.
            double.TryParse(EntryTotal.Text?.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double volumeTotal);
            double.TryParse(EntryArome.Text?.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double valeurArome);
            double.TryParse(EntryPG.Text?.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double tauxPG);

            // An empty, zero or negative bottle volume clears the results instead of showing
            // negative amounts.
            if (volumeTotal <= 0) { ResetDisplay(); return; }

            // 1. TRANSFORMATION EN VOLUME (ml)
            double volArome = 0;
            // With no picker selection, the flavour amount is read as a percentage.
            string unite = PickerUnitArome.SelectedItem?.ToString() ?? "%";

            // Calcul du volume d'arôme en ml
            if (unite == "%") volArome = volumeTotal * (valeurArome / 100.0);
            else if (unite == "ml") volArome = valeurArome; // Direct
            else if (unite == "g") volArome = valeurArome / DensiteArome; // On convertit g en ml

            // 2. CALCUL DU RELIQUAT (PG vs VG)
            // PG above 100 is capped here too, so the VG volume never drops below zero.
            double volPGTotal = volumeTotal * (Math.Min(tauxPG, 100) / 100.0);
            // VG makes up the rest of the bottle, so the PG and VG volumes always sum to
            // volumeTotal before any flavour is taken out.
            double volVGTotal = volumeTotal - volPGTotal;

            // Flavour is taken out of the PG share only, so it counts as PG. Example: 100 ml at
            // 50% PG with 15% flavour gives 50 - 15 = 35 ml PG and 50 ml VG.
            double neededPG = volPGTotal - volArome;
            double neededVG = volVGTotal;

            // Gestion erreur (Trop d'arôme)
            if (neededPG < 0)
            {
                ResPG.Text = "0"; ResVG.Text = "0";
                LblWarning.Text = $"⚠ Impossible : Trop d'arôme ({volArome:F1}ml) pour ce taux de PG.";
                LblResume.Text = "Réduisez l'arôme ou augmentez le PG souhaité.";
                return;
            }

            // 3. AFFICHAGE SELON LE MODE (Volume ou Poids)
            bool jeVeuxPeser = SwitchWeightMode.IsToggled;
            string unitFinale = jeVeuxPeser ? "g" : "ml";

            // Si mode Poids, on convertit les ml restants en g
            double resPGFinal = jeVeuxPeser ? neededPG * DensitePG : neededPG;
            double resVGFinal = jeVeuxPeser ? neededVG * DensiteVG : neededVG;
            double displayArome = volArome;

            // En mode Poids, l'arôme est aussi converti en g
            if (jeVeuxPeser) displayArome = volArome * DensiteArome;

            ResPG.Text = $"{resPGFinal:F1} {unitFinale}";
            ResVG.Text = $"{resVGFinal:F1} {unitFinale}";
            LblWarning.Text = "";

            // Message explicite
            string affichageArome = jeVeuxPeser ? $"{displayArome:F1}g" : $"{displayArome:F1}ml";
            LblResume.Text = $"Recette : {affichageArome} Arôme + {resPGFinal:F1}{unitFinale} PG + {resVGFinal:F1}{unitFinale} VG";
        }

        void ResetDisplay()
        {
            ResPG.Text = "0"; ResVG.Text = "0";
            LblWarning.Text = "";
            LblResume.Text = "Total : 0";
        }

        void OnResetClicked(object sender, EventArgs e)
        {
            // EntryPG going back to "50" fires OnPgChanged, which resets VG and recalculates
            // before ResetDisplay clears the results.
            EntryTotal.Text = ""; EntryArome.Text = ""; EntryPG.Text = "50";
            ResetDisplay();
        }

        async void OnRetourClicked(object sender, EventArgs e) { await Navigation.PopAsync(); }
    }
}
