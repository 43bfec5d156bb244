// A small working replacement for the content service that KoreanWar.PC calls at App.ServicePath;
// the real service is not part of this repository. Everything it answers comes from a content folder:
//   dotnet run --project stubs/ContentServer -- <content folder> [--urls http://host:port]
// <folder>/books holds the .epub and .pdf books, <folder>/articles the .html articles. Every file in the
// folder is also served under its relative path (/books/a.epub, /articles/img/map.png).
using KWEntities;
using Microsoft.Extensions.FileProviders;
using Newtonsoft.Json;

var root = Path.GetFullPath(args[0]);
// The folder is not passed on: the command-line configuration would take a "/path" argument for a switch.
var builder = WebApplication.CreateBuilder(args.Skip(1).ToArray());
if (builder.Configuration["urls"] == null)
    builder.WebHost.UseUrls("http://localhost:5000");
var app = builder.Build();

app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(root), ServeUnknownFileTypes = true });

// The files of <root>/<folder> with one of the extensions, in name order.
FileInfo[] Files(string folder, params string[] extensions)
{
    var dir = new DirectoryInfo(Path.Combine(root, folder));
    return !dir.Exists ? new FileInfo[0] : dir.GetFiles()
        .Where(f => extensions.Contains(f.Extension.ToLowerInvariant()))
        .OrderBy(f => f.Name, StringComparer.Ordinal).ToArray();
}

IResult Json(ReturnBase value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");

app.MapGet("/GetEBook/{start:int}/{count:int}", (HttpRequest request, int start, int count) =>
    Json(new ReturnBase
    {
        lstEBook = Files("books", ".epub", ".pdf").Select((f, i) => new EBook
        {
            ServerBookID = i + 1,
            CategoryName = "",
            AuthorName = "",
            Name = Path.GetFileNameWithoutExtension(f.Name),
            Path = request.Scheme + "://" + request.Host + "/books/" + Uri.EscapeDataString(f.Name),
            Publisher = "",
            PublishDate = f.LastWriteTime,
            InsertedAt = f.LastWriteTime,
            BookVersion = "1"
        }).Skip(start).Take(count).ToList()
    }));

app.MapGet("/GetEncyclopedia/{start:int}/{count:int}", (int start, int count) =>
{
    var articles = Files("articles", ".html");
    return Json(new ReturnBase
    {
        lstEncyclopedia = articles.Select((f, i) => new Encyclopedia
        {
            ServerEncyclopediaID = i + 1,
            CategoryName = "",
            AuthorName = "",
            Name = Path.GetFileNameWithoutExtension(f.Name),
            Path = File.ReadAllText(f.FullName),
            PublishDate = f.LastWriteTime,
            InsertedAt = f.LastWriteTime,
            TotalArticles = articles.Length
        }).Skip(start).Take(count).ToList()
    });
});

app.Run();
