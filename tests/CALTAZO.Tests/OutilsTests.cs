/*
 * Exercises the calculators reached from the tools page: the PG/VG ratio, the drops-to-ml
 * converter, the steeping timer and dilution. OpenTool opens OutilsPage and then the tool's card.
 * BackToOutils runs a back action and waits for the tools page. Results are read as text from
 * named labels and entries, formatted in fr-FR. OnADotDecimalDevice repeats some inputs under
 * en-US to show that parsing and output follow the current culture.
 */
using System.Globalization;

namespace CALTAZO.Tests;

public class OutilsTests
{
    private static async Task<T> OpenTool<T>(AppSession app, string card) where T : Page
    {
        await app.Open<OutilsPage>("Outils");
        return await app.Open<T>(card);
    }

    private static async Task BackToOutils(AppSession app, Action back)
    {
        await app.Ui(back);
        await app.Until(() => app.Page is OutilsPage);
    }

    private static string Text(Page page, string name) => page.FindByName<Label>(name).Text;

    /// <summary>Runs the steps on a device whose culture writes decimals with a dot.</summary>
    private static async Task OnADotDecimalDevice(AppSession app, Func<Task> steps)
    {
        // Restored to fr-FR in finally, so a failing assert does not leave the rest of the session
        // in en-US.
        await app.Ui(() => CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US"));
        try { await steps(); }
        finally { await app.Ui(() => CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("fr-FR")); }
    }

    [Fact]
    public async Task Ratio_GivesPgAndVgToAdd_InMlOrGrams_WarnsOnTooMuchFlavour_Resets()
    {
        var app = await AppSession.StartAsync();
        var page = await OpenTool<RatioPage>(app, "Ratio PG/VG");
        Entry Named(string name) => page.FindByName<Entry>(name);
        (string, string) Result() => (Text(page, "ResPG"), Text(page, "ResVG"));

        // PG stays at 50 % of 100 ml, and 15 of aroma come out of it: PG 50 − 15 = 35 ml, VG 50
        // ml.
        await app.Ui(() =>
        {
            HeadlessPlatform.Type(Named("EntryTotal"), "100");
            HeadlessPlatform.Type(Named("EntryArome"), "15");
        });
        Assert.Equal(("35,0 ml", "50,0 ml"), await app.Ui(Result));
        // Typing PG 70 sets the VG entry to 30. PG becomes 70 − 15 = 55 ml and VG 30 ml.
        await app.Ui(() => HeadlessPlatform.Type(Named("EntryPG"), "70"));
        Assert.Equal(("30", "55,0 ml", "30,0 ml"), await app.Ui(() => (Named("EntryVG").Text, Text(page, "ResPG"), Text(page, "ResVG"))));

        await app.Ui(() =>
        {
            page.FindByName<Picker>("PickerUnitArome").SelectedItem = "ml";
            HeadlessPlatform.Type(Named("EntryArome"), "10");
            page.FindByName<Switch>("SwitchWeightMode").IsToggled = true;
        });
        // With 10 ml of aroma, PG is 60 ml and VG 30 ml. The grams match 60 × 1.04 = 62.4 and 30 ×
        // 1.26 = 37.8.
        Assert.Equal(("62,4 g", "37,8 g"), await app.Ui(Result));
        Assert.Equal("Recette : 10,0g Arôme + 62,4g PG + 37,8g VG", await app.Ui(() => Text(page, "LblResume")));

        // 80 ml of aroma is more than the 70 ml of PG. Both results drop to "0" and the warning
        // names the amount.
        await app.Ui(() => HeadlessPlatform.Type(Named("EntryArome"), "80"));
        Assert.Equal(("0", "0", "⚠ Impossible : Trop d'arôme (80,0ml) pour ce taux de PG."),
            await app.Ui(() => (Text(page, "ResPG"), Text(page, "ResVG"), Text(page, "LblWarning"))));

        await app.Ui(() => HeadlessPlatform.Click(app.Button("Effacer")));
        // Reset empties the total, puts PG back to 50, and clears the results, the warning and the
        // summary.
        Assert.Equal(("", "50", "0", "", "Total : 0"), await app.Ui(() =>
            (Named("EntryTotal").Text, Named("EntryPG").Text, Text(page, "ResPG"), Text(page, "LblWarning"), Text(page, "LblResume"))));

        await OnADotDecimalDevice(app, async () =>
        {
            await app.Ui(() =>
            {
                HeadlessPlatform.Type(Named("EntryTotal"), "100");
                HeadlessPlatform.Type(Named("EntryArome"), "7.5");
            });
            // Under en-US, "7.5" parses with a dot and output uses dots. PG is 42.5 ml × 1.04 =
            // 44.2 g and VG 50 ml × 1.26 = 63.0 g.
            Assert.Equal(("44.2 g", "63.0 g"), await app.Ui(Result));
        });

        await BackToOutils(app, () => HeadlessPlatform.Click(app.Button("← Retour")));
        // From OutilsPage, the "Retour" tappable goes back to MainPage.
        await app.Ui(() => HeadlessPlatform.Tap(app.Tappable("Retour")));
        await app.Until(() => app.Page is MainPage);
    }

    [Fact]
    public async Task Convertisseur_DropsToMlAndBack_CalibrationRecomputes_ResetClears()
    {
        var app = await AppSession.StartAsync();
        var page = await OpenTool<ConvertisseurPage>(app, "Gouttes / ml");
        Entry Named(string name) => page.FindByName<Entry>(name);

        await app.Ui(() => HeadlessPlatform.Type(Named("EntryGouttes"), "45"));
        // 45 drops give 1,5 ml, a rate of 30 drops per ml.
        Assert.Equal("1,5", await app.Ui(() => Named("EntryMl").Text));
        await app.Ui(() => HeadlessPlatform.Type(Named("EntryMl"), "0,25"));
        // 0,25 ml × 30 = 7.5 drops, shown rounded as "8".
        Assert.Equal("8", await app.Ui(() => Named("EntryGouttes").Text));
        await app.Ui(() => HeadlessPlatform.Type(Named("EntryEtalon"), "20"));
        // A calibration of 20 recomputes the drops from the ml entry: 0,25 × 20 = 5.
        Assert.Equal("5", await app.Ui(() => Named("EntryGouttes").Text));
        await app.Ui(() => HeadlessPlatform.Type(Named("EntryEtalon"), "0"));
        // A calibration of 0 blanks the drop count instead of showing a number.
        Assert.Equal("", await app.Ui(() => Named("EntryGouttes").Text));

        await app.Ui(() =>
        {
            HeadlessPlatform.Type(Named("EntryEtalon"), "30");
            HeadlessPlatform.Click(app.Button("Réinitialiser"));
        });
        // Reset clears both the drops and the ml fields.
        Assert.Equal(("", ""), await app.Ui(() => (Named("EntryGouttes").Text, Named("EntryMl").Text)));

        await OnADotDecimalDevice(app, async () =>
        {
            await app.Ui(() => HeadlessPlatform.Type(Named("EntryMl"), "0.25"));
            // The calibration was typed as 30 before the reset, so "0.25" gives 8, as 0,25 did in
            // fr-FR.
            Assert.Equal("8", await app.Ui(() => Named("EntryGouttes").Text));
        });
        await BackToOutils(app, () => HeadlessPlatform.Click(app.Button("← Retour")));
    }

    [Fact]
    public async Task Maceration_PresetsAndStartDate_GiveEndDateDaysLeftAndProgress()
    {
        var app = await AppSession.StartAsync();
        var page = await OpenTool<MacerationPage>(app, "Macération");
        var today = DateTime.Today;
        var fr = System.Globalization.CultureInfo.GetCultureInfo("fr-FR");

        await app.Ui(() => HeadlessPlatform.Click(app.Button("Complexe")));
        // "Complexe" means 7 days. Started today, it ends 7 days on, shown as an fr-FR long date,
        // at 0 %.
        Assert.Equal(("7 jours", today.AddDays(7).ToString("dddd d MMMM", fr), "Encore 7 jours de patience...", "0%"),
            await app.Ui(() => (Text(page, "LblJours"), Text(page, "LblDateFin"), Text(page, "LblReste"), Text(page, "LblPourcent"))));

        await app.Ui(() =>
        {
            HeadlessPlatform.Click(app.Button("Gourmand"));
            page.FindByName<DatePicker>("PickerDate").Date = today.AddDays(-7);
        });
        // 21 days started 7 days ago leave 14 days, and 7 / 21 gives 33 %.
        Assert.Equal(("21 jours", "Encore 14 jours de patience...", "33%"),
            await app.Ui(() => (Text(page, "LblJours"), Text(page, "LblReste"), Text(page, "LblPourcent"))));

        await app.Ui(() => HeadlessPlatform.Click(app.Button("Fruités")));
        // 3 days started 7 days ago is past its end: ready, 100 %, and the bar capped at 1.0.
        Assert.Equal(("3 jours", "C'est prêt ! Bonne vape 💨", "100%", 1.0), await app.Ui(() =>
            (Text(page, "LblJours"), Text(page, "LblReste"), Text(page, "LblPourcent"), page.FindByName<ProgressBar>("BarProgression").Progress)));

        await BackToOutils(app, () => HeadlessPlatform.Tap(app.Tappable("Retour")));
    }

    [Fact]
    public async Task Dilution_GivesBaseAndNeutralVolumes_RefusesATargetAtOrAboveTheBase_Resets()
    {
        var app = await AppSession.StartAsync();
        var page = await OpenTool<DilutionPage>(app, "Dilution");
        Entry Named(string name) => page.FindByName<Entry>(name);

        await app.Ui(() =>
        {
            HeadlessPlatform.Type(Named("EntryC1"), "20");
            HeadlessPlatform.Type(Named("EntryC2"), "3");
            HeadlessPlatform.Type(Named("EntryV2"), "50");
        });
        // Base 20 mg/ml, target 3, volume 50 ml: base 3 × 50 / 20 = 7.5 ml, neutral 50 − 7.5 =
        // 42.5 ml.
        Assert.Equal(("7,5 ml", "42,5 ml", "Total final : 50,0 ml à 3 mg/ml"),
            await app.Ui(() => (Text(page, "ResBase"), Text(page, "ResNeutre"), Text(page, "LblTotal"))));

        await app.Ui(() => HeadlessPlatform.Type(Named("EntryC2"), "20"));
        // A target equal to the base strength is refused, not only a higher one.
        Assert.Equal(("Erreur", "Conc > Base"), await app.Ui(() => (Text(page, "ResBase"), Text(page, "ResNeutre"))));

        await app.Ui(() => HeadlessPlatform.Click(app.Button("Effacer")));
        // Reset empties C1 and puts back "0 ml" results and the placeholder total.
        Assert.Equal(("", "0 ml", "0 ml", "Remplissez les champs..."),
            await app.Ui(() => (Named("EntryC1").Text, Text(page, "ResBase"), Text(page, "ResNeutre"), Text(page, "LblTotal"))));
        await BackToOutils(app, () => HeadlessPlatform.Click(app.Button("← Retour")));
    }
}
