namespace CALTAZO.Services;

/// <summary>Appends dated lines to a log file beside the database.</summary>
public static class LoggerService
{
    private static readonly object Verrou = new();

    public static string GetPath() => Path.Combine(FileSystem.AppDataDirectory, "caltazo.log");

    public static void Log(string message, string niveau = "INFO")
    {
        lock (Verrou)
            File.AppendAllText(GetPath(), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{niveau}] {message}{Environment.NewLine}");
    }

    public static void LogError(string message, Exception ex) => Log($"{message} : {ex}", "ERROR");
}
