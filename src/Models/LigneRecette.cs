using System.ComponentModel;
using System.Runtime.CompilerServices;
using SQLite;

namespace CALTAZO.Models;

/// <summary>One aroma of a recipe; notifies its changes so the bound row follows the editor.</summary>
public class LigneRecette : INotifyPropertyChanged
{
    private double _densite;
    private double _poidsGr;
    private double _volumeMl;
    private double _pourcentage;

    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    [Indexed]
    public int RecetteId { get; set; }
    public int AromeId { get; set; }
    public string NomArome { get; set; } = string.Empty;

    public double Densite { get => _densite; set => Set(ref _densite, value); }
    public double PoidsGr { get => _poidsGr; set => Set(ref _poidsGr, value); }
    public double VolumeMl { get => _volumeMl; set => Set(ref _volumeMl, value); }
    public double Pourcentage { get => _pourcentage; set => Set(ref _pourcentage, value); }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void Set(ref double field, double value, [CallerMemberName] string? name = null)
    {
        if (field == value) return;
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
