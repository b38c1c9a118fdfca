/*
 * Builds, in code, the card view used for each item of a list on the page: a rounded white card
 * holding a coloured initials avatar, a name and role stack, and a delete button. The visuals bind
 * to the item's ColorBg, Initiales, Nom and Role properties. Colours looked up by key come from
 * the page's resources, or else from the application's.
 */
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace CALTAZO;

public partial class SystemePage : ContentPage
{
    private sealed partial class cl
    {
        /// <summary>
        /// Owning page; supplies the resource dictionary for lookups and the delete click handler.
        /// </summary>
        private readonly SystemePage root;

        internal cl(SystemePage root) => this.root = root;

        /// <summary>
        /// Each call returns a new, unshared card tree, so it can serve as a factory for every
        /// item.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var card = new Border
            {
                BackgroundColor = Colors.White,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10d, 10d, 10d, 10d) },
                StrokeThickness = 0d,
                Padding = new Thickness(15d),
                Margin = new Thickness(0d, 0d, 0d, 10d)
            };

            // Auto, Star, Auto: avatar and button take only their needed width, and the text stack
            // in column 1 fills the rest.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto))
            };

            var avatar = new Border
            {
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(20d, 20d, 20d, 20d) },
                HeightRequest = 40d,
                WidthRequest = 40d,
                VerticalOptions = LayoutOptions.Center,
                StrokeThickness = 0d
            };
            // The avatar has no explicit column, so it stays in column 0.
            avatar.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ColorBg"));

            var initialsLabel = new Label
            {
                TextColor = Colors.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            initialsLabel.SetBinding(Label.TextProperty, new Binding("Initiales"));
            avatar.Content = initialsLabel;
            grid.Children.Add(avatar);

            var details = new VerticalStackLayout
            {
                Margin = new Thickness(15d, 0d, 0d, 0d),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(details, 1);

            var nameLabel = new Label { FontAttributes = FontAttributes.Bold };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Nom"));
            // The colour is resolved once, when the card is built, so it does not follow later
            // resource changes.
            nameLabel.SetValue(Label.TextColorProperty, FindResource("LabDarkText"));
            details.Children.Add(nameLabel);

            var roleLabel = new Label { FontSize = 12d };
            roleLabel.SetBinding(Label.TextProperty, new Binding("Role"));
            roleLabel.SetValue(Label.TextColorProperty, FindResource("Gray500"));
            details.Children.Add(roleLabel);

            grid.Children.Add(details);

            var deleteButton = new Button
            {
                Text = "Supprimer",
                FontSize = 11d,
                TextColor = Colors.Red,
                BackgroundColor = Colors.Transparent
            };
            Grid.SetColumn(deleteButton, 2);
            // Every card's button shares the page's handler, so the handler can only tell items
            // apart through the button.
            deleteButton.Clicked += root.OnDeleteUserClicked;
            // "." binds the whole item, so the handler can read the clicked row's item from
            // CommandParameter.
            deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            grid.Children.Add(deleteButton);

            card.Content = grid;
            return card;
        }

        private object FindResource(string key)
        {
            if (root.Resources != null && root.Resources.TryGetValue(key, out var pageValue))
                return pageValue;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                return appValue;
            // A missing key throws here, so building the card fails instead of falling back to a
            // default colour.
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
