using SQLite;

namespace CALTAZO.Models;

public class Recette
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public string Nom { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    /// <summary>"Dev" or "Valid".</summary>
    public string Status { get; set; } = "Dev";
    public DateTime DateCreation { get; set; } = DateTime.Now;
    /// <summary>Final volume of the recipe in mL.</summary>
    public double QuantiteTotale { get; set; } = 100;

    [Ignore]
    public Color StatusColor => Status == "Valid" ? Color.FromArgb("#43A047") : Color.FromArgb("#FB8C00");

    [Ignore]
    public string DateStr => DateCreation.ToString("dd/MM/yyyy");
}
