/*
 * Builds a stock-replenishment order for one manufacturer. On load it fetches all aromas and
 * manufacturer records, and keeps only the records whose name appears as a manufacturer on some
 * aroma. Choosing a manufacturer fills the bound order lines, pre-filled with each aroma's
 * shortfall below its alert threshold. The checkbox and quantity-entry handlers then keep each
 * line's quantity and selection consistent: a zero quantity means unselected, and a positive one
 * means selected.
 */
using CALTAZO.Services;
using CALTAZO.Models;
using System.Globalization;
using System.Collections.ObjectModel;

namespace CALTAZO
{
    public partial class CommandePage : ContentPage
    {
        private readonly AromaDbService _dbService;
        private List<Arome> _allStock = new List<Arome>();
        private List<Fabricant> _fabricantsUtilises = new List<Fabricant>();
        
        /// <summary>
        /// Bound once as the list's ItemsSource, so the handlers below update the screen by
        /// clearing and adding to this same instance rather than replacing it.
        /// </summary>
        private readonly ObservableCollection<LigneCommande> _lignes;

        public CommandePage(AromaDbService dbService)
        {
            InitializeComponent();
            _dbService = dbService;
            _lignes = new ObservableCollection<LigneCommande>();
            ListCommande.ItemsSource = _lignes;
            
            // Runs without being awaited, so the constructor returns before the picker has items;
            // the picker is filled when the loading finishes.
            ChargerDonnees();
        }

        private async void ChargerDonnees()
        {
            // 1. Récupérer les arômes en stock (pour savoir quels fournisseurs sont utilisés)
            _allStock = await _dbService.GetAromesAsync();
            
            // 2. Récupérer les vraies fiches fournisseurs
            var toutesLesFiches = await _dbService.GetFabricantsAsync();
            
            // 3. Lier les fiches aux fabricants déjà associés dans le stock
            var nomsFabricantsDansStock = _allStock
                .Select(a => a.Fabricant)
                .Where(n => !string.IsNullOrWhiteSpace(n))
                .Distinct()
                .OrderBy(n => n)
                .ToList();

            // Matching is exact string equality on Nom, so a stock manufacturer name with no
            // record of the same spelling is left out of the picker.
            _fabricantsUtilises = toutesLesFiches
                .Where(f => nomsFabricantsDansStock.Contains(f.Nom))
                .OrderBy(f => f.Nom)
                .ToList();

            // Warns only when aromas exist but none of their manufacturer names matched a record;
            // an empty stock stays silent.
            if (_fabricantsUtilises.Count == 0 && _allStock.Count > 0)
            {
                await DisplayAlert("Info", "Aucun fabricant correspondant trouvé. Vérifiez vos fiches arômes.", "OK");
            }

            PickerFabricant.ItemsSource = _fabricantsUtilises;
            
            // With a single candidate, it is selected automatically so the user need not pick it.
            if (_fabricantsUtilises.Count == 1)
            {
                PickerFabricant.SelectedIndex = 0;
            }
        }

        private void OnFabricantChanged(object sender, EventArgs e)
        {
            if (PickerFabricant.SelectedIndex == -1 || !(PickerFabricant.SelectedItem is Fabricant fabSelectionne))
                return;

            // Récupérer les arômes de ce fabricant
            var aromesCritiques = _allStock
                .Where(a => a.Fabricant == fabSelectionne.Nom)
                .OrderBy(a => a.Nom)
                .ToList();

            _lignes.Clear();
            foreach (var arome in aromesCritiques)
            {
                // Pré-remplir la quantité avec la différence pour combler le seuil d'alerte
                double deficit = Math.Max(0, arome.SeuilAlerteKg - arome.StockKg);
                // Example: threshold 5, stock 3.456 gives a deficit of 1.544, rounded to 1.54 and
                // selected; stock at or above the threshold gives 0 and leaves the line unchecked.
                double manque = deficit > 0 ? Math.Round(deficit, 2) : 0;
                
                _lignes.Add(new LigneCommande
                {
                    AromeRef = arome,
                    QuantiteACommander = manque,
                    IsSelected = manque > 0
                });
            }
        }

        private void OnRowCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (!(sender is CheckBox cb) || !(cb.BindingContext is LigneCommande ligne))
                return;

            // Re-checking a line with no quantity restores the deficit, or 0.10 when stock already
            // meets the threshold, so a checked line never orders zero.
            if (e.Value && ligne.QuantiteACommander <= 0)
            {
                // Recalcul du défaut si l'utilisateur décoche puis recoche
                double deficit = Math.Max(0, ligne.AromeRef.SeuilAlerteKg - ligne.AromeRef.StockKg);
                ligne.QuantiteACommander = deficit > 0 ? Math.Round(deficit, 2) : 0.10;
            }
            else if (!e.Value)
            {
                ligne.QuantiteACommander = 0;
            }
        }

        private void OnQtyChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender is Entry entry) || !(entry.BindingContext is LigneCommande ligne))
                return;

            // The fallback of -1 marks unparseable text. Such text, and typed negative values, are
            // ignored and leave the previous quantity in place.
            double val = ParseDouble(entry.Text, -1);
            if (val < 0) return;

            // Rounding happens before the zero test, so an entry like 0.004 becomes 0 and
            // deselects the line.
            val = Math.Round(val, 2);
            if (val <= 0)
            {
                ligne.QuantiteACommander = 0;
                ligne.IsSelected = false;
            }
            else
            {
                ligne.QuantiteACommander = val;
                ligne.IsSelected = true;
            }
        }

        private double ParseDouble(string input, double fallback)
        {
            if (string.IsNullOrWhiteSpace(input)) return fallback;
            // Commas become dots so that "1,5" parses as 1.5 under the invariant culture.
            input = input.Trim().Replace(',', '.');
            if (!double.TryParse(input, NumberStyles.Any, CultureInfo.InvariantCulture, out double result))
                return fallback;
            return result;
        }

        private async void OnRetourClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
