/*
 * Builds a one-table A4 PDF of the cached articles that are in stock. Each row holds the name, the
 * price, the front and back photos and a QR image. Photos are downloaded into qr/images the first
 * time and reused from disk on later runs. With sortByWaregroup the rows follow the order of
 * Cache.Waregroups; otherwise they follow Cache.Articles.
 */
using QRCoder;
using GardaNia.Connectors;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;


namespace GardaNia.Classes
{
    internal class PDF_Generator
    {
        public void Generate(string outputPath, bool sortByWaregroup)
        {
            // Set on every call before Document.Create, because QuestPDF needs a license choice
            // before it generates anything.
            QuestPDF.Settings.License = LicenseType.Community;

            if (!Directory.Exists("qr")) Directory.CreateDirectory("qr");
            if (!Directory.Exists("qr/images")) Directory.CreateDirectory("qr/images");

            List<Article> articlesToUse = new List<Article>();

            // Groups form the outer loop, so rows come out grouped in ware group order, with cache
            // order kept inside each group. An article whose group ID matches no group is left
            // out.
            if (sortByWaregroup)
            {
                foreach (Waregroup group in Cache.Waregroups)
                {
                    foreach (Article article in Cache.Articles)
                    {
                        if (article.Get_WaregroupID() == group.Get_ID()) articlesToUse.Add(article);
                    }
                }
            }
            else {
                articlesToUse = Cache.Articles;
            }

            Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(1, Unit.Centimetre);
                    page.PageColor("#ffffff");

                    page.DefaultTextStyle(x => x.FontSize(14));

                    page.Content()
                        .PaddingVertical(0.5f, Unit.Centimetre)
                        .Table(table =>
                        {
                            // Five columns, matching the five cells in each row. The price column
                            // is a fixed 2 cm wide and the other four share the rest equally.
                            table.ColumnsDefinition(columns => {
                                columns.RelativeColumn(1);
                                columns.ConstantColumn(2, Unit.Centimetre);
                                columns.RelativeColumn(1);
                                columns.RelativeColumn(1);
                                columns.RelativeColumn(1);
                            });

                            // The table fills cells left to right and starts a new row after every
                            // fifth cell, so these five form the header row.
                            table.Cell().Element(Block).Text("Name");
                            table.Cell().Element(Block).Text("Preis");
                            table.Cell().Element(Block).Text("Bild vorne");
                            table.Cell().Element(Block).Text("Bild hinten");
                            table.Cell().Element(Block).Text("Verkauft");

                            foreach (Article article in articlesToUse) 
                            {
                                // Articles with stock of 0 or less get no row, and their photos
                                // are not downloaded.
                                if (article.Get_Stock() > 0)
                                {
                                    // Blocks until the download finishes. The File.Exists test
                                    // skips photos already on disk.
                                    if(article.ImageNameFront != "" && !File.Exists("qr/images/"+ article.ImageNameFront))Task.Run(async () => {
                                        await S3_Connector.Download_Object("images/articles/" + article.ImageNameFront, "qr/images/" + article.ImageNameFront);
                                    }).GetAwaiter().GetResult();

                                    if (article.ImageNameBack != "" && !File.Exists("qr/images/" + article.ImageNameBack)) Task.Run(async () => {
                                        await S3_Connector.Download_Object("images/articles/" + article.ImageNameBack, "qr/images/" + article.ImageNameBack);
                                    }).GetAwaiter().GetResult();

                                    table.Cell().Element(Block).Text(article.Get_Name());
                                    // Formats with two decimals, so a price of 3.5 shows as 3.50
                                    // after the euro sign. The decimal mark follows the current
                                    // culture.
                                    table.Cell().Element(Block).Text($"€{article.Get_Price():0.00}");
                                    // An article without a photo gets an empty cell, so the row keeps its five cells.
                                    var front = table.Cell().Element(Block);
                                    if (article.ImageNameFront != "") front.Image("qr/images/"+ article.ImageNameFront);
                                    var back = table.Cell().Element(Block);
                                    if (article.ImageNameBack != "") back.Image("qr/images/" + article.ImageNameBack);
                                    // For ID 7 this reads qr/7.png. This method writes no file to
                                    // that path.
                                    table.Cell().Element(Block).Image("qr/" + article.Get_ID().ToString() + ".png");
                                }
                            }
                        });
                });
            })
            .GeneratePdf(outputPath);
        }

        /// <summary>
        /// Shared style for every cell: a 1-point border, a minimum size of 50 by 50 points and
        /// content centred both ways. ShowOnce stops the content from being repeated when a cell
        /// spans a page break.
        /// </summary>
        static IContainer Block(IContainer container)
        {
            return container
                .Border(1)
                .Background("#00000000")
                .ShowOnce()
                .MinWidth(50)
                .MinHeight(50)
                .AlignCenter()
                .AlignMiddle();
        }
    }
}
