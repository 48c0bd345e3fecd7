// Stand-in for the shop's REST API, for tests and tries on this machine: it keeps waregroups and
// articles in memory only, with the routes that GardaNia's API_Connector and the QR codes call.
using System.Collections.Concurrent;

var app = WebApplication.Create(args);

var waregroups = new ConcurrentDictionary<int, Waregroup>();
var articles = new ConcurrentDictionary<int, Article>();
var nextID = 0;

app.MapGet("/waregroups", () => waregroups.Values.OrderBy(w => w.Id));

app.MapPost("/waregroups", (WaregroupInput input) =>
{
    var id = Interlocked.Increment(ref nextID);
    return waregroups[id] = new Waregroup(id, input.Name, DateTime.Now, DateTime.Now);
});

app.MapPut("/waregroups/{id:int}", (int id, WaregroupInput input) =>
    waregroups.TryGetValue(id, out var old)
        ? Results.Ok(waregroups[id] = old with { Name = input.Name, Changed = DateTime.Now })
        : Results.NotFound());

app.MapDelete("/waregroups/{id:int}", (int id) =>
    waregroups.TryRemove(id, out _) ? Results.NoContent() : Results.NotFound());

app.MapGet("/articles", () => articles.Values.OrderBy(a => a.Id));

// A new article has one piece in stock: the form has no stock field.
app.MapPost("/articles", (ArticleInput input) =>
{
    var id = Interlocked.Increment(ref nextID);
    return articles[id] = new Article(id, input.Name, input.WaregroupId, input.Size, input.Weight, input.Price, 1, DateTime.Now, DateTime.Now);
});

app.MapPut("/articles/{id:int}", (int id, ArticleInput input) =>
    articles.TryGetValue(id, out var old)
        ? Results.Ok(articles[id] = old with { Name = input.Name, WaregroupId = input.WaregroupId, Size = input.Size, Weight = input.Weight, Price = input.Price, Changed = DateTime.Now })
        : Results.NotFound());

app.MapDelete("/articles/{id:int}", (int id) =>
    articles.TryRemove(id, out _) ? Results.NoContent() : Results.NotFound());

// The address each QR code encodes: the article is sold, so its stock drops to 0.
app.MapGet("/articles/{id:int}/markSold", (int id) =>
    articles.TryGetValue(id, out var old)
        ? Results.Ok(articles[id] = old with { Stock = 0, Changed = DateTime.Now })
        : Results.NotFound());

app.Run();

record Waregroup(int Id, string Name, DateTime Created, DateTime Changed);
record WaregroupInput(string Name);
record Article(int Id, string Name, int WaregroupId, double Size, double Weight, double Price, int Stock, DateTime Created, DateTime Changed);
record ArticleInput(string Name, int WaregroupId, double Size, double Weight, double Price);
