// Stand-in for the app's back end (which can't be had here): an ASP.NET Core program that serves
// every route the app calls from an in-memory store seeded from seed.json.
// Start: dotnet run --project stubs/Server [--urls http://127.0.0.1:5080] [--seed FILE]
using EldeLio.Server;

var app = BackEnd.Build(args);
app.Run();

namespace EldeLio.Server
{
    public static class BackEnd
    {
        /// <summary>
        /// Builds the server; tests start it in-process with --urls http://127.0.0.1:0.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");
            builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);

            string seed = builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
            var store = new Store(File.ReadAllText(seed), Directory.CreateTempSubdirectory("eldelio-uploads-").FullName);

            var app = builder.Build();

            // The area (ValdelioAPI, PortalAPI, AppAPI, ShopAPI) and letter case don't matter.
            app.MapPost("/api/{area}/{name}", async (string name, string? actionType, HttpRequest request) =>
            {
                string body = await new StreamReader(request.Body).ReadToEndAsync();
                lock (store)
                {
                    return store.Handle(name.ToLowerInvariant(), actionType?.ToLowerInvariant() ?? "", body);
                }
            });

            app.MapPost("/EldeLio/UoloadProductImage", async (HttpRequest request) =>
            {
                var file = (await request.ReadFormAsync()).Files["file"];
                if (file == null)
                    return Results.BadRequest();
                using var stream = file.OpenReadStream();
                return Results.Json(await store.SaveUploadAsync(Path.GetExtension(file.FileName), stream));
            });

            app.MapGet("/Uploads/EldeLio/{kind}/{name}", (string kind, string name) =>
            {
                string? path = store.UploadPath(kind, name);
                return path == null ? Results.NotFound() : Results.File(path, "application/octet-stream");
            });

            return app;
        }
    }
}
