/*
 * Builds, in code, the visual tree for one product row: a rounded white card that turns light blue
 * on pointer hover and holds a five-column grid. The grid's labels bind to Reference, Nom,
 * Fabricant, Dosage and PrixStr on whatever BindingContext the card receives, and its last column
 * holds an import button. Taps on the card go to the page's OnProductTapped handler and button
 * clicks go to OnImportClicked. Colors and the button style come from the page's resources,
 * falling back to the application's.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace CALTAZO
{
    public partial class FabricantsPage : ContentPage
    {
        private sealed partial class ProductRowTemplate
        {
            /// <summary>
            /// Owning page, which supplies both event handlers and the first resource dictionary
            /// searched.
            /// </summary>
            private readonly FabricantsPage root;

            internal ProductRowTemplate(FabricantsPage root) => this.root = root;

            /// <summary>
            /// Each call returns a new, independent card, so every row gets its own gesture, visual
            /// states and handler subscriptions.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var tapGesture = new TapGestureRecognizer();
                // The tap is attached to the card below, so the whole card, not just one label, is
                // the hit area.
                tapGesture.Tapped += root.OnProductTapped;

                var border = new Border
                {
                    BackgroundColor = Colors.White,
                    StrokeThickness = 0,
                    Padding = new Thickness(10),
                    Margin = new Thickness(10, 0, 10, 6),
                    HorizontalOptions = LayoutOptions.Fill,
                    StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10, 10, 10, 10) }
                };
                border.GestureRecognizers.Add(tapGesture);

                // The group and state names must match what the VisualStateManager uses; the
                // Normal setter restores white once the pointer leaves.
                var commonStates = new VisualStateGroup { Name = "CommonStates" };
                var normalState = new VisualState { Name = "Normal" };
                normalState.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Colors.White
                });
                commonStates.States.Add(normalState);
                var pointerOverState = new VisualState { Name = "PointerOver" };
                pointerOverState.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Color.FromArgb("#F0F8FF")
                });
                commonStates.States.Add(pointerOverState);
                VisualStateManager.GetVisualStateGroups(border).Add(commonStates);

                // Four fixed columns take 410 units plus 40 of spacing, and the star column gets
                // the rest: a card 820 wide loses 20 to padding, leaving 800 - 450 = 350 for the
                // name column.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection(
                        new ColumnDefinition(new GridLength(90)),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(new GridLength(90)),
                        new ColumnDefinition(new GridLength(90)),
                        new ColumnDefinition(new GridLength(140))),
                    ColumnSpacing = 10,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Fill
                };

                var referenceLabel = new Label
                {
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                Grid.SetColumn(referenceLabel, 0);
                // No Source is given, so the path resolves against the row's inherited
                // BindingContext.
                referenceLabel.SetBinding(Label.TextProperty, new Binding("Reference"));
                // The resource value is copied once here, so later changes to that resource do not
                // restyle existing rows.
                referenceLabel.SetValue(Label.TextColorProperty, FindResource("LabPrimary"));
                grid.Children.Add(referenceLabel);

                var nameStack = new VerticalStackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 0
                };
                // Reference, name and manufacturer are truncated with an ellipsis rather than
                // wrapping, which keeps every row one height.
                Grid.SetColumn(nameStack, 1);

                var nameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 13,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Nom"));
                nameLabel.SetValue(Label.TextColorProperty, FindResource("LabDarkText"));
                nameStack.Children.Add(nameLabel);

                var manufacturerLabel = new Label
                {
                    FontSize = 10,
                    TextColor = Colors.Gray,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                manufacturerLabel.SetBinding(Label.TextProperty, new Binding("Fabricant"));
                nameStack.Children.Add(manufacturerLabel);
                grid.Children.Add(nameStack);

                var dosageLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 12
                };
                Grid.SetColumn(dosageLabel, 2);
                dosageLabel.SetBinding(Label.TextProperty, new Binding("Dosage"));
                grid.Children.Add(dosageLabel);

                var priceLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 12
                };
                Grid.SetColumn(priceLabel, 3);
                priceLabel.SetBinding(Label.TextProperty, new Binding("PrixStr"));
                priceLabel.SetValue(Label.TextColorProperty, FindResource("LabDarkText"));
                grid.Children.Add(priceLabel);

                var importButton = new Button
                {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(importButton, 4);
                // The button gets its look, including any text, only from this style; nothing else
                // sets its content.
                importButton.SetValue(VisualElement.StyleProperty, FindResource("AddButtonStyle"));
                importButton.Clicked += root.OnImportClicked;
                // Binding to "." sets the whole row item as the CommandParameter, so the click
                // handler can read the item from the sending button.
                importButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                grid.Children.Add(importButton);

                border.Content = grid;
                return border;
            }

            /// <summary>
            /// Page-level entries win over application-level ones with the same key.
            /// </summary>
            private object FindResource(string key)
            {
                if (root.Resources.TryGetValue(key, out object value))
                    return value;
                // The application dictionary's indexer throws if the key exists in neither
                // dictionary, so a missing key fails while the row is being built.
                return Application.Current.Resources[key];
            }
        }
    }
}
