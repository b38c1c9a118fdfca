/*
 * Lists the manufacturers and a catalogue of cosmetic-ingredient items loaded through
 * supabaseService, and lets the user filter, add, import or re-download that catalogue.
 * RefreshData is the single reload path: it rebuilds the manufacturer list, refills _cache, then
 * re-applies the current search so CloudList reflects the new data. OnSearchChanged filters only
 * the in-memory _cache and never queries the service. The add, import and update handlers write
 * through the service, then call RefreshData; the update handler also restores the table from
 * _cache when the download fails.
 */
using CALTAZO.Data;
using CALTAZO.Models;
using CALTAZO.Services;
using System;
using System.Linq;
using System.Collections.ObjectModel;

namespace CALTAZO
{
    public partial class FabricantsPage : ContentPage
    {
        /// <summary>
        /// Last catalogue loaded by RefreshData. It is the source for search filtering and the only
        /// copy used to rebuild the table after a failed update.
        /// </summary>
        private ObservableCollection<CosingItem> _cache = new();
        
        public FabricantsPage()
        {
            InitializeComponent();
        }
        
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await RefreshData();
        }

        /// <summary>
        /// Errors are caught here and shown as an alert, so callers never see them. If the
        /// manufacturer load fails, the catalogue is not loaded and the loader stays visible.
        /// </summary>
        private async Task RefreshData()
        {
            try
            {
                var registryData = await supabaseService.Db.GetAllAsync<Enterprise>() ?? new List<Enterprise>();
                // Display projection with placeholders: a null name becomes "Inconnu", a blank
                // city "N.C.", and "acme" gives Initial "A".
                ListFabricants.ItemsSource = registryData.Select(e => new FabricantDisplayItem {
                    EnterpriseName = e.CompanyName ?? "Inconnu",
                    City = string.IsNullOrWhiteSpace(e.City) ? "N.C." : e.City.ToUpper(),
                    Locality = string.IsNullOrWhiteSpace(e.Locality) ? "N.C." : e.Locality.ToUpper(),
                    Initial = string.IsNullOrEmpty(e.CompanyName) ? "?" : e.CompanyName[..1].ToUpper()
                }).ToList();

                var dbItems = await supabaseService.Db.GetAllCosingAsync();
                // The cache is cleared and refilled in place rather than replaced, so the same
                // collection instance stays in use.
                _cache.Clear();
                foreach (var i in dbItems) _cache.Add(i);
                
                Loader.IsVisible = false; 
                CloudList.IsVisible = true; 
                // Re-runs the filter with the current SearchEntry text so a reload keeps the
                // user's search.
                OnSearchChanged(null, null);

                BannerUpdate.IsVisible = await supabaseService.HasUpdatesAsync("COSING");
            }
            catch(Exception ex) 
            { 
                await DisplayAlert("Erreur Base", $"Impossible de charger le catalogue : {ex.Message}", "OK"); 
            }
        }

        private async void OnUpdateClicked(object sender, EventArgs e)
        {
            try
            {
                Loader.IsVisible = true;
                CloudList.IsVisible = false;
                BannerUpdate.IsVisible = false;
                ToastText.Text = "⌛ Nettoyage de l'ancienne base...";
                ToastBar.IsVisible = true;

                // The old table is emptied before the download starts. If the download then fails,
                // the catch puts the previous catalogue back from the cache.
                await supabaseService.DeleteByTableAsync("COSING");

                ToastText.Text = "📥 Téléchargement de la nouvelle base : 0 / 0";

                // Progress reports are dispatched to the main thread before the toast label is
                // changed.
                var cosingProgress = new Progress<(int current, int total, string label)>(p => MainThread.BeginInvokeOnMainThread(() =>
                {
                    ToastText.Text = $"📥 {p.label} : {p.current} / {p.total}";
                }));

                await supabaseService.Insert.CosingAsync(cosingProgress);
                await RefreshData();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erreur", ex.Message, "OK");
                // On failure the loader is hidden, the table gets the previous catalogue back from
                // the cache, and RefreshData shows the list again.
                Loader.IsVisible = false;
                await supabaseService.DeleteByTableAsync("COSING");
                await supabaseService.Insert.CosingAsync(_cache.ToArray());
                await RefreshData();
            }
            finally
            {
                ToastBar.IsVisible = false;
            }
        }

