/*
 * Main window that loads ware groups and articles through the API connector into the shared Cache
 * and binds the two data grids to those lists. After each add, edit, rename or delete it reloads
 * the affected list and rebinds its grid. On load it reads the installed version from version.log
 * and starts the update check, whose remote JSON is mapped by a parse handler. It can also write
 * one QR code PNG per cached article into the qr folder, build a PDF list there and open it.
 */
using System.Diagnostics;
using System.Drawing;
using AutoUpdaterDotNET;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using QRCoder;
using GardaNia.Classes;
using GardaNia.Connectors;
using GardaNia.Frontend;
using GardaNia.Properties;

namespace GardaNia;

/// <summary>
/// Interaktionslogik für MainWindow.xaml
/// </summary>
public partial class MainWindow : MetroWindow
{
    /// <summary>
    /// Single API connector shared by every load, insert, edit and delete in this window.
    /// </summary>
    private readonly API_Connector api = new();

    public MainWindow()
    {
        InitializeComponent();

        S3_Connector.Init();

        // The grids are bound to whatever lists Cache holds at this point; later reloads replace
        // those lists and rebind.
        FetchAllData();
        dgv_article_data.ItemsSource = Cache.Articles;
        dgv_groups_data.ItemsSource = Cache.Waregroups;
    }

    private void MetroWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        string version;
        // The installed version comes from the first line of version.log; without the file it
        // counts as 0.0.0, so any published version is newer.
        if(!File.Exists("version.log"))
            version = "0.0.0";
        else
            version = File.ReadAllLines("version.log")[0];

