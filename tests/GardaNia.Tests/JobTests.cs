/*
 * Drives each job of the app through API_Connector, S3_Connector, Cache and PDF_Generator in the
 * order the windows call them. Every test first creates its own waregroups, articles and photos,
 * so ids come from the server. It then reloads the static Cache through FetchAllData and checks
 * the fields derived from it. Photo uploads reuse Logo.png as content under keys
 * images/articles/{id}{suffix}.jpg.
 */
using GardaNia.Classes;
using GardaNia.Connectors;
using UglyToad.PdfPig;
using Xunit;

// Cache is shared by all tests, and PDF_Generator writes below the working directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GardaNia.Tests;

/// <summary>
/// One test a job, through the classes as MainWindow and AddArticle call them, against the shop API
/// stand-in (GARDANIA_API_URL) and moto_server (GARDANIA_S3_URL).
/// </summary>
public class JobTests
{
    private readonly API_Connector api = new();

    public JobTests()
    {
        // xUnit builds a new JobTests for every test, so S3_Connector is initialised before each
        // test uploads or lists anything.
        S3_Connector.Init();
    }

    // What MainWindow.FetchAllData loads.
    private void FetchAllData()
    {
        // Waregroups, articles and the image listing are always reloaded together, so each
        // assertion sees one consistent snapshot.
        Cache.Waregroups = api.GetWaregroups().Result;
        Cache.Articles = api.Get_Articles().Result;
        Cache.Update_ArticleImages();
    }

    private Waregroup NewWaregroup(string name)
    {
        api.Insert_Waregroup(name);
        // The POST reply is ignored, so the group is looked up again by name; Last takes the
        // latest listed when earlier runs left groups with the same name.
        return api.GetWaregroups().Result.Last(wg => wg.GetName() == name);
    }

    // AddArticle's add branch: the insert, then the photos under the new id.
    private int NewArticle(string name, int waregroupID, double price, params string[] photoSuffixes)
    {
        // Size 2.5 and weight 30 are fixed, and stock is never sent.
        int id = api.Insert_NewArticle(name, waregroupID, 2.5, price, 30).Result;
        foreach (string suffix in photoSuffixes)
            Task.Run(async () => await S3_Connector.Upload_Object($"images/articles/{id}{suffix}.jpg", "Logo.png")).GetAwaiter().GetResult();
        return id;
    }

    [Fact]
    public void Start_FillsCacheFromApiAndS3()
    {
        Waregroup group = NewWaregroup("Ringe");
        int id = NewArticle("Silberring", group.Get_ID(), 12.5, "_1");
        // Waregroup -1 matches no group, which is why its WaregroupName is expected to read "not
        // found".
        int orphanID = NewArticle("Waise", -1, 1);
        // More photos than one listing page (1000 keys) holds, all sorted before the article's.
        Task.WaitAll(Enumerable.Range(0, 1000).Select(i => S3_Connector.Upload_Object($"images/articles/0_{i}.jpg", "Logo.png")).ToArray());

        FetchAllData();

        Article article = Cache.Articles!.Single(a => a.Get_ID() == id);
        // NewArticle never sends stock, so the expected 1 comes from the server.
        Assert.Equal(("Silberring", 12.5, 1), (article.Name, article.Price, article.Get_Stock()));
        Assert.Equal("Ringe", article.WaregroupName);
        // Only "_1" was uploaded, so the front image is set, pointing at the fixed CDN host, while
        // both back fields stay empty.
        Assert.Equal($"{id}_1.jpg", article.ImageNameFront);
        Assert.Equal($"https://cdn.example/images/articles/{id}_1.jpg", article.LocalImagePathFront);
        Assert.Equal("", article.ImageNameBack);
        Assert.Equal("", article.LocalImagePathBack);
        Assert.Equal("not found", Cache.Articles!.Single(a => a.Get_ID() == orphanID).WaregroupName);
    }

    [Fact]
    public void Waregroup_NewRenameDelete_CountsItsArticles()
    {
        Waregroup group = NewWaregroup("Ketten");
        int id = NewArticle("Goldkette", group.Get_ID(), 40);
        FetchAllData();
        // articleCount is derived on reload from the articles that point at the group: 1 now, and
        // 0 after the article is deleted below.
        Assert.Equal(1, Cache.Waregroups!.Single(wg => wg.Get_ID() == group.Get_ID()).articleCount);

        api.Edit_Waregroup(group.Get_ID(), "Halsketten");
        api.Delete_Article(id);
        FetchAllData();
        Waregroup renamed = Cache.Waregroups!.Single(wg => wg.Get_ID() == group.Get_ID());
        Assert.Equal("Halsketten", renamed.GetName());
        Assert.Equal(0, renamed.articleCount);

        api.Delete_Waregroup(group.Get_ID());
        Assert.DoesNotContain(api.GetWaregroups().Result, wg => wg.Get_ID() == group.Get_ID());
        // A second delete of the same id gets a non-success status, which Send turns into
        // HttpRequestException.
        Assert.Throws<HttpRequestException>(() => api.Delete_Waregroup(group.Get_ID()));
    }

    [Fact]
    public void Article_New_UploadsBothPhotosUnderItsID()
    {
        int id = NewArticle("Armreif", NewWaregroup("Armbänder").Get_ID(), 25, "_1", "_2");

        // Only the image listing is refreshed; the article record is checked straight from the
        // API.
        Cache.Update_ArticleImages();

        Assert.Contains($"{id}_1.jpg", Cache.ArticleImages!);
        Assert.Contains($"{id}_2.jpg", Cache.ArticleImages!);
        Assert.Contains(api.Get_Articles().Result, a => a.Get_ID() == id && a.Get_Name() == "Armreif");
    }

