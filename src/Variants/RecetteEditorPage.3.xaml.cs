using CALTAZO.Services;
using CALTAZO.Models;
using Microsoft.Maui.Controls.Shapes;
using System.Threading.Tasks;

namespace CALTAZO
{
    public partial class RecetteEditorPage : ContentPage
    {
        public RecetteEditorPage()
        {
            InitializeComponent();
            // Rows are built in code. Each row gets its own Entries, and their TextChanged
            // handlers are wired to that row's line.
            RecetteEditionList.ItemTemplate = new DataTemplate(CreerLigneTemplate);
            Title = "";
            
            // HeaderBar au-dessus
            var headerBar = HeaderSummaryBar.CreateHeaderSummaryBar("🧪 Édition de la recette",
                onRetour: async () =>
                {
                    await Navigation.PopAsync();
                },
                onAjouter: async () =>
                {
                    // Naviguer vers la page de dosage avec la recette actuellement en cours d'édition
                    await Navigation.PushAsync(new DosagePipettesPage(Recette.RecetteEdition));
                },
                onImporter: async () =>
                {
                    await ImporterRecetteAsync();
                },
                onSauvegarder: async () =>
                {
                    await SauvegarderRecetteAsync(Recette.RecetteEdition);
                },
                onReset: () =>
                {
                    Recette.ReinitialiserRecetteEdition();
                    // ItemsSource is assigned again after a reset so the list follows the Lignes
                    // collection that RecetteEdition holds afterwards.
                    RecetteEditionList.ItemsSource = Recette.RecetteEdition.Lignes;
                    AlerteHelper.AfficherToast("🗑️ Recette réinitialisée");
                });
            
            // this.Content still holds the layout built by InitializeComponent, so it must be read
            // here before Content is replaced. It ends up inside the ScrollView, under the header
            // bar.
            Content = new Microsoft.Maui.Controls.VerticalStackLayout
            {
                Children =
                {
                    headerBar,
                    new Microsoft.Maui.Controls.ScrollView
                    {
                        Content = this.Content
                    }
                }
            };
            
            // Configurer la source de données
            RecetteEditionList.ItemsSource = Recette.RecetteEdition.Lignes;
        }

        private void OnLineGrChanged(object? sender, TextChangedEventArgs e)
        {
            // Only an Entry whose BindingContext is a recipe line is handled. Any other sender is
            // ignored.
            if (sender is not Entry entry || entry.BindingContext is not LigneFormuleModel ligne) return;
            
            // The result is false when the new value exceeds the 500 mL capacity. The row is still
            // refreshed below in either case, so the warning does not block the edit.
            var respecteLimite = CALTAZO.Services.FormuleService.ReverseCalculFromGr(ligne, e.NewTextValue);
            if (!respecteLimite)
            {
                AlerteHelper.AfficherToast("⚠️ Dépasse la contenance maximale (500mL)");
            }
            // One edited field changes the others (grams, mL, %). All bindings of the line are
            // notified so every column shows the recalculated values.
            ligne.NotifierTout();
        }

        private void OnLineMlChanged(object? sender, TextChangedEventArgs e)
        {
            if (sender is not Entry entry || entry.BindingContext is not LigneFormuleModel ligne) return;

            var respecteLimite = FormuleService.ReverseCalculFromMl(ligne, e.NewTextValue);
            if (!respecteLimite)
            {
                AlerteHelper.AfficherToast("⚠️ Dépasse la contenance maximale (500mL)");
            }
            ligne.NotifierTout();

        }

        private void OnLinePctChanged(object? sender, TextChangedEventArgs e)
        {
            if (sender is not Entry entry || entry.BindingContext is not LigneFormuleModel ligne) return;

            var respecteLimite = FormuleService.ReverseCalculFromPct(ligne, e.NewTextValue);
            if (!respecteLimite)
            {
                AlerteHelper.AfficherToast("⚠️ Dépasse la contenance maximale (500mL)");
                 
            }
            ligne.NotifierTout();
        }

        private void OnLineDensityChanged(object? sender, TextChangedEventArgs e)
        {
            if (sender is not Entry entry || entry.BindingContext is not LigneFormuleModel ligne) return;

            var respecteLimite = FormuleService.ReverseCalculFromDensity(ligne, e.NewTextValue);
            if (!respecteLimite)
            {
                AlerteHelper.AfficherToast("⚠️ Dépasse la contenance maximale (500mL)");
            }
            ligne.NotifierTout();
        }

        private void OnDeleteLineClicked(object? sender, EventArgs e)
        {
            // The button's BindingContext is the row's line. Removing it from Lignes removes the
            // row from the list.
            if (sender is not Button btn || btn.BindingContext is not LigneFormuleModel ligne) return;

            Recette.RecetteEdition.Lignes.Remove(ligne);
        }

