using CALTAZO.Models;
using CALTAZO.ViewModels;
using Microsoft.Maui.Controls.Shapes;

namespace CALTAZO;

public partial class RecetteEditorPage : ContentPage
{
    public RecetteEditorPage()
    {
        InitializeComponent();
        BindingContext = new RecetteEditorViewModel();
    }

    /// <summary>
    /// Returns null when there is no running Application or the key is absent, so the SetValue
    /// calls that use it leave those properties unset.
    /// </summary>
    private static object? Ressource(string cle) =>
        Application.Current != null && Application.Current.Resources.TryGetValue(cle, out var valeur) ? valeur : null;

}
