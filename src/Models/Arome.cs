using SQLite;

namespace CALTAZO.Models;

/// <summary>
/// An aroma of the laboratory's stock; the supplier catalogue serves its products in the same
/// shape.
/// </summary>
public class Arome
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public string Nom { get; set; } = string.Empty;
    public string NomLatin { get; set; } = string.Empty;
    public string Famille { get; set; } = string.Empty;
    public string Reference { get; set; } = string.Empty;
    public string Fabricant { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Dosage { get; set; } = string.Empty;
    public double Prix { get; set; }
    public double StockKg { get; set; }
    public double SeuilAlerteKg { get; set; }
    public double Densite { get; set; } = 1.0;

    /// <summary>Set by the catalogue page from the local stock; never stored.</summary>
    [Ignore]
    public bool IsAlreadyInStock { get; set; }

    [Ignore]
    public bool IsLowStock => StockKg <= SeuilAlerteKg;

    [Ignore]
    public string StockKgStr => StockKg.ToString("0.###");

    [Ignore]
    public string PrixStr => Prix > 0 ? $"{Prix:0.00} €/kg" : "-";

    /// <summary>Background of the Aromathèque row outside hover.</summary>
    [Ignore]
    public Color RowColor => Colors.White;
}