        private void OnFillTo100Clicked(object? sender, EventArgs e)
        {
            if (sender is not Button btn || btn.BindingContext is not LigneFormuleModel ligne) return;
            // The line is completed so the recipe totals 100 %. The new values come from
            // FormuleService.
            FormuleService.FillTo100Pct(ligne);
        }

        private async Task SauvegarderRecetteSousNomAsync(Recette recetteActuelle)
        {
            string ? nomfichier = await AlerteHelper.DemanderNomAsync("Enregistrer sous", "Nom du fichier :");
            // A null answer (dialog cancelled) or a blank name stops the save with nothing
            // written.
            if (nomfichier is null || nomfichier.Trim() == "") { return; }
            string Volume = recetteActuelle.VolumeMl.ToString();
            // The file name combines the volume and the typed name. For example, 250 mL and
            // "Citron" give "Recette-250ml-Citron".
            string nomParDefaut = $"Recette-{Volume}ml-{nomfichier}";
            recetteActuelle.Nom = nomParDefaut;
            await SauvegarderRecetteAsync(recetteActuelle);
            AlerteHelper.AfficherToast($"✅ Recette enregistré sous '{nomParDefaut}' !");

        }

        private async Task SauvegarderRecetteAsync(Recette recetteActuelle)
        {

            // Save errors are shown as a toast instead of being thrown, so the page stays open.
            try
            {
                // Créer le dossier Recettes si nécessaire
                var storageHelper = new IStorageHelper();
                var savedName = await storageHelper.SaveToAssetsSubFolderAsync(recetteActuelle, "Recettes");

                AlerteHelper.AfficherToast($"✅ Recette '{recetteActuelle.Nom}' sauvegardée dans Assets/Recettes/{savedName}");
            }
            catch (Exception ex)
            {
              AlerteHelper.AfficherToast($"⚠️ Erreur de Sauvegarde : {ex.Message} -.-");
            }
        }

        private async Task ImporterRecetteAsync()
        {
            try
            {
                var storageHelper = new IStorageHelper();
                var fichiers = await storageHelper.GetRecettesJsonFilesAsync();
                
                // Only the main Recettes folder is checked. If it is empty, the AT25 choice is
                // never offered, even when that subfolder holds files.
                if (fichiers.Count == 0)
                {
                    AlerteHelper.AfficherToast("⚠️ Aucune recette trouvée dans Assets/Recettes");
                    return;
                }

                var typeRecette = await AlerteHelper.DemanderChoixAsync("Imports", "Quelles Recettes voulez-vous ?", "🧪 Recettes","💾 AT25");

                string? recetteJson = null;
                switch (typeRecette)
                {
                    case "🧪 Recettes":
                        recetteJson = await AlerteHelper.ChoisirFichierJsonAsync("Recettes chargées", fichiers);
                        break;
                    // This is the value DemanderChoixAsync gives when the choice is cancelled.
                    // Import stops without touching the current recipe.
                    case "⚠️ Analyse annulée":
                        return;
                    case "💾 AT25":
                        var fichiers2 = await storageHelper.GetRecettesJsonFilesAsync("Recettes\\AT25");
                        recetteJson = await AlerteHelper.ChoisirFichierJsonAsync("Recettes en attente", fichiers2);
                        break;
                    default:
                        // Any other answer becomes an empty string, so the check below returns
                        // early.
                        recetteJson = "";
                        break;
                }
                if (recetteJson is null || recetteJson.Trim() == "")
                {
                    return;
                }
                var loaded = await storageHelper.LoadFromAssetsAsync(recetteJson);

                if (loaded != null)
                {
                    // The current lines are cleared before the loaded recipe is applied, so no old
                    // lines stay mixed with the imported ones.
                    Recette.RecetteEdition.Lignes.Clear();
                    Recette.ChargerRecetteEnCours(loaded);
                    // The edited recipe takes the loaded name plus a suffix. For example, "Base"
                    // becomes "Base_Copie".
                    Recette.RecetteEdition.Nom = loaded.Nom + "_Copie";
                    // ItemsSource is assigned again so the list shows the Lignes collection that
                    // RecetteEdition holds after loading.
                    RecetteEditionList.ItemsSource = Recette.RecetteEdition.Lignes;
                    AlerteHelper.AfficherToast($"✅ Recette '{loaded.Nom}' chargée ({loaded.VolumeMl} mL)");
                }
            }
            catch (Exception ex)
            {
                AlerteHelper.AfficherToast($"⚠️ Erreur import : {ex.Message}");
            }
        }

}
}
