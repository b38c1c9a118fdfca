using SQLite;

namespace CALTAZO.Models;

public class Utilisateur
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public string Nom { get; set; } = string.Empty;
    public string MotDePasse { get; set; } = string.Empty;
    /// <summary>"Admin" or "Utilisateur".</summary>
    public string Role { get; set; } = string.Empty;

    /// <summary>First letters of the first two words of the name, e.g. "Marie Dupont" gives "MD".</summary>
    [Ignore]
    public string Initiales => string.Concat((Nom ?? string.Empty)
        .Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(m => char.ToUpperInvariant(m[0])));

    [Ignore]
    public Color ColorBg => Role == "Admin" ? Color.FromArgb("#0288D1") : Color.FromArgb("#78909C");
}
