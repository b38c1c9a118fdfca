using SQLite;

namespace CALTAZO.Models;

public class Fabricant
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public string Nom { get; set; } = string.Empty;
}
