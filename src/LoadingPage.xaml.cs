/*
 * Shows a startup screen that runs looping animations while it initializes the database service,
 * then steps a progress bar through three stages with fixed delays, and finally fades out and
 * makes a navigation page rooted at MainPage the application's main page. OnAppearing starts the
 * animations, then awaits initialization; the loops run until OnDisappearing clears the shared
 * flag.
 */
using CALTAZO.Services;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace CALTAZO;

public partial class LoadingPage : ContentPage
{
    private readonly AromaDbService _dbService;
    /// <summary>
    /// Shared stop flag read by every animation loop, but only between cycles, so each loop
    /// finishes its current rotation or pulse before exiting.
    /// </summary>
    private bool _isAnimating = true;

    public LoadingPage(AromaDbService dbService)
    {
        InitializeComponent();
        _dbService = dbService;
    }

    // Constructeur sans paramètre
    public LoadingPage() : this(new AromaDbService())
    {
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        
        _isAnimating = true;
        StartAnimations();
        
        await InitApp();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _isAnimating = false;
    }

    private async Task InitApp()
    {
        // Phase 1 : Base de données
        StatusLabel.Text = "Vérification de l'intégrité de la base locale...";
        await _dbService.Init();
        await InitProgressBar.ProgressTo(0.3, 800, Easing.CubicOut);

        // Phase 2 : Synchronisation simulée
        StatusLabel.Text = "Synchronisation du catalogue distant...";
        // Only the label text and this fixed delay happen in this stage.
        await Task.Delay(1500);
        await InitProgressBar.ProgressTo(0.7, 800, Easing.CubicInOut);
        
        // Phase 3 : Finalisation
        StatusLabel.Text = "Chargement de l'interface utilisateur...";
        await Task.Delay(800);
        await InitProgressBar.ProgressTo(1.0, 500, Easing.Linear);
        
        // Transition fluide vers la page d'accueil
        await this.FadeTo(0, 300);
        Application.Current!.MainPage = new NavigationPage(new MainPage());
    }

    private void StartAnimations()
    {
        RotateElementInfinite(ScannerRing, 360, 3000);
        RotateElementInfinite(OrbitalParticles, -360, 5000);
        PulseElementInfinite(PulseRing);
    }

    private async void RotateElementInfinite(VisualElement element, double angle, uint duration)
    {
        while (_isAnimating)
        {
            await element.RotateTo(angle, duration, Easing.Linear);
            // Resetting lets the next RotateTo turn again; left at 360, RotateTo(360) would
            // already be at its target and nothing would move.
            element.Rotation = 0; // Reset
        }
    }

    private async void PulseElementInfinite(VisualElement element)
    {
        while (_isAnimating)
        {
            // Scale and fade run together, so one full pulse takes about 2000 ms.
            await Task.WhenAll(
                element.ScaleTo(1.1, 1000, Easing.SinOut),
                element.FadeTo(0.6, 1000, Easing.SinOut)
            );
            await Task.WhenAll(
                element.ScaleTo(0.8, 1000, Easing.SinIn),
                element.FadeTo(0.3, 1000, Easing.SinIn)
            );
        }
    }
}
