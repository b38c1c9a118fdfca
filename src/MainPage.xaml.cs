/*
 * Home page that gates the app behind a login overlay and shows stock counters. Each time the page
 * appears it first settles the session: if nobody is signed in and users exist, the login overlay
 * animates in; if there are no users, a temporary administrator is signed in so the app can be
 * configured. It then loads the aromas to fill the counters. The login button checks credentials
 * through the database service, stores the user in SessionManager and fades the overlay out. Every
 * tile opens its page through one helper that logs and reports failures.
 */
using CALTAZO.Models;
using CALTAZO.Services;
using Microsoft.Maui.Controls;

namespace CALTAZO;

public partial class MainPage : ContentPage
{
    private readonly AromaDbService _dbService;
    /// <summary>
    /// Stops ShowLoginOverlay from restarting its animation when the page reappears while the
    /// overlay is already up; only a successful login resets it.
    /// </summary>
    private bool _isLoginVisible = false;

    public MainPage(AromaDbService dbService)
    {

        InitializeComponent();
        _dbService = dbService;
        System.Console.WriteLine(">>> LE FICHIER LOG EST ICI : " + LoggerService.GetPath());
        
    }

    /// <summary>
    /// Lets the page be built without an injected service by creating its own AromaDbService.
    /// </summary>
    public MainPage() : this(new AromaDbService())
    {
    }


    protected override async void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            // The session check runs before the statistics, but the counters still load while the
            // overlay is shown and fill in behind it.
            await CheckSecurity();
            await ChargerStatistiques();
        }
        catch (Exception ex)
        {
            LoggerService.LogError("MainPage: Erreur OnAppearing", ex);
        }
    }

    private async Task CheckSecurity()
    {
        try
        {
            // A signed-in user skips the check, so coming back from a pushed page does not ask for
            // the login again.
            if (SessionManager.CurrentUser != null) return;

            int userCount = await _dbService.GetUserCountAsync();
            if (userCount > 0)
            {
                ShowLoginOverlay();
            }
            else
            {
                // With zero users, this user is built only in memory and is never passed to the
                // database service.
                SessionManager.CurrentUser = new Utilisateur { Nom = "Admin (Installation)", Role = "Admin" };
                await DisplayAlert("Bienvenue", "Mode configuration activé.", "OK");
            }
        }
        catch (Exception ex)
        {
            LoggerService.LogError("MainPage: Erreur CheckSecurity", ex);
        }
    }

    /// <summary>
    /// The overlay starts transparent, with the box 50 units lower and at 0.8 scale, and then the
    /// three animations run together.
    /// </summary>
    private async void ShowLoginOverlay()
    {
        if (_isLoginVisible) return;
        _isLoginVisible = true;

        LoginOverlay.IsVisible = true;
        LoginOverlay.Opacity = 0;
        LoginBox.TranslationY = 50;
        LoginBox.Scale = 0.8;

        try
        {
            await Task.WhenAll(
                LoginOverlay.FadeTo(1, 400, Easing.CubicOut),
                LoginBox.ScaleTo(1, 500, Easing.SpringOut),
                LoginBox.TranslateTo(0, 0, 500, Easing.SpringOut)
            );
        }
        catch
        {
            // If an animation throws, the end values are set directly so the login box is still
            // shown and usable.
            LoginOverlay.Opacity = 1; LoginBox.Scale = 1; LoginBox.TranslationY = 0;
        }
    }

    private async void OnLoginClicked(object sender, EventArgs e)
    {
        try
        {
            string u = EntryLoginUser.Text;
            // A null result means the credentials were rejected.
            Utilisateur userTrouve = await _dbService.LoginAsync(u, EntryLoginPass.Text);

            if (userTrouve != null)
            {
                SessionManager.CurrentUser = userTrouve;
                LblLoginError.IsVisible = false;

                await Task.WhenAll(
                    LoginBox.TranslateTo(0, -50, 200, Easing.CubicIn),
                    LoginBox.FadeTo(0, 200),
                    LoginOverlay.FadeTo(0, 300)
                );

                // The overlay is hidden only after the fade-out finishes, and the flag is cleared
                // so a later check can show it again.
                LoginOverlay.IsVisible = false;
                _isLoginVisible = false;
                EntryLoginUser.Text = "";
                EntryLoginPass.Text = "";
            }
            else
            {
                LblLoginError.IsVisible = true;
                // Three 50 ms moves to -10, +10 and back to 0 give a shake of about 150 ms.
                await LoginBox.TranslateTo(-10, 0, 50);
                await LoginBox.TranslateTo(10, 0, 50);
                await LoginBox.TranslateTo(0, 0, 50);
            }
        }
        catch (Exception ex)
        {
            LoggerService.LogError("MainPage: Erreur Login", ex);
            await DisplayAlert("Erreur", "Une erreur est survenue lors de la connexion.", "OK");
        }
    }

    private async Task ChargerStatistiques()
    {
        try
        {
            var aromes = await _dbService.GetAromesAsync();
            if (aromes != null)
            {
                LblCountAromes.Text = aromes.Count.ToString();
                // For example, 5 aromas with 2 marked IsLowStock show "5" and a red "2"; with no
                // low stock the count is shown in blue.
                int alertes = aromes.Count(a => a.IsLowStock);
                LblCountAlertes.Text = alertes.ToString();
                LblCountAlertes.TextColor = alertes > 0 ? Colors.Red : Color.FromArgb("#0288D1");
            }

            LblCountCommandes.Text = "0";
        }
        catch (Exception ex)
        {
            LoggerService.LogError("MainPage: Erreur Stats", ex);
        }
    }

    // --- NAVIGATION ---
    private async void OnAromathequeClicked(object sender, EventArgs e) =>
        await NavigateSafely(() => new AromathequePage());

    private async void OnFormulateurClicked(object sender, EventArgs e) =>
        await NavigateSafely(() => new FormulateurPage());

    private async void OnOutilsClicked(object sender, EventArgs e) =>
        await NavigateSafely(() => new OutilsPage());

    private async void OnFabricantsClicked(object sender, EventArgs e)
    {
        // Without a paid licence, accepting the prompt opens the system page where a licence can
        // be activated, through the same administrator check as the Système tile.
        if (LicenseManager.IsPro()) await NavigateSafely(() => new FabricantsPage());
        else if (await DisplayAlert("Accès Restreint", "Réservé PRO. Activer ?", "Activer", "Fermer"))
            OnSystemeClicked(sender, e);
    }

    private async void OnSystemeClicked(object sender, EventArgs e)
    {
        if (SessionManager.IsAdmin()) await NavigateSafely(() => new SystemePage());
        else await DisplayAlert("Refusé", "Réservé Admin.", "OK");
    }

    private async Task NavigateSafely(Func<Page> pageCreator)
    {
        try
        {
            // The factory is called inside the try, so an exception thrown while building the page
            // is also logged and reported.
            await Navigation.PushAsync(pageCreator());
        }
        catch (Exception ex)
        {
            LoggerService.LogError("Navigation Error", ex);
            await DisplayAlert("Erreur", "Impossible d'ouvrir la page.", "OK");
        }
    }
}
