/*
 * A tools menu page whose handlers either push a new instance of one of four tool pages onto the
 * navigation stack or pop this page to go back.
 */
namespace CALTAZO
{
    public partial class OutilsPage : ContentPage
    {
        public OutilsPage()
        {
            // Builds the controls declared in the XAML and hooks up their event handlers, so it
            // must run before this page is shown.
            InitializeComponent();
        }

        // --- Navigation ---

        private async void OnRetourClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void OnRatioClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RatioPage());
        }

        /// <summary>
        /// Takes TappedEventArgs, so it is fired by a tap gesture rather than a button click.
        /// </summary>
        private async void OnConvertisseurClicked(object sender, TappedEventArgs e)
        {
            await Navigation.PushAsync(new ConvertisseurPage());
        }

        private async void OnMacerationClicked(object sender, TappedEventArgs e)
        {
            await Navigation.PushAsync(new MacerationPage());
        }

        private async void OnDilutionClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new DilutionPage());
        }
    }
}
