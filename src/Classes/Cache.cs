/*
 * Keeps the ware groups, articles and article image names in static properties that the whole
 * program shares, and refills the image list from S3 when asked.
 */
using Amazon.S3.Model;
using System.Collections.Generic;
using GardaNia.Connectors;

namespace GardaNia.Classes
{
    internal class Cache
    {
        public static List<Waregroup>? Waregroups { get; set; }
        public static List<Article>? Articles { get; set; }

        public static List<string>? ArticleImages { get; set; }
        public static string ArticleImages_BaseURL { get { return "https://cdn.example/images/articles/"; } }

        public static void Update_ArticleImages()
        {
            var resp = Task.Run(async () => await S3_Connector.Get_Objects("images/articles/")).GetAwaiter().GetResult();

            ArticleImages = new List<string>();
            
            // Stripping the prefix leaves bare names, so "images/articles/12_1.jpg" becomes
            // "12_1.jpg".
            foreach (S3Object obj in resp) ArticleImages.Add(obj.Key.Replace("images/articles/", ""));
        }
    }
}
