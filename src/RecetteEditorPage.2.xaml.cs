/*
 * Builds the recipe editor screen in code: a header with back, total-ml entry and save buttons, a
 * composition table with totals, and a searchable stock list.
 */
using CALTAZO.Models;
using Microsoft.Maui.Controls.Shapes;

namespace CALTAZO;

public partial class RecetteEditorPage : ContentPage
{
    private Label LblTitreRecette;
    private Entry EntryTotal;
    private CollectionView ListComposition;
    private Label LblTotalGr;
    private Label LblTotalMl;
    private Label LblTotalPercent;
    private Entry SearchStock;
    private CollectionView ListStock;

    /// <summary>
    /// Assigns every field above, so they stay null until this runs.
    /// </summary>
    private void InitializeComponent()
    {
        BackgroundColor = Color.FromArgb("#E0E0E0");
        NavigationPage.SetHasNavigationBar(this, false);

        var racine = new Grid
        {
            RowDefinitions = { new RowDefinition(new GridLength(60)), new RowDefinition(GridLength.Star) },
            ColumnDefinitions = { new ColumnDefinition(new GridLength(1.2, GridUnitType.Star)), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 2
        };

        // En-tête
        var entete = new Border
        {
            BackgroundColor = Colors.White,
            StrokeThickness = 0,
            Padding = new Thickness(15, 0),
            Shadow = new Shadow { Brush = Brush.Black, Offset = new Point(0, 1), Radius = 3, Opacity = 0.1f }
        };
        Grid.SetColumnSpan(entete, 2);

        var grilleEntete = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)
            }
        };

        var btnRetour = new Button
        {
            Text = "←",
            BackgroundColor = Color.FromArgb("#F0F3F8"),
            TextColor = Colors.Black,
            HeightRequest = 36,
            WidthRequest = 40,
            CornerRadius = 18,
            FontAttributes = FontAttributes.Bold
        };
        btnRetour.Clicked += OnRetourClicked;
        grilleEntete.Add(btnRetour, 0);

        var titre = new VerticalStackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Spacing = 0
        };
        LblTitreRecette = new Label
        {
            Text = "Nom Recette",
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center
        };
        LblTitreRecette.SetValue(Label.TextColorProperty, Ressource("LabDarkText"));
        titre.Add(LblTitreRecette);
        titre.Add(new Label
        {
            Text = "Éditeur de synergie",
            FontSize = 10,
            TextColor = Colors.Gray,
            HorizontalOptions = LayoutOptions.Center
        });
        grilleEntete.Add(titre, 1);

        var cadreTotal = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = 10 },
            Padding = new Thickness(5, 0),
            HeightRequest = 36,
            Margin = new Thickness(0, 0, 10, 0),
            WidthRequest = 140
        };
        cadreTotal.SetValue(Border.StrokeProperty, Ressource("LabPrimary"));

        var grilleTotal = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
        };
        EntryTotal = new Entry
        {
            Keyboard = Keyboard.Numeric,
            HorizontalTextAlignment = TextAlignment.Center,
            FontSize = 14,
            FontAttributes = FontAttributes.Bold
        };
        EntryTotal.SetBinding(Entry.TextProperty, "QuantiteTotale");
        EntryTotal.SetValue(Entry.TextColorProperty, Ressource("LabDarkText"));
        EntryTotal.TextChanged += OnTotalChanged;
        grilleTotal.Add(EntryTotal, 0);
        grilleTotal.Add(new Label
        {
            Text = "ml",
            VerticalOptions = LayoutOptions.Center,
            TextColor = Colors.Gray,
            FontSize = 12,
            Margin = new Thickness(0, 0, 5, 0)
        }, 1);
        cadreTotal.Content = grilleTotal;
        grilleEntete.Add(cadreTotal, 2);

        var btnSauver = new Button
        {
            Text = "💾",
            TextColor = Colors.White,
            HeightRequest = 36,
            WidthRequest = 40,
            CornerRadius = 18,
            FontAttributes = FontAttributes.Bold
        };
        btnSauver.Clicked += OnSaveClicked;
        btnSauver.SetValue(VisualElement.BackgroundColorProperty, Ressource("LabPrimary"));
        grilleEntete.Add(btnSauver, 3);

        entete.Content = grilleEntete;
        racine.Add(entete, 0, 0);

        // Composition
        var panneauComposition = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            },
            BackgroundColor = Colors.White,
            Padding = new Thickness(15)
        };

        var titreComposition = new Label
        {
            Text = "🧪 Composition",
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(0, 0, 0, 10)
        };
        titreComposition.SetValue(Label.TextColorProperty, Ressource("LabPrimary"));
        panneauComposition.Add(titreComposition, 0, 0);

        Label EnTeteColonne(string texte) => new Label
        {
            Text = texte,
            FontSize = 11,
            TextColor = Colors.Gray,
            FontAttributes = FontAttributes.Bold
        };

        var enTetesColonnes = new Grid
        {
            Margin = new Thickness(0, 30, 0, 5),
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(90)),
                new ColumnDefinition(new GridLength(100)),
                new ColumnDefinition(new GridLength(100)),
                new ColumnDefinition(new GridLength(80)),
                new ColumnDefinition(new GridLength(36)),
                new ColumnDefinition(new GridLength(36))
            }
        };
        enTetesColonnes.Add(EnTeteColonne("ARÔME"), 0);
        var enTeteDensite = EnTeteColonne("DENSITÉ");
        enTeteDensite.HorizontalOptions = LayoutOptions.Center;
        enTetesColonnes.Add(enTeteDensite, 1);
        var enTeteGrammes = EnTeteColonne("GRAMMES");
        enTeteGrammes.HorizontalOptions = LayoutOptions.Center;
        enTetesColonnes.Add(enTeteGrammes, 2);
        var enTeteMl = EnTeteColonne("ML");
        enTeteMl.HorizontalOptions = LayoutOptions.Center;
        enTetesColonnes.Add(enTeteMl, 3);
        var enTetePourcent = EnTeteColonne("%");
        enTetePourcent.HorizontalOptions = LayoutOptions.Center;
        enTetesColonnes.Add(enTetePourcent, 4);
        panneauComposition.Add(enTetesColonnes, 0, 0);

        var separateur = new BoxView
        {
            HeightRequest = 1,
            VerticalOptions = LayoutOptions.End
        };
        separateur.SetValue(BoxView.ColorProperty, Ressource("Gray200"));
        panneauComposition.Add(separateur, 0, 0);

        ListComposition = new CollectionView
        {
            SelectionMode = SelectionMode.None,
            ItemTemplate = new DataTemplate(CreerLigneTemplate)
        };
        panneauComposition.Add(ListComposition, 0, 1);

        var cadreTotaux = new Border
        {
            BackgroundColor = Color.FromArgb("#F5F5F5"),
            StrokeThickness = 0,
            Padding = new Thickness(10),
            Margin = new Thickness(0, 10, 0, 0),
            StrokeShape = new RoundRectangle { CornerRadius = 10 }
        };
        var totaux = new HorizontalStackLayout
        {
            Spacing = 20,
            HorizontalOptions = LayoutOptions.End
        };
        LblTotalGr = new Label { Text = "Total: 0g", FontAttributes = FontAttributes.Bold };
        LblTotalGr.SetValue(Label.TextColorProperty, Ressource("LabDarkText"));
        totaux.Add(LblTotalGr);
        LblTotalMl = new Label { Text = "0ml", TextColor = Colors.Gray };
        totaux.Add(LblTotalMl);
        LblTotalPercent = new Label { Text = "0%", FontAttributes = FontAttributes.Bold };
        LblTotalPercent.SetValue(Label.TextColorProperty, Ressource("LabPrimary"));
        totaux.Add(LblTotalPercent);
        cadreTotaux.Content = totaux;
        panneauComposition.Add(cadreTotaux, 0, 2);

        racine.Add(panneauComposition, 0, 1);

        // Stock
        var panneauStock = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            },
            BackgroundColor = Color.FromArgb("#F9FAFB"),
            Padding = new Thickness(15)
        };

        var titreStock = new Label
        {
            Text = "📦 Stock Labo",
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(0, 0, 0, 10)
        };
        titreStock.SetValue(Label.TextColorProperty, Ressource("LabDarkText"));
        panneauStock.Add(titreStock, 0, 0);

        var cadreRecherche = new Border
        {
            BackgroundColor = Colors.White,
            StrokeShape = new RoundRectangle { CornerRadius = 8 },
            Padding = new Thickness(10, 0),
            HeightRequest = 40,
            Margin = new Thickness(0, 0, 0, 10)
        };
        cadreRecherche.SetValue(Border.StrokeProperty, Ressource("Gray300"));
        SearchStock = new Entry
        {
            Placeholder = "Chercher un ingrédient...",
            FontSize = 13
        };
        SearchStock.TextChanged += OnSearchStockChanged;
        cadreRecherche.Content = SearchStock;
        panneauStock.Add(cadreRecherche, 0, 1);

        ListStock = new CollectionView
        {
            SelectionMode = SelectionMode.Single,
            ItemTemplate = new DataTemplate(new cd(this).LoadDataTemplate)
        };
        panneauStock.Add(ListStock, 0, 2);

        panneauStock.Add(new Label
        {
            Text = "Double-cliquez pour ajouter",
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.Center,
            FontSize = 10,
            TextColor = Colors.Gray,
            Margin = new Thickness(0, 0, 0, 5),
            InputTransparent = true
        }, 0, 2);

        racine.Add(panneauStock, 1, 1);

        Content = racine;
    }
}
