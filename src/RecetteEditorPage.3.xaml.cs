/*
 * Builds in code the visual template for one recipe row: a seven-column grid whose label and
 * numeric entries bind to the row item's properties, and whose two round buttons carry that item
 * as their command parameter. Edits to the density, grams, mL and percent fields go to the page's
 * change handlers, and the fill and delete buttons go to its click handlers. Colours are looked up
 * first in the page's resources, then in the application's.
 */
using CALTAZO.Services;
using CALTAZO.Models;
using Microsoft.Maui.Controls.Shapes;
using System.Threading.Tasks;

namespace CALTAZO
{
    public partial class RecetteEditorPage : ContentPage
    {
        // Gabarit d'une ligne de la recette : nom, densité, grammes, mL, %, remplir à 100 %, supprimer
        private View CreerLigneTemplate()
        {
            // The name column takes all remaining width, the four fields get fixed widths of 90,
            // 100, 100 and 80, and each button gets 36; the column indexes 0 to 6 in the Add calls
            // below must follow this order.
            var grille = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(90)),
                    new ColumnDefinition(new GridLength(100)),
                    new ColumnDefinition(new GridLength(100)),
                    new ColumnDefinition(new GridLength(80)),
                    new ColumnDefinition(new GridLength(36)),
                    new ColumnDefinition(new GridLength(36))
                },
                Padding = new Thickness(0, 10)
            };

            var nom = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = Ressource("LabDarkText") as Color
            };
            // No source is set, so the path resolves against the row's BindingContext, which is
            // the item the template is applied to.
            nom.SetBinding(Label.TextProperty, "NomArome");
            grille.Add(nom, 0);

            var densite = CreerChampNumerique("Densite");
            densite.TextChanged += OnLineDensityChanged;
            // The placeholder only shows while the bound text is empty; it does not give the item
            // a density of 1.
            densite.Placeholder = "1";
            grille.Add(EncadrerChamp(densite), 1);

            var poids = CreerChampNumerique("PoidsGr");
            poids.TextChanged += OnLineGrChanged;
            grille.Add(EncadrerChamp(poids), 2);

            var volume = CreerChampNumerique("VolumeMl");
            volume.TextColor = Colors.Gray;
            volume.TextChanged += OnLineMlChanged;
            grille.Add(EncadrerChamp(volume), 3);

            var pourcentage = CreerChampNumerique("Pourcentage");
            pourcentage.FontAttributes = FontAttributes.Bold;
            pourcentage.TextColor = Ressource("LabPrimary") as Color;
            pourcentage.TextChanged += OnLinePctChanged;
            grille.Add(EncadrerChamp(pourcentage), 4);

            // If the resource is missing or is not a Color, the cast gives null, which
            // CreerBoutonRond accepts through its Color? parameter.
            var boutonRemplir = CreerBoutonRond("➜", Ressource("LabPrimary") as Color, Color.FromArgb("#E8F0FE"));
            boutonRemplir.Clicked += OnFillTo100Clicked;
            grille.Add(boutonRemplir, 5);

            var boutonSupprimer = CreerBoutonRond("✘", Color.FromArgb("#D32F2F"), Color.FromArgb("#FFEBEE"));
            boutonSupprimer.Clicked += OnDeleteLineClicked;
            grille.Add(boutonSupprimer, 6);

            return grille;
        }

        private static Entry CreerChampNumerique(string chemin)
        {
            var champ = new Entry
            {
                Keyboard = Keyboard.Numeric,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14
            };
            // TwoWay binding writes typed text back to the item's property, so edits reach the
            // model without extra code.
            champ.SetBinding(Entry.TextProperty, chemin, BindingMode.TwoWay);
            return champ;
        }

        private static Border EncadrerChamp(Entry champ)
        {
            return new Border
            {
                Stroke = new SolidColorBrush(Color.FromArgb("#E0E0E0")),
                StrokeShape = new RoundRectangle { CornerRadius = 6 },
                Padding = new Thickness(6, 0),
                HeightRequest = 40,
                Margin = 2,
                Content = champ
            };
        }

        private static Button CreerBoutonRond(string texte, Color? couleurTexte, Color couleurFond)
        {
            var bouton = new Button
            {
                Text = texte,
                TextColor = couleurTexte,
                BackgroundColor = couleurFond,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                Padding = 0,
                HeightRequest = 34,
                WidthRequest = 34,
                CornerRadius = 17,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            // The "." path passes the whole BindingContext, so a click handler can read the row's
            // item from the sender's CommandParameter.
            bouton.SetBinding(Button.CommandParameterProperty, ".");
            return bouton;
        }

        private object? Ressource(string cle)
        {
            // Page resources take priority over application resources with the same key, and the
            // method returns null when neither has the key.
            if (Resources.TryGetValue(cle, out var valeur)) return valeur;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(cle, out valeur)) return valeur;
            return null;
        }
    }
}
