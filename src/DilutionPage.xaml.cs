/*
 * Computes a dilution from C1·V1 = C2·V2. Each text change reruns the calculation, which reads the
 * base concentration, the target concentration and the final volume, then shows how much base and
 * neutral liquid to mix. Reset clears the inputs and the results, and back leaves the page.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace CALTAZO;

public partial class DilutionPage : ContentPage
{
    public DilutionPage()
    {
        InitializeComponent();
    }

    private void OnCalculer(object sender, TextChangedEventArgs e)
    {
        CalculerResultats();
    }

    private void CalculerResultats()
    {
        // Commas become dots so that "2,5" parses as 2.5 under the invariant culture. A failed
        // parse leaves 0, which the guard below treats as missing input.
        double.TryParse(EntryC1.Text?.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double c1);
        double.TryParse(EntryC2.Text?.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double c2);
        double.TryParse(EntryV2.Text?.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double v2);

        // On ne calcule que si la base et le volume final sont > 0
        if (c1 <= 0 || v2 <= 0)
        {
            ResetDisplay();
            return;
        }

        // Vérification logique : On ne peut pas diluer plus concentré
        if (c2 >= c1)
        {
            ResBase.Text = "Erreur";
            ResNeutre.Text = "Conc > Base";
            LblTotal.Text = "";
            return;
        }

        // For example, c1=20, c2=5 and v2=100 give v1=25 ml of base and vn=75 ml of neutral.
        double v1 = (c2 * v2) / c1;
        double vn = v2 - v1;

        ResBase.Text = $"{v1:F1} ml";
        ResNeutre.Text = $"{vn:F1} ml";
        // c2 is shown without the one-decimal format used for the volumes.
        LblTotal.Text = $"Total final : {v2:F1} ml à {c2} mg/ml";
    }

    private void ResetDisplay()
    {
        ResBase.Text = "0 ml";
        ResNeutre.Text = "0 ml";
        LblTotal.Text = "Remplissez les champs...";
    }

    private void OnResetClicked(object sender, EventArgs e)
    {
        EntryC1.Text = string.Empty;
        EntryC2.Text = string.Empty;
        EntryV2.Text = string.Empty;
        ResetDisplay();
    }

    private async void OnRetourClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
}
