// Stand-in for the supplier catalogue server: `CatalogueServer <port> [folder]` serves the folder
// (the sample catalogue beside this file by default) until the process is stopped (Ctrl+C or a
// signal), whatever its input is.
using CatalogueServer;

if (args.Length < 1 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: CatalogueServer <port> [folder]");
    return 2;
}
var folder = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "sample");
using var server = new FolderServer(folder, port);
Console.WriteLine($"Catalogue served from {folder} at {server.Url}");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
return 0;