        private void OnSearchChanged(object sender, TextChangedEventArgs e)
        {
            // A null search box becomes "", and Contains("") is true, so an empty search keeps
            // every item that has at least one of the four fields non-empty.
            string searchValue = SearchEntry.Text?.ToLower() ?? "";
            var filtered = _cache.Where(x => 
                (!string.IsNullOrEmpty(x.Name) && x.Name.ToLower().Contains(searchValue)) ||
                (!string.IsNullOrEmpty(x.Code) && x.Code.ToLower().Contains(searchValue)) ||
                (!string.IsNullOrEmpty(x.InciName) && x.InciName.ToLower().Contains(searchValue)) ||
                (!string.IsNullOrEmpty(x.CasNumbers) && x.CasNumbers.Contains(searchValue))
            ).ToList();

            foreach (var item in filtered)
            {
                item.IsAlreadyInStock = _cache.Any(p => p.Code == item.Code);
            }
            
            CloudList.ItemsSource = filtered;
        }

        private async void OnAddToStockClicked(object sender, EventArgs e)
        {
            if (sender is Button btn && btn.CommandParameter is CosingItem selectedItem)
            {
                bool isAlreadyAdded = _cache.Any(i => i.Code == selectedItem.Code);
                
                if (isAlreadyAdded)
                {
                    await DisplayAlert("Extraction", $"L'extrait '{selectedItem.Name}' est déjà dans votre aromathèque.", "OK");
                    return;
                }

                await supabaseService.Insert.CosingAsync(new[] { selectedItem });
                await RefreshData();
                await ShowSuccessToast($"✓ '{selectedItem.Name}' ajouté au stock.");
            }
        }

        private async void OnImportClicked(object sender, EventArgs e)
        {
            // Acts on the page's BindingContext, used as the item shown in the detail popup, and
            // does nothing when it is not a CosingItem.
            if (BindingContext is CosingItem selectedItem)
            {
                bool isAlreadyAdded = _cache.Any(i => i.Code == selectedItem.Code);
                
                if (isAlreadyAdded)
                {
                    DisplayAlert("Extraction", $"L'extrait '{selectedItem.Name}' est déjà dans votre aromathèque.", "OK");
                    return;
                }

                // Writes with AddOrUpdateCosingAsync instead of Insert, then reloads before
                // closing the popup.
                await supabaseService.Db.AddOrUpdateCosingAsync(selectedItem);
                await RefreshData(); 
                PopupDetail.IsVisible = false;
                await ShowSuccessToast($"✓ '{selectedItem.Name}' ajouté au stock.");
            }
        }

        private async void OnRetourClicked(object sender, EventArgs e) => await Navigation.PopAsync();
        private void OnClosePopupClicked(object sender, EventArgs e) => PopupDetail.IsVisible = false;

        /// <summary>
        /// The toast stays visible for 2000 ms. A later call overwrites the text, but the earlier
        /// delay still hides the bar when it ends.
        /// </summary>
        private async Task ShowSuccessToast(string msg)
        {
            ToastText.Text = msg;
            ToastBar.IsVisible = true;
            await Task.Delay(2000);
            ToastBar.IsVisible = false;
        }

        /// <summary>
        /// Flattened, non-null view of an Enterprise used only as the manufacturer list's items.
        /// </summary>
        public class FabricantDisplayItem
        {
            public string EnterpriseName { get; set; } = "";
            public string City { get; set; } = "";
            public string Locality { get; set; } = "";
            public string Initial { get; set; } = "";
        }
    }
}