        AutoUpdater.InstalledVersion = new Version(version);
        AutoUpdater.ParseUpdateInfoEvent += AutoUpdater_ParseUpdateInfoEvent;
        // The handler is attached before Start so that the remote JSON in its own format is parsed
        // when the check runs.
        AutoUpdater.Start("https://cdn.updates.example/Software/Zenteria/GardaNia.json");
        this.lbl_version.Content = "Version: " + version;
    }

    private void AutoUpdater_ParseUpdateInfoEvent(ParseUpdateInfoEventArgs args)
    {
        // The remote JSON is read dynamically: its version, changelog and url fields become the
        // current version, changelog link and download link.
        dynamic jsonData = JsonConvert.DeserializeObject(args.RemoteData) ?? String.Empty;
        args.UpdateInfo = new UpdateInfoEventArgs
        {
            CurrentVersion = jsonData.version,
            ChangelogURL = jsonData.changelog,
            DownloadURL = jsonData.url,
        };
    }

    /// <summary>
    /// Starts the ware group and article loads, then refreshes the article images in Cache.
    /// </summary>
    private void FetchAllData()
    {
        Get_Waregroups();
        Get_Articles();
        Cache.Update_ArticleImages();
    }

    /// <summary>
    /// Assigns the list returned by the API to Cache.Waregroups; because the reference changes,
    /// callers set the grid's ItemsSource again.
    /// </summary>
    private async void Get_Waregroups()
    {
        Cache.Waregroups = await api.GetWaregroups();
    }

    private async void Get_Articles()
    {
        Cache.Articles = await api.Get_Articles();
    }

    private void Btn_article_new_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        AddArticle dialog = new(DialogOpeningMode.add);
        dialog.ShowDialog();
        // The new article's photos are in S3 now, so the photo list is loaded again too.
        FetchAllData();
        dgv_article_data.ItemsSource = Cache.Articles;
    }

    private async void Btn_article_edit_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // SelectedIndex -1 means no row is selected; the dialog needs an article, so the user is
        // told and nothing opens.
        if (dgv_article_data.SelectedIndex == -1)
        {
            await this.ShowMessageAsync("Ein Fehler ist aufgetreten", "Es wurde kein Artikel ausgewählt");
            return;
        }

        AddArticle dialog = new(DialogOpeningMode.edit, (Article)dgv_article_data.SelectedItem);
        // ShowDialog blocks until the dialog closes, so the reload only starts after the edit is
        // done.
        dialog.ShowDialog();
        Get_Articles();
        dgv_article_data.ItemsSource = Cache.Articles;
    }

    private async void Btn_article_delete_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (dgv_article_data.SelectedIndex == -1)
        {
            await this.ShowMessageAsync("Ein Fehler ist aufgetreten", "Es wurde kein Artikel ausgewählt");
            return;
        }

        AddArticle dialog = new(DialogOpeningMode.delete, (Article)dgv_article_data.SelectedItem);
        dialog.ShowDialog();
        // The dialog was opened in delete mode with the selected article; after it closes the
        // articles are reloaded just as after an edit.
        Get_Articles();
        dgv_article_data.ItemsSource = Cache.Articles;
    }

    private async void Btn_waregroup_new_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        string? result = await this.ShowInputAsync("Neue Warengruppe anlegen", "Name: ");
        // A null result means the input dialog was cancelled, so nothing is inserted.
        if (result != null)
        {
            api.Insert_Waregroup(result);
            Get_Waregroups();
            dgv_groups_data.ItemsSource = Cache.Waregroups;
        }
    }

    private void Btn_waregroup_edit_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        CreateEditWaregroupDialog();
    }

    private void dgv_groups_data_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        CreateEditWaregroupDialog();
    }

    /// <summary>
    /// Shared by the edit button and a double click on a group row.
    /// </summary>
    private async void CreateEditWaregroupDialog()
    {
        if (dgv_groups_data.SelectedIndex == -1)
        {
            await this.ShowMessageAsync("Ein Fehler ist aufgetreten", "Es wurde keine Warengruppe ausgewählt");
            return;
        }

        Waregroup wg = (Waregroup)dgv_groups_data.SelectedItem;

        MetroDialogSettings sets = new MetroDialogSettings();
        // The input box starts with the current name.
        sets.DefaultText = wg.GetName();

        string? result = await this.ShowInputAsync("Warengruppe umbenennen", "Name: ", sets);

        // The API is only called when the dialog was not cancelled and the name changed;
        // confirming the prefilled name unchanged sends nothing.
        if (result != wg.GetName() && result != null)
        {
            api.Edit_Waregroup(wg.Get_ID(), result);
            Get_Waregroups();
            dgv_groups_data.ItemsSource = Cache.Waregroups;
        }
    }

    private async void Btn_waregroup_delete_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (dgv_groups_data.SelectedIndex == -1)
        {
            await this.ShowMessageAsync("Ein Fehler ist aufgetreten", "Es wurde keine Warengruppe ausgewählt");
            return;
        }

        Waregroup wg = (Waregroup)dgv_groups_data.SelectedItem;
        // A group that still holds articles is refused before any confirmation, so only empty
        // groups reach the delete call.
        if (wg.articleCount > 0)
        {
            await this.ShowMessageAsync("Ein Fehler ist aufgetreten", "Diese Gruppe kann nicht gelöscht werden, da diese noch Artikel beinhaltet");
            return;
        }

        MetroDialogSettings sets = new MetroDialogSettings();
        sets.AffirmativeButtonText = "Ja";
        sets.NegativeButtonText = "Nein";
        // Focus starts on Nein so that pressing Enter does not delete.
        sets.DefaultButtonFocus = MessageDialogResult.Negative;

        var result = await this.ShowMessageAsync("Warengruppe löschen", "Gruppe " + wg.GetName() + " löschen", MessageDialogStyle.AffirmativeAndNegative, sets);

        if (result == MessageDialogResult.Affirmative)
        {
            api.Delete_Waregroup(wg.Get_ID());
            Get_Waregroups();
            dgv_groups_data.ItemsSource = Cache.Waregroups;
        }
    }

    private async void btn_article_createList_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // All QR images and the PDF are written into the qr folder relative to the working
        // directory.
        if (!Directory.Exists("qr"))
            Directory.CreateDirectory("qr");

        // Each article gets a QR code encoding its markSold URL, drawn at 20 pixels per module in
        // black on white with a quiet zone and the logo over the center at 15 percent of the image
        // width; error correction level Q leaves room to read the code despite the covered
        // modules.
        foreach (Article article in Cache.Articles)
        {
            using QRCodeGenerator qrGenerator = new QRCodeGenerator();
            using QRCodeData qrCodeData = qrGenerator.CreateQrCode($"https://api.shop.example/articles/{article.Get_ID()}/markSold", QRCodeGenerator.ECCLevel.Q);

            using QRCode qrCode = new QRCode(qrCodeData);
            using Bitmap logo = new Bitmap(Properties.Resources.Logo_nur_Gesicht);
            using Bitmap qrCodeImage = qrCode.GetGraphic(20, Color.Black, Color.White, logo, 15, 0, true);

            // The file is named after the article ID, so a later run overwrites the images of the
            // same articles.
            string filePath = $"qr/{article.Get_ID()}.png";
            qrCodeImage.Save(filePath, System.Drawing.Imaging.ImageFormat.Png);
        }

        // PDF Erstellen
        string pdfFilePath = "qr\\Artikelliste.pdf";
        var result = await this.ShowMessageAsync("", "Sollen die Artikel nach Warengruppe sortiert werden?", MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings { AffirmativeButtonText = "Ja", NegativeButtonText = "Nein" });
        // Ja sorts the list by ware group; any other answer gives false.
        bool sort = result == MessageDialogResult.Affirmative;
        PDF_Generator pdfGenerator = new PDF_Generator();
        pdfGenerator.Generate(pdfFilePath, sort);

        // PDF Datei öffnen
        ProcessStartInfo psi = new ProcessStartInfo
        {
            FileName = pdfFilePath,
            UseShellExecute = true
        };
        // With UseShellExecute the PDF opens in the program the system associates with PDF files.
        Process.Start(psi);
    }
}
