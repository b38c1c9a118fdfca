/*
 * Builds the row template for a list whose items expose RowColor, Reference, Nom, NomLatin,
 * IsLowStock, Famille and StockKgStr. Each row is a borderless Border holding a four-column grid.
 * A double tap on a row goes to OnItemDoubleTapped, and the row takes a light hover color.
 */
using Microsoft.Maui.Controls.Shapes;

namespace CALTAZO;

public partial class AromathequePage : ContentPage
{
    /// <summary>
    /// The factory runs once for every row it creates, so each row gets its own gesture recognizer
    /// and visual state group rather than sharing them.
    /// </summary>
    private DataTemplate CreateItemTemplate() => new DataTemplate(() =>
    {
        var row = new Border { StrokeThickness = 0, Padding = new Thickness(15, 12), Margin = new Thickness(0, 0, 5, 1) };
        // The bound RowColor is the resting background that the PointerOver setter temporarily
        // overrides.
        row.SetBinding(VisualElement.BackgroundColorProperty, "RowColor");

        var doubleTap = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
        doubleTap.Tapped += OnItemDoubleTapped;
        row.GestureRecognizers.Add(doubleTap);

        // Normal has no setters, so leaving PointerOver removes the hover color and the bound
        // RowColor shows again. The group and state names must be CommonStates, Normal and
        // PointerOver for the state manager to switch them automatically.
        var pointerOver = new VisualState { Name = "PointerOver" };
        pointerOver.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromArgb("#F0F8FF") });
        var states = new VisualStateGroup { Name = "CommonStates" };
        states.States.Add(new VisualState { Name = "Normal" });
        states.States.Add(pointerOver);
        VisualStateManager.GetVisualStateGroups(row).Add(states);

        // The star weights total 5.3, so the reference column gets about 15% of the width
        // (0.8/5.3) and the name column about 38% (2/5.3).
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(0.8, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(1.5, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star))
            }
        };

        var reference = new Label { FontSize = 13, VerticalOptions = LayoutOptions.Center };
        reference.SetBinding(Label.TextProperty, "Reference");
        // Dynamic resources keep text colors tied to their keys, so replacing a resource at
        // runtime recolors existing rows.
        reference.SetDynamicResource(Label.TextColorProperty, "Gray500");
        grid.Add(reference, 0);

        var names = new VerticalStackLayout { VerticalOptions = LayoutOptions.Center };
        var name = new Label { FontAttributes = FontAttributes.Bold, FontSize = 14 };
        name.SetBinding(Label.TextProperty, "Nom");
        name.SetDynamicResource(Label.TextColorProperty, "LabDarkText");
        names.Add(name);
        var latin = new Label { FontAttributes = FontAttributes.Italic, FontSize = 11 };
        latin.SetBinding(Label.TextProperty, "NomLatin");
        latin.SetDynamicResource(Label.TextColorProperty, "Gray400");
        names.Add(latin);
        // The warning text is fixed, and only its visibility comes from IsLowStock.
        var lowStock = new Label { Text = "⚠\uFE0F Stock Bas", TextColor = Colors.Red, FontSize = 10, FontAttributes = FontAttributes.Bold };
        lowStock.SetBinding(VisualElement.IsVisibleProperty, "IsLowStock");
        names.Add(lowStock);
        grid.Add(names, 1);

        var family = new Label { FontSize = 11, FontAttributes = FontAttributes.Bold };
        family.SetBinding(Label.TextProperty, "Famille");
        family.SetDynamicResource(Label.TextColorProperty, "LabPrimary");
        var familyBadge = new Border
        {
            BackgroundColor = Color.FromArgb("#E0F2F1"),
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            Padding = new Thickness(8, 2),
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(5) },
            Content = family
        };
        grid.Add(familyBadge, 2);

        var stock = new Label { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontSize = 13 };
        // The stock column shows StockKgStr as text, so any formatting has to be done in that
        // property.
        stock.SetBinding(Label.TextProperty, "StockKgStr");
        stock.SetDynamicResource(Label.TextColorProperty, "LabDarkText");
        grid.Add(stock, 3);

        row.Content = grid;
        return row;
    });

}
