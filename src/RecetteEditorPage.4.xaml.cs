/*
 * Builds in code the card for one data item on the recipe editor page: a white rounded border
 * holding a bold name, a grey italic Latin name and a plus sign. The labels bind to the Nom and
 * NomLatin properties of whatever binding context the card receives. A double tap on the card
 * calls the page's OnStockDoubleTapped handler. Text colours come from named resources, looked up
 * on the page first and then on the application.
 */
namespace CALTAZO;

/// <summary>
/// Page d'édition d'une recette.
/// </summary>
public partial class RecetteEditorPage : ContentPage
{
    private sealed partial class cd
    {
        /// <summary>
        /// The page supplies both the resources the template reads and the handler its gesture
        /// calls.
        /// </summary>
        private readonly RecetteEditorPage root;

        internal cd(RecetteEditorPage root) => this.root = root;

        internal object LoadDataTemplate()
        {
            // Checks the page's own resources first, so a page entry wins over an application
            // entry with the same key; returns null if neither has the key or there is no current
            // application.
            object FindResource(string key)
            {
                if (root.Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
            }

            var border = new Border
            {
                BackgroundColor = Colors.White,
                StrokeThickness = 0d,
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
                {
                    CornerRadius = new CornerRadius(8d, 8d, 8d, 8d),
                },
                Padding = new Thickness(10d),
                Margin = new Thickness(0d, 0d, 0d, 5d),
            };

            // Two taps are required, so a single tap does not reach the handler.
            var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            tapGesture.Tapped += root.OnStockDoubleTapped;
            // The "." path binds the card's whole binding context as the parameter, not one of its
            // properties.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            border.GestureRecognizers.Add(tapGesture);

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)),
            };

            var noms = new VerticalStackLayout { Spacing = 2d };

            var nomLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = 13d };
            nomLabel.SetBinding(Label.TextProperty, new Binding("Nom"));
            nomLabel.SetValue(Label.TextColorProperty, FindResource("LabDarkText"));
            noms.Children.Add(nomLabel);

            var nomLatinLabel = new Label
            {
                FontAttributes = FontAttributes.Italic,
                TextColor = Colors.Gray,
                FontSize = 11d,
            };
            nomLatinLabel.SetBinding(Label.TextProperty, new Binding("NomLatin"));
            noms.Children.Add(nomLatinLabel);

            // With no column set, the names stay in column 0, the star column, which takes the
            // width the plus sign leaves.
            grid.Children.Add(noms);

            var ajoutLabel = new Label { Text = "➕", VerticalOptions = LayoutOptions.Center };
            // Column 1 is Auto, so it is only as wide as the plus sign.
            Grid.SetColumn(ajoutLabel, 1);
            ajoutLabel.SetValue(Label.TextColorProperty, FindResource("LabPrimary"));
            grid.Children.Add(ajoutLabel);

            border.Content = grid;
            return border;
        }
    }
}
