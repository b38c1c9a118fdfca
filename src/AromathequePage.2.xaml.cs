/*
 * Builds the page layout in code: a header with a back button, a filter panel whose search box and
 * family checkboxes all raise OnFilterChanged, a list area with a count badge and column headers,
 * and a hidden edit popup. Each named control field starts as null! and is set only when
 * InitializeComponent runs.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;

namespace CALTAZO;

/// <summary>
/// Page Aromathèque — gestion du stock et des références des arômes.
/// La mise en page est construite en C#.
/// </summary>
public partial class AromathequePage : ContentPage
{
    // Contrôles nommés de la mise en page
    private Entry SearchEntry = null!;
    /// <summary>
    /// Each of the five family checkboxes is created by the local AddFamilyFilter helper.
    /// </summary>
    private CheckBox ChkFruite = null!;
    private CheckBox ChkGourmand = null!;
    private CheckBox ChkBonbon = null!;
    private CheckBox ChkComplexe = null!;
    private CheckBox ChkFrais = null!;
    private Label LblCount = null!;
    private CollectionView AromaList = null!;
    private Grid PopupEdit = null!;
    private Entry EditNom = null!;
    private Entry EditNomLatin = null!;
    private Entry EditRef = null!;
    private Picker PickerFamille = null!;
    private Picker PickerFab = null!;
    private Entry EditDensite = null!;
    private Entry EditStock = null!;
    private Entry EditSeuil = null!;

    // ─── MISE EN PAGE ───────────────────────────────────────────
    private static void SetResource(BindableObject target, BindableProperty property, string key)
    {
        // Sets the property only when an application exists and the key is found, so a missing
        // resource leaves the control's default value.
        if (Application.Current?.Resources.TryGetValue(key, out var value) == true)
            target.SetValue(property, value);
    }

    /// <summary>
    /// The popup is added to root last and spans both rows, so when it is shown it covers the
    /// header and body. Its transparent backdrop, Fermer and Annuler all route to
    /// OnCancelPopupClicked.
    /// </summary>
    private void InitializeComponent()
    {
        SetResource(this, VisualElement.BackgroundColorProperty, "LabBackground");
        NavigationPage.SetHasNavigationBar(this, false);

        var root = new Grid
        {
            RowDefinitions = { new RowDefinition(new GridLength(60)), new RowDefinition(GridLength.Star) },
            Padding = new Thickness(0)
        };

        // En-tête
        var header = new Border
        {
            BackgroundColor = Colors.White,
            StrokeThickness = 0,
            Padding = new Thickness(20, 0),
            Shadow = new Shadow { Brush = Brush.Black, Offset = new Point(0, 2), Radius = 5, Opacity = 0.05f }
        };
        var headerGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
        };

        var btnRetour = new Border
        {
            BackgroundColor = Color.FromArgb("#F0F3F8"),
            StrokeThickness = 0,
            HeightRequest = 40,
            WidthRequest = 110,
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(20) }
        };
        var tapRetour = new TapGestureRecognizer();
        tapRetour.Tapped += OnRetourClicked;
        btnRetour.GestureRecognizers.Add(tapRetour);
        var retourStack = new HorizontalStackLayout { Spacing = 8, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
        var lblArrow = new Label { Text = "←", FontSize = 20, FontAttributes = FontAttributes.Bold, TranslationY = -2 };
        SetResource(lblArrow, Label.TextColorProperty, "LabPrimary");
        retourStack.Add(lblArrow);
        var lblRetour = new Label { Text = "Retour", FontSize = 14, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
        SetResource(lblRetour, Label.TextColorProperty, "LabDarkText");
        retourStack.Add(lblRetour);
        btnRetour.Content = retourStack;
        headerGrid.Add(btnRetour, 0);

        var titleStack = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Spacing = 10 };
        titleStack.Add(new Label { Text = "🌿", FontSize = 24 });
        var lblTitle = new Label { Text = "Aromathèque", FontSize = 20, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
        SetResource(lblTitle, Label.TextColorProperty, "LabDarkText");
        titleStack.Add(lblTitle);
        headerGrid.Add(titleStack, 1);

        header.Content = headerGrid;
        root.Add(header, 0, 0);

        // Corps : filtres + liste
        var body = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(new GridLength(280)), new ColumnDefinition(GridLength.Star) },
            Padding = new Thickness(20),
            ColumnSpacing = 20
        };

        var filterPanel = new Border
        {
            BackgroundColor = Colors.White,
            StrokeThickness = 0,
            Padding = new Thickness(15),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(15) }
        };
        var filterStack = new VerticalStackLayout { Spacing = 15 };

        var lblFiltres = new Label { Text = "Filtres", FontAttributes = FontAttributes.Bold, FontSize = 18 };
        SetResource(lblFiltres, Label.TextColorProperty, "LabPrimary");
        filterStack.Add(lblFiltres);

        var searchBorder = new Border
        {
            Padding = new Thickness(5, 0),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) }
        };
        SetResource(searchBorder, Border.StrokeProperty, "Gray300");
        SearchEntry = new Entry { Placeholder = "Nom, Réf...", FontSize = 13 };
        SearchEntry.TextChanged += OnFilterChanged;
        searchBorder.Content = SearchEntry;
        filterStack.Add(searchBorder);

        var separator = new BoxView { HeightRequest = 1 };
        SetResource(separator, BoxView.ColorProperty, "Gray200");
        filterStack.Add(separator);

        var lblFamilles = new Label { Text = "Familles Olfactives", FontAttributes = FontAttributes.Bold, FontSize = 14 };
        SetResource(lblFamilles, Label.TextColorProperty, "Gray900");
        filterStack.Add(lblFamilles);

        var familyStack = new VerticalStackLayout { Spacing = 8 };
        CheckBox AddFamilyFilter(string text)
        {
            var row = new HorizontalStackLayout { Spacing = 10 };
            var check = new CheckBox();
            SetResource(check, CheckBox.ColorProperty, "LabPrimary");
            check.CheckedChanged += OnFilterChanged;
            row.Add(check);
            row.Add(new Label { Text = text, VerticalOptions = LayoutOptions.Center, FontSize = 13 });
            familyStack.Add(row);
            return check;
        }
        ChkFruite = AddFamilyFilter("Fruité");
        ChkGourmand = AddFamilyFilter("Gourmand");
        ChkBonbon = AddFamilyFilter("Bonbon / Sucré");
        ChkComplexe = AddFamilyFilter("Complexe");
        ChkFrais = AddFamilyFilter("Frais / Mentholé");
        filterStack.Add(familyStack);

        var btnReset = new Button { Text = "Réinitialiser", FontSize = 12, Margin = new Thickness(0, 20, 0, 0) };
        SetResource(btnReset, VisualElement.BackgroundColorProperty, "Gray200");
        SetResource(btnReset, Button.TextColorProperty, "Gray600");
        btnReset.Clicked += OnResetClicked;
        filterStack.Add(btnReset);

        filterPanel.Content = filterStack;
        body.Add(filterPanel, 0);

        var listArea = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
        };

        var toolbar = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto) },
            ColumnSpacing = 10,
            Margin = new Thickness(0, 0, 0, 15)
        };
        var countStack = new HorizontalStackLayout { Spacing = 10, VerticalOptions = LayoutOptions.Center };
        var lblMesAromes = new Label { Text = "Mes Arômes", FontAttributes = FontAttributes.Bold, FontSize = 20, VerticalOptions = LayoutOptions.Center };
        SetResource(lblMesAromes, Label.TextColorProperty, "LabDarkText");
        countStack.Add(lblMesAromes);
        var countBadge = new Border
        {
            Padding = new Thickness(8, 2),
            VerticalOptions = LayoutOptions.Center,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) }
        };
        SetResource(countBadge, VisualElement.BackgroundColorProperty, "LabPrimary");
        LblCount = new Label { Text = "0", TextColor = Colors.White, FontSize = 12, FontAttributes = FontAttributes.Bold };
        countBadge.Content = LblCount;
        countStack.Add(countBadge);
        toolbar.Add(countStack, 0);

        var btnNouveau = new Button
        {
            Text = "+ Nouveau",
            FontSize = 12,
            FontAttributes = FontAttributes.Bold,
            BackgroundColor = Color.FromArgb("#E0F2F1"),
            CornerRadius = 12,
            HeightRequest = 38,
            Padding = new Thickness(16, 0)
        };
        SetResource(btnNouveau, Button.TextColorProperty, "LabPrimary");
        btnNouveau.Clicked += OnAddAromeClicked;
        toolbar.Add(btnNouveau, 1);

        var btnCommande = new Button
        {
            Text = "🚚 Commande",
            FontSize = 12,
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.White,
            CornerRadius = 12,
            HeightRequest = 38,
            Padding = new Thickness(16, 0)
        };
        SetResource(btnCommande, VisualElement.BackgroundColorProperty, "LabPrimary");
        btnCommande.Clicked += OnCommandeClicked;
        toolbar.Add(btnCommande, 2);
        listArea.Add(toolbar, 0, 0);

        var columnsHeader = new Border
        {
            StrokeThickness = 0,
            Padding = new Thickness(15, 10),
            Margin = new Thickness(0, 0, 5, 0),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10, 10, 0, 0) }
        };
        SetResource(columnsHeader, VisualElement.BackgroundColorProperty, "Gray200");
        var columnsGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(0.8, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(1.5, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star))
            }
        };
        Label ColumnHeader(string text)
        {
            var label = new Label { Text = text, FontAttributes = FontAttributes.Bold, FontSize = 12 };
            SetResource(label, Label.TextColorProperty, "Gray600");
            return label;
        }
        columnsGrid.Add(ColumnHeader("RÉF"), 0);
        columnsGrid.Add(ColumnHeader("NOM"), 1);
        columnsGrid.Add(ColumnHeader("FAMILLE"), 2);
        var lblStockHeader = ColumnHeader("STOCK (kg)");
        lblStockHeader.HorizontalOptions = LayoutOptions.Center;
        columnsGrid.Add(lblStockHeader, 3);
        columnsHeader.Content = columnsGrid;
        listArea.Add(columnsHeader, 0, 1);

        AromaList = new CollectionView { SelectionMode = SelectionMode.Single };
        listArea.Add(AromaList, 0, 2);

        body.Add(listArea, 1);
        root.Add(body, 0, 1);

        // Popup d'édition
        PopupEdit = new Grid
        {
            IsVisible = false,
            BackgroundColor = new Color(0f, 0f, 0f, 0.6f)
        };
        Grid.SetRowSpan(PopupEdit, 2);

        var backdrop = new BoxView { Color = Colors.Transparent };
        var tapBackdrop = new TapGestureRecognizer();
        tapBackdrop.Tapped += OnCancelPopupClicked;
        backdrop.GestureRecognizers.Add(tapBackdrop);
        PopupEdit.Add(backdrop);

        var popupCard = new Border
        {
            BackgroundColor = Colors.White,
            WidthRequest = 480,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Padding = new Thickness(22),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(20) },
            Shadow = new Shadow { Brush = Brush.Black, Offset = new Point(0, 10), Radius = 18, Opacity = 0.15f }
        };
        var popupStack = new VerticalStackLayout { Spacing = 14 };

        var popupHeader = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
            VerticalOptions = LayoutOptions.Center
        };
        var lblEdition = new Label { Text = "Édition Arôme", FontAttributes = FontAttributes.Bold, FontSize = 18, VerticalOptions = LayoutOptions.Center };
        SetResource(lblEdition, Label.TextColorProperty, "LabDarkText");
        popupHeader.Add(lblEdition, 0);

        var btnFermer = new Border
        {
            BackgroundColor = Color.FromArgb("#F0F3F8"),
            StrokeThickness = 0,
            HeightRequest = 34,
            Padding = new Thickness(10, 0),
            VerticalOptions = LayoutOptions.Center,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) }
        };
        var tapFermer = new TapGestureRecognizer();
        tapFermer.Tapped += OnCancelPopupClicked;
        btnFermer.GestureRecognizers.Add(tapFermer);
        var fermerStack = new HorizontalStackLayout { Spacing = 6, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
        var lblCross = new Label { Text = "✕", FontSize = 14 };
        SetResource(lblCross, Label.TextColorProperty, "Gray700");
        fermerStack.Add(lblCross);
        var lblFermer = new Label { Text = "Fermer", FontSize = 12, FontAttributes = FontAttributes.Bold };
        SetResource(lblFermer, Label.TextColorProperty, "Gray700");
        fermerStack.Add(lblFermer);
        btnFermer.Content = fermerStack;
        popupHeader.Add(btnFermer, 1);
        popupStack.Add(popupHeader);

        Border InputBorder(Thickness padding, Color background, View content)
        {
            var border = new Border
            {
                Padding = padding,
                BackgroundColor = background,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
                Content = content
            };
            SetResource(border, Border.StrokeProperty, "Gray300");
            return border;
        }

        var namesGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 10
        };
        EditNom = new Entry { Placeholder = "Nom usuel", FontAttributes = FontAttributes.Bold, FontSize = 14 };
        SetResource(EditNom, Entry.TextColorProperty, "LabDarkText");
        namesGrid.Add(InputBorder(new Thickness(12, 8), Colors.White, EditNom), 0);
        EditNomLatin = new Entry { Placeholder = "Nom Latin", FontAttributes = FontAttributes.Italic, FontSize = 13 };
        SetResource(EditNomLatin, Entry.TextColorProperty, "Gray600");
        namesGrid.Add(InputBorder(new Thickness(12, 8), Colors.White, EditNomLatin), 1);
        popupStack.Add(namesGrid);

        var refGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 10
        };
        EditRef = new Entry { Placeholder = "Référence", FontSize = 13 };
        SetResource(EditRef, Entry.TextColorProperty, "LabDarkText");
        refGrid.Add(InputBorder(new Thickness(12, 8), Colors.White, EditRef), 0);
        PickerFamille = new Picker { Title = "Famille", FontSize = 13 };
        SetResource(PickerFamille, Picker.TextColorProperty, "LabDarkText");
        refGrid.Add(InputBorder(new Thickness(10, 0), Color.FromArgb("#F7F9FC"), PickerFamille), 1);
        popupStack.Add(refGrid);

        PickerFab = new Picker { Title = "Fabricant / Fournisseur", FontSize = 13, ItemDisplayBinding = new Binding("Nom") };
        SetResource(PickerFab, Picker.TextColorProperty, "LabDarkText");
        popupStack.Add(InputBorder(new Thickness(10, 0), Color.FromArgb("#F7F9FC"), PickerFab));

        var popupSeparator = new BoxView { HeightRequest = 1, Margin = new Thickness(0, 4, 0, 2) };
        SetResource(popupSeparator, BoxView.ColorProperty, "Gray200");
        popupStack.Add(popupSeparator);

        var valuesGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star))
            },
            ColumnSpacing = 12
        };

        var densiteStack = new VerticalStackLayout { Spacing = 6 };
        var lblDensite = new Label { Text = "Densité (kg/L)", FontSize = 11 };
        SetResource(lblDensite, Label.TextColorProperty, "LabPrimary");
        densiteStack.Add(lblDensite);
        EditDensite = new Entry { Keyboard = Keyboard.Numeric, FontSize = 13, HorizontalTextAlignment = TextAlignment.Center, Placeholder = "ex: 1.04" };
        SetResource(EditDensite, Entry.TextColorProperty, "LabPrimary");
        densiteStack.Add(InputBorder(new Thickness(10, 6), Color.FromArgb("#E3F2FD"), EditDensite));
        valuesGrid.Add(densiteStack, 0);

        var stockStack = new VerticalStackLayout { Spacing = 6 };
        var lblStock = new Label { Text = "Stock (kg)", FontSize = 11 };
        SetResource(lblStock, Label.TextColorProperty, "Gray700");
        stockStack.Add(lblStock);
        EditStock = new Entry { Keyboard = Keyboard.Numeric, FontSize = 13, HorizontalTextAlignment = TextAlignment.Center, Placeholder = "ex: 12.5" };
        SetResource(EditStock, Entry.TextColorProperty, "LabDarkText");
        stockStack.Add(InputBorder(new Thickness(10, 6), Color.FromArgb("#F7F9FC"), EditStock));
        valuesGrid.Add(stockStack, 1);

        var seuilStack = new VerticalStackLayout { Spacing = 6 };
        seuilStack.Add(new Label { Text = "Alerte à (kg)", FontSize = 11, TextColor = Color.FromArgb("#D32F2F") });
        EditSeuil = new Entry
        {
            Keyboard = Keyboard.Numeric,
            FontSize = 13,
            TextColor = Color.FromArgb("#D32F2F"),
            HorizontalTextAlignment = TextAlignment.Center,
            Placeholder = "ex: 3"
        };
        seuilStack.Add(new Border
        {
            Stroke = new SolidColorBrush(Color.FromArgb("#FFCDD2")),
            Padding = new Thickness(10, 6),
            BackgroundColor = Color.FromArgb("#FFEBEE"),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
            Content = EditSeuil
        });
        valuesGrid.Add(seuilStack, 2);
        popupStack.Add(valuesGrid);

        var actionsGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 10,
            Margin = new Thickness(0, 8, 0, 0)
        };
        var btnAnnuler = new Button
        {
            Text = "Annuler",
            BackgroundColor = Color.FromArgb("#EEEEEE"),
            FontAttributes = FontAttributes.Bold,
            CornerRadius = 12,
            HeightRequest = 42
        };
        SetResource(btnAnnuler, Button.TextColorProperty, "Gray800");
        btnAnnuler.Clicked += OnCancelPopupClicked;
        actionsGrid.Add(btnAnnuler, 0);
        var btnValider = new Button
        {
            Text = "Valider",
            TextColor = Colors.White,
            FontAttributes = FontAttributes.Bold,
            CornerRadius = 12,
            HeightRequest = 42
        };
        SetResource(btnValider, VisualElement.BackgroundColorProperty, "LabPrimary");
        btnValider.Clicked += OnSavePopupClicked;
        actionsGrid.Add(btnValider, 1);
        popupStack.Add(actionsGrid);

        var btnSupprimer = new Button
        {
            Text = "🗑 Supprimer cet arôme",
            BackgroundColor = Color.FromArgb("#FFEBEE"),
            TextColor = Color.FromArgb("#D32F2F"),
            FontSize = 12,
            CornerRadius = 12,
            HeightRequest = 40
        };
        btnSupprimer.Clicked += OnDeletePopupClicked;
        popupStack.Add(btnSupprimer);

        popupCard.Content = popupStack;
        PopupEdit.Add(popupCard);
        root.Add(PopupEdit);

        Content = root;
    }

}
