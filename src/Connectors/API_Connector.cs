/*
 * Wraps the shop's REST API for waregroups and articles. Every public method goes through Send,
 * which turns an optional body into JSON, sends it over one shared HttpClient and parses the reply
 * into a JToken. The two list methods map each element of the returned array onto a new Waregroup
 * or Article through its setters. The write methods ignore the reply, except Insert_NewArticle,
 * which reads back the new id.
 */
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GardaNia.Classes;

namespace GardaNia.Connectors
{
    /// <summary>
    /// Client of the shop's REST API. Every call blocks until the server has answered, so a Task it
    /// returns is already complete and Cache can be read on the next line. A failed status throws.
    /// </summary>
    class API_Connector
    {
        /// <summary>
        /// Created once per process, so GARDANIA_API_URL is read only on first use. The base
        /// address needs its trailing slash: against a base without one, a relative path such as
        /// "articles/5" replaces the last segment instead of being appended.
        /// </summary>
        private static readonly HttpClient client = new HttpClient
        {
            BaseAddress = new Uri(Environment.GetEnvironmentVariable("GARDANIA_API_URL") ?? "https://api.shop.example/")
        };

        public Task<List<Waregroup>> GetWaregroups()
        {
            List<Waregroup> waregroups = new List<Waregroup>();

            // Expects a JSON array of objects. A missing or null id, number or date makes its cast
            // throw, while a missing name becomes null.
            foreach (JToken obj in Send(HttpMethod.Get, "waregroups"))
            {
                Waregroup waregroup = new Waregroup();
                waregroup.Set_ID((int)obj["id"]);
                waregroup.Set_Name((string)obj["name"]);
                waregroup.Set_Created((DateTime)obj["created"]);
                waregroup.Set_Changed((DateTime)obj["changed"]);
                waregroups.Add(waregroup);
            }

            return Task.FromResult(waregroups);
        }

        public Task<List<Article>> Get_Articles()
        {
            List<Article> articles = new List<Article>();

            foreach (JToken obj in Send(HttpMethod.Get, "articles"))
            {
                Article article = new Article();
                article.Set_ID((int)obj["id"]);
                article.Set_Name((string)obj["name"]);
                article.Set_WaregroupID((int)obj["waregroupId"]);
                article.Set_Size((double)obj["size"]);
                article.Set_Weight((double)obj["weight"]);
                article.Set_Price((double)obj["price"]);
                article.Set_Stock((int)obj["stock"]);
                article.Set_Created((DateTime)obj["created"]);
                article.Set_Changed((DateTime)obj["changed"]);
                articles.Add(article);
            }

            return Task.FromResult(articles);
        }

        public void Insert_Waregroup(string name)
        {
            Send(HttpMethod.Post, "waregroups", new { name });
        }

        public void Edit_Waregroup(int id, string name)
        {
            Send(HttpMethod.Put, $"waregroups/{id}", new { name });
        }

        public void Delete_Waregroup(int id)
        {
            Send(HttpMethod.Delete, $"waregroups/{id}");
        }

        /// <summary>
        /// Returns the id that the server gave the new article.
        /// </summary>
        public Task<int> Insert_NewArticle(string name, int waregroupID, double size, double price, double weight)
        {
            // The keys match the ones Get_Articles reads, with waregroupID renamed to waregroupId.
            // Stock is not sent. The answer must be the created record carrying its id.
            JToken created = Send(HttpMethod.Post, "articles", new { name, waregroupId = waregroupID, size, weight, price });
            return Task.FromResult((int)created["id"]);
        }

        public void Edit_Article(int id, string name, int waregroupID, double size, double price, double weight)
        {
            Send(HttpMethod.Put, $"articles/{id}", new { name, waregroupId = waregroupID, size, weight, price });
        }

        public void Delete_Article(int id)
        {
            Send(HttpMethod.Delete, $"articles/{id}");
        }

        /// <summary>
        /// Sends body as JSON, if given, and returns the parsed answer, or null for an empty one.
        /// </summary>
        private static JToken? Send(HttpMethod method, string path, object? body = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (body != null) request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

            // Task.Run moves the await onto a pool thread and GetResult blocks for it, rethrowing
            // the original exception rather than an AggregateException.
            var response = Task.Run(async () => await client.SendAsync(request)).GetAwaiter().GetResult();
            // Any non-2xx status throws HttpRequestException here, before the body is read; the
            // tests rely on this when deleting a group twice.
            response.EnsureSuccessStatusCode();

            var text = Task.Run(async () => await response.Content.ReadAsStringAsync()).GetAwaiter().GetResult();
            // An empty body, such as a DELETE may return, gives null; any other body must be valid
            // JSON or Parse throws.
            return text == "" ? null : JToken.Parse(text);
        }
    }
}
