using CALTAZO.Models;

namespace CALTAZO.Services;

/// <summary>The user of the running session, kept in memory only.</summary>
public static class SessionManager
{
    public static Utilisateur? CurrentUser { get; set; }

    public static bool IsAdmin() => CurrentUser?.Role == "Admin";
}
