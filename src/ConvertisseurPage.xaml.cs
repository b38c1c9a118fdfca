/*
 * Converts between drops and millilitres using the EntryEtalon value as drops per millilitre, in
 * both directions. Editing the drops field fills the millilitre field, and editing the millilitre
 * field fills the drops field. The _isCalculating flag and the focus checks keep the program's own
 * write to the other field from firing that field's handler in turn.
 */
using System.Globalization;
using Microsoft.Maui.Controls;

namespace CALTAZO;

public partial class ConvertisseurPage : ContentPage
{
    /// <summary>
    /// True only while code is writing entry text, so the TextChanged handlers ignore those writes.
    /// </summary>
    private bool _isCalculating = false;

    public ConvertisseurPage()
    {
        InitializeComponent();
    }

    // Écouteur pour la saisie en gouttes
    private void OnGouttesChanged(object sender, TextChangedEventArgs e)
    {
        // Only the focused field drives the calculation, so text set programmatically on an
        // unfocused entry is not converted back.
        if (_isCalculating || !EntryGouttes.IsFocused) return;
        CalculerDepuisGouttes();
    }

    // Écouteur pour la saisie en millilitres
    private void OnMlChanged(object sender, TextChangedEventArgs e)
    {
        if (_isCalculating || !EntryMl.IsFocused) return;
        CalculerDepuisMl();
    }

    // Écouteur pour la saisie de l'étalon
    private void OnCalculer(object sender, TextChangedEventArgs e)
    {
        // When neither quantity field has focus, the conversion runs from the millilitre value.
        if (EntryGouttes.IsFocused)
            CalculerDepuisGouttes();
        else
            CalculerDepuisMl();
    }

    private void CalculerDepuisGouttes()
    {
        _isCalculating = true;

        // Commas become dots so both decimal separators parse with the invariant culture;
        // unparsable or empty input clears the other field.
        if (double.TryParse(EntryGouttes.Text?.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double gouttes))
        {
            if (double.TryParse(EntryEtalon.Text?.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double etalon) && etalon > 0)
            {
                // For example, 40 drops with EntryEtalon 20 gives 2 mL.
                double ml = gouttes / etalon;
                // ToString uses the current culture, so the result may show a comma, which the
                // parsing also accepts.
                EntryMl.Text = Math.Round(ml, 2).ToString();
            }
            else EntryMl.Text = "";
        }
        else EntryMl.Text = "";

        _isCalculating = false;
    }

    private void CalculerDepuisMl()
    {
        _isCalculating = true;

        if (double.TryParse(EntryMl.Text?.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double ml))
        {
            if (double.TryParse(EntryEtalon.Text?.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double etalon) && etalon > 0)
            {
                double gouttes = ml * etalon;
                // For example, 2.5 mL times 20 gives 50 drops, rounded to a whole drop; Math.Round
                // sends midpoints to the even integer.
                EntryGouttes.Text = Math.Round(gouttes, 0).ToString();
            }
            else EntryGouttes.Text = "";
        }
        else EntryGouttes.Text = "";

        _isCalculating = false;
    }

    private void OnResetClicked(object sender, EventArgs e)
    {
        // Raised so clearing both fields does not start a conversion.
        _isCalculating = true;
        EntryGouttes.Text = "";
        EntryMl.Text = "";
        _isCalculating = false;
    }

    private async void OnRetourClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
}
