// Plain stand-in: the update server. It serves the files of a folder (installers/release/latest.txt, the installer) by GET.
using System.Net;

namespace Typhoon.Servers
{
    /// <summary>
    /// GET /some/path answers the file &lt;folder&gt;/some/path, or 404 when there is none.
    /// </summary>
    public class UpdateServer
    {
        private readonly string root;

        public UpdateServer(string folder)
        {
            this.root = Path.GetFullPath(folder);
        }

        public async Task HandleAsync(HttpListenerContext context)
        {
            var request = context.Request;
            var relative = Uri.UnescapeDataString(request.Url?.AbsolutePath ?? "/").TrimStart('/');
            var path = Path.GetFullPath(Path.Combine(this.root, relative));
            var found = request.HttpMethod == "GET" && path.StartsWith(this.root + Path.DirectorySeparatorChar) && File.Exists(path);
            Console.WriteLine($"{DateTime.UtcNow:O} GET /{relative} -> {(found ? 200 : 404)}");
            if (!found)
            {
                context.Response.StatusCode = 404;
                return;
            }

            var contentType = path.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) ? "text/plain" : "application/octet-stream";
            await Program.WriteAsync(context.Response, 200, contentType, await File.ReadAllBytesAsync(path));
        }
    }
}