    [Fact]
    public void Article_Edit_ChangesItsFields()
    {
        int id = NewArticle("Ohrring", NewWaregroup("Ohrringe").Get_ID(), 15);
        int groupID = NewWaregroup("Ohrstecker").Get_ID();

        // AddArticle's edit branch.
        api.Edit_Article(id, "Ohrstecker Perle", groupID, 1.5, 19.9, 4);

        Article article = api.Get_Articles().Result.Single(a => a.Get_ID() == id);
        Assert.Equal(("Ohrstecker Perle", groupID, 1.5, 19.9, 4.0), (article.Get_Name(), article.Get_WaregroupID(), article.Get_Size(), article.Get_Price(), article.Get_Weight()));
        Assert.Throws<HttpRequestException>(() => api.Edit_Article(-1, "x", groupID, 1, 1, 1));
    }

    [Fact]
    public void Article_Delete_RemovesOnlyItsPhotosAndRecord()
    {
        int groupID = NewWaregroup("Broschen").Get_ID();
        int id = NewArticle("Brosche", groupID, 8, "_1", "_2");
        int otherID = NewArticle("Nadel", groupID, 9, "_1", "_2");

        // AddArticle's delete branch.
        var images = Task.Run(async () => await S3_Connector.Get_Objects("images/articles/")).GetAwaiter().GetResult();
        // The underscore in the prefix keeps id 1 from also deleting 12_1.jpg. Photos are removed
        // before the record.
        foreach (var file in images)
            if (file.Key.StartsWith("images/articles/" + id + "_"))
                Task.Run(async () => await S3_Connector.Delete_Object(new List<string> { file.Key })).GetAwaiter().GetResult();
        api.Delete_Article(id);

        FetchAllData();
        // ArticleImages holds names without the images/articles/ prefix, as the expected
        // "{otherID}_1.jpg" entries show.
        Assert.DoesNotContain(Cache.ArticleImages!, name => name.StartsWith(id + "_"));
        Assert.Contains($"{otherID}_1.jpg", Cache.ArticleImages!);
        Assert.Contains($"{otherID}_2.jpg", Cache.ArticleImages!);
        Assert.DoesNotContain(Cache.Articles!, a => a.Get_ID() == id);
        Assert.Contains(Cache.Articles!, a => a.Get_ID() == otherID);
    }

    [Fact]
    public async Task List_PrintsArticlesInStock_SortedOrInCacheOrder()
    {
        int groupA = NewWaregroup("Anhänger").Get_ID();
        int groupB = NewWaregroup("Buttons").Get_ID();
        // Buttonrund is created first, so the cache order puts it before Herzanhänger.
        int[] ids =
        {
            NewArticle("Buttonrund", groupB, 3.5, "_1", "_2"),
            NewArticle("Herzanhänger", groupA, 12.5, "_1", "_2"),
            NewArticle("Verkauftanhänger", groupA, 99, "_1", "_2"),
            NewArticle("Fotolos", groupA, 5),
        };
        // The address the QR code encodes.
        using (var client = new HttpClient())
            (await client.GetAsync($"{Environment.GetEnvironmentVariable("GARDANIA_API_URL")}articles/{ids[2]}/markSold")).EnsureSuccessStatusCode();

        // The markSold request has finished before this reload, so the sold article is expected in
        // neither print.
        FetchAllData();
        // Narrowing Cache to this test's four articles keeps articles left by other tests out of
        // the PDF.
        Cache.Articles = Cache.Articles!.Where(a => ids.Contains(a.Get_ID())).ToList();
        // qr is rebuilt empty, then Logo.png is copied in as every article's {id}.png.
        if (Directory.Exists("qr")) Directory.Delete("qr", true);
        Directory.CreateDirectory("qr");
        foreach (int id in ids) File.Copy("Logo.png", $"qr/{id}.png");

        string Print(bool sort)
        {
            // Each call overwrites the same file. The words are joined with spaces so that
            // Contains and IndexOf can check both presence and order.
            new PDF_Generator().Generate("qr/Artikelliste.pdf", sort);
            using var pdf = PdfDocument.Open("qr/Artikelliste.pdf");
            return string.Join(" ", pdf.GetPages().SelectMany(page => page.GetWords()).Select(word => word.Text));
        }

        string sorted = Print(true);
        // Generate is expected to copy the article photos into qr/images.
        Assert.True(File.Exists($"qr/images/{ids[0]}_1.jpg") && File.Exists($"qr/images/{ids[1]}_2.jpg"));
        // The interpolation uses the current culture, so the expected text is €12.50 or €12,50,
        // depending on the decimal separator.
        Assert.Contains($"€{12.5:0.00}", sorted);
        Assert.Contains($"€{3.5:0.00}", sorted);
        string unsorted = Print(false);

        foreach (string text in new[] { sorted, unsorted })
        {
            Assert.Contains("Herzanhänger", text);
            Assert.Contains("Buttonrund", text);
            Assert.Contains("Fotolos", text);
            Assert.DoesNotContain("Verkauftanhänger", text);
        }
        // The sorted print must put Herzanhänger first, although by name alone Buttonrund would
        // lead; the unsorted print keeps creation order.
        Assert.True(sorted.IndexOf("Herzanhänger") < sorted.IndexOf("Buttonrund"), sorted);
        Assert.True(unsorted.IndexOf("Buttonrund") < unsorted.IndexOf("Herzanhänger"), unsorted);
    }
}
