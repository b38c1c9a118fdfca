// Stand-in for the supplier catalogue server: serves the files of one folder (version.txt,
// catalogue.json, fabricants.json) over HTTP on a loopback port.
using System.Net;

namespace CatalogueServer;

public sealed class FolderServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly string _folder;

    public string Url { get; }

    public FolderServer(string folder, int port)
    {
        _folder = Path.GetFullPath(folder);
        Url = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) when (!_listener.IsListening) { return; }
            var name = Path.GetFileName(context.Request.Url!.AbsolutePath);
            var path = Path.Combine(_folder, name);
            using var response = context.Response;
            if (name.Length == 0 || !File.Exists(path))
            {
                response.StatusCode = 404;
                continue;
            }
            response.ContentType = name.EndsWith(".json") ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
            var bytes = await File.ReadAllBytesAsync(path);
            response.ContentLength64 = bytes.Length;
            await response.OutputStream.WriteAsync(bytes);
        }
    }

    public void Dispose() => _listener.Close();
}
