/*
 * Shows a cloud catalogue of aromas that the user can filter by manufacturer and by free text,
 * open in a detail popup and copy into the local database. On appearing, the page checks for an
 * update to toggle a banner. It then loads the catalogue, flags products whose reference already
 * exists locally, and builds a manufacturer filter list with every entry checked. Each filter
 * change, and each successful or duplicate import, reruns ApplyFilters, which rebuilds the
 * displayed items from the full catalogue. Messages go through one toast bar, where a newer
 * message cancels the hide timer of the one before it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALTAZO.Models;
using CALTAZO.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CALTAZO
{
    public partial class FabricantsPage : ContentPage
    {
        private readonly FabricantService _fabricantService;
        private readonly AromaDbService _dbService;
        /// <summary>
        /// Hide timer of the toast currently shown; it is replaced on each ShowToastAsync call, so
        /// only the latest toast can hide the bar.
        /// </summary>
        private CancellationTokenSource? _toastCts;

        /// <summary>
        /// Creates its own service instances and passes them to the two-argument constructor.
        /// </summary>
        public FabricantsPage() : this(new FabricantService(), new AromaDbService())
        {
        }

        /// <summary>
        /// Full, unfiltered catalogue from the last load; ApplyFilters always starts from this,
        /// never from the displayed list.
        /// </summary>
        private List<Arome> _allCloudProducts = [];
        private ObservableCollection<FabricantFilter> _fabricantsFilters = [];

        public FabricantsPage(FabricantService fabService, AromaDbService dbService)
        {
            InitializeComponent();
            CloudList.ItemTemplate = new DataTemplate(new ProductRowTemplate(this).LoadDataTemplate);
            _fabricantService = fabService;
            _dbService = dbService;
        }

        protected override async void OnAppearing()
        {
            // If the update check or the load throws, the catch below reports it instead of
            // letting it escape this async void override.
            base.OnAppearing();
            try
            {
                var updateAvailable = await _fabricantService.IsUpdateAvailableAsync();
                BannerUpdate.IsVisible = updateAvailable;
                await ChargerCatalogue();
            }
            catch (Exception ex)
            {
                // ChargerCatalogue calls ShowLoader before its awaits, so a failure there would
                // leave the spinner up; this brings the list back.
                ShowList();
                await ShowToastAsync("Erreur chargement : " + ex.Message, true);
            }
        }

        private void ShowLoader()
        {
            Loader.IsVisible = true;
            Loader.IsRunning = true;
            CloudList.IsVisible = false;
        }

        private void ShowList()
        {
            Loader.IsRunning = false;
            Loader.IsVisible = false;
            CloudList.IsVisible = true;
        }

        private async Task ChargerCatalogue()
        {
            ShowLoader();
            // A null catalogue becomes an empty list, so the loops and filters below run over
            // nothing.
            _allCloudProducts = await _fabricantService.GetCloudCatalogAsync() ?? [];

            // Blank references are left out of the set, so a blank reference can never count as
            // already in stock.
            var localRefs = (await _dbService.GetAromesAsync())
                .Where(a => !string.IsNullOrWhiteSpace(a.Reference))
                .Select(a => a.Reference)
                .ToHashSet();

            foreach (var p in _allCloudProducts)
            {
                // A product with a blank reference keeps whatever IsAlreadyInStock value it
                // already had.
                if (!string.IsNullOrWhiteSpace(p.Reference))
                {
                    p.IsAlreadyInStock = localRefs.Contains(p.Reference);
                }
            }

            // For example, manufacturers "B", "A", "B" and "" give the filter list ["A", "B"].
            var fabs = _allCloudProducts
                .Select(x => x.Fabricant)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Distinct()
                .OrderBy(x => x)
                .ToList();

            // Every manufacturer starts selected, so the first display shows all products that
            // have a manufacturer.
            _fabricantsFilters = new ObservableCollection<FabricantFilter>(
                fabs.Select(n => new FabricantFilter { Name = n!, IsSelected = true }));

            ListFabricants.ItemsSource = _fabricantsFilters;
            ApplyFilters();
            ShowList();
        }

        private void OnFabricantCheckedChanged(object? sender, CheckedChangedEventArgs e) => ApplyFilters();
        private void OnSearchChanged(object? sender, TextChangedEventArgs e) => ApplyFilters();

        private void ApplyFilters()
        {
            if (_allCloudProducts == null || _fabricantsFilters == null)
            {
                return;
            }

            var checkedFabs = _fabricantsFilters.Where(f => f.IsSelected).Select(f => f.Name).ToHashSet();
            // Products with a blank manufacturer are never shown, because no filter entry exists
            // for them.
            IEnumerable<Arome> filtered = _allCloudProducts.Where(p => !string.IsNullOrWhiteSpace(p.Fabricant) && checkedFabs.Contains(p.Fabricant));

            // The search is case-insensitive and trimmed: "  LAV " becomes "lav" and matches a
            // name, Latin name or reference containing it. Whitespace-only text applies only the
            // manufacturer filter.
            var txt = (SearchEntry.Text ?? "").Trim().ToLowerInvariant();
            if (!string.IsNullOrWhiteSpace(txt))
            {
                filtered = filtered.Where(p =>
                    (p.Nom?.ToLowerInvariant().Contains(txt) ?? false) ||
                    (p.NomLatin?.ToLowerInvariant().Contains(txt) ?? false) ||
                    (p.Reference?.ToLowerInvariant().Contains(txt) ?? false));
            }

            // ToList gives the list a fresh snapshot on each call, so changed IsAlreadyInStock
            // flags are shown again.
            CloudList.ItemsSource = filtered.ToList();
        }

        // --- LOGIQUE POPUP DETAIL ---
        private void OnProductTapped(object? sender, TappedEventArgs e)
        {
            if (sender is BindableObject bo && bo.BindingContext is Arome p)
            {
                PopNom.Text = p.Nom ?? "";
                PopLatin.Text = p.NomLatin ?? "";
                PopDesc.Text = p.Description ?? "";
                PopFab.Text = p.Fabricant ?? "";
                PopPrix.Text = p.PrixStr ?? "";
                // The "0.###" format shows at most three decimals, e.g. 1.05 gives "1.05" and 0.9
                // gives "0.9".
                PopDensite.Text = p.Densite.ToString("0.###");

                // OnImportClicked uses this binding context as its last way to find the product.
                PopupDetail.BindingContext = p;
                PopupDetail.IsVisible = true;
            }
        }

        private void OnClosePopupClicked(object? sender, EventArgs e)
        {
            PopupDetail.IsVisible = false;
            // Clearing the context stops a later import click from acting on the closed product.
            PopupDetail.BindingContext = null;
        }

        // --- LOGIQUE AJOUT STOCK ---
        private async void OnImportClicked(object? sender, EventArgs e)
        {
            // The product is looked up in order from the button's CommandParameter, then the
            // sender's BindingContext, then the popup.
            Arome? aromeCloud = null;
            if (sender is Button btn)
            {
                aromeCloud = btn.CommandParameter as Arome;
            }

            if (aromeCloud == null && sender is BindableObject bo)
            {
                aromeCloud = bo.BindingContext as Arome;
            }

            if (aromeCloud == null)
            {
                aromeCloud = PopupDetail.BindingContext as Arome;
            }

            if (aromeCloud == null)
            {
                return;
            }

            // Uses the in-memory flag set at load time or by an earlier import, so nothing is
            // written to the database.
            if (aromeCloud.IsAlreadyInStock)
            {
                await ShowToastAsync("Déjà dans votre aromathèque.", false);
                return;
            }

            try
            {
                await _dbService.SaveAromeAsync(aromeCloud);
                aromeCloud.IsAlreadyInStock = true;
                ApplyFilters();
                await ShowToastAsync("Ajouté au stock ?", false);
                // The popup is closed only when the save succeeds.
                PopupDetail.IsVisible = false;
            }
            catch (SQLite.SQLiteException sqlEx) when (sqlEx.Message.Contains("UNIQUE constraint failed"))
            {
                // A unique-constraint failure means the record already exists locally, so the
                // product is flagged in stock and reported as a duplicate rather than as an error.
                aromeCloud.IsAlreadyInStock = true;
                ApplyFilters();
                await ShowToastAsync("Déjà dans votre aromathèque.", false);
            }
            catch (Exception ex)
            {
                await ShowToastAsync("Erreur ajout : " + ex.Message, true);
            }
        }

        private async Task ShowToastAsync(string message, bool isError = false)
        {
            // Cancelling the previous source ends its delay early; that earlier call then sees the
            // cancellation and leaves the bar visible for this message.
            _toastCts?.Cancel();
            _toastCts = new CancellationTokenSource();
            var token = _toastCts.Token;

            ToastBar.BackgroundColor = isError ? Color.FromArgb("#FFEBEE") : Color.FromArgb("#E8F5E9");
            ToastText.Text = message;
            ToastBar.IsVisible = true;

            // The cancellation exception is ignored; the bar hides after 1800 ms only if no newer
            // toast has taken over.
            try { await Task.Delay(1800, token); } catch { }
            if (!token.IsCancellationRequested)
            {
                ToastBar.IsVisible = false;
            }
        }

        private async void OnUpdateClicked(object? sender, EventArgs e)
        {
            var confirm = await DisplayAlert("Mise à jour", "Télécharger la dernière base et les fournisseurs ?", "Oui", "Non");
            if (!confirm)
            {
                return;
            }

            ShowLoader();
            try
            {
                await _fabricantService.PerformUpdate();

                var cloudFabs = await _fabricantService.GetCloudFabricantsAsync();
                // A null or empty manufacturer list skips the sync step.
                if (cloudFabs != null && cloudFabs.Count > 0)
                {
                    await _dbService.SyncFabricantsFromCloud(cloudFabs);
                }

                BannerUpdate.IsVisible = false;
                // Reloads so the in-stock flags and manufacturer filters match the updated data.
                await ChargerCatalogue();
                await ShowToastAsync("Mise à jour OK ?", false);
            }
            catch (Exception ex)
            {
                await ShowToastAsync("Problème MAJ : " + ex.Message, true);
            }
            finally
            {
                // Shows the list even when the update fails, replacing the loader started above.
                ShowList();
            }
        }

        private async void OnRetourClicked(object? sender, EventArgs e) => await Navigation.PopAsync();
    }
}
