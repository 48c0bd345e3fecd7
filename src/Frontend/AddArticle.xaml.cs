/*
 * Runs one window that adds, edits or deletes a shop article, depending on the opening mode passed
 * to the constructor. The constructor fills the waregroup list from Cache, and in edit and delete
 * mode it copies the passed article into the form. The save button does the work for the mode: it
 * checks the fields, calls API_Connector for the article record and sends 500-pixel thumbnails of
 * the chosen JPEG photos to S3_Connector under images/articles/{id}_1.jpg for the front and _2.jpg
 * for the back. Each picked photo's path travels from its select button to the save handler in the
 * Tag of the image control.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Amazon.S3.Model;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using NetVips;
using GardaNia.Classes;
using GardaNia.Connectors;
using Cache = GardaNia.Classes.Cache;

namespace GardaNia.Frontend;

public partial class AddArticle : MetroWindow
{
    /// <summary>
    /// Set once at construction, and Btn_save_Click branches on it, so one window instance serves
    /// only one mode.
    /// </summary>
    private readonly DialogOpeningMode _openMode;
    /// <summary>
    /// The article shown for edit and delete. It is left null in add mode, where nothing reads it.
    /// </summary>
    private readonly Article _article;

    public AddArticle(DialogOpeningMode openingMode, Article? articleData = null)
    {
        InitializeComponent();

        _openMode = openingMode;
        _article = articleData;

        // Must run before LoadArticleDataToForm, which selects the article's waregroup among the
        // combo box items added here.
        LoadWaregroups();

        switch (openingMode)
        {
            case DialogOpeningMode.add:
                Title = "Neuen Artikel hinzufügen";
                break;
            case DialogOpeningMode.edit:
                Title = "Artikel bearbeiten";
                LoadArticleDataToForm();
                break;
            case DialogOpeningMode.delete:
                Title = "Artikel löschen";
                LoadArticleDataToForm();
                // In delete mode the form is read-only: only the button text changes and the
                // inputs are locked, so the save handler deletes exactly the loaded article.
                btn_save.Content = "Löschen";
                tbx_name.IsEnabled = false;
                tbx_price.IsEnabled = false;
                tbx_size.IsEnabled = false;
                tbx_weight.IsEnabled = false;
                btn_select_image_front.IsEnabled = false;
                btn_select_image_back.IsEnabled = false;
                cbx_waregroup.IsEnabled = false;
                break;
        }
    }

    #region Waregroups

    /// <summary>
    /// The combo box holds names only, so Get_SelectedWaregroupID has to find the ID again by name.
    /// </summary>
    private void LoadWaregroups()
    {
        foreach (var waregroup in Cache.Waregroups) cbx_waregroup.Items.Add(waregroup.GetName());
    }

    /// <summary>
    /// Maps the selected name back to an ID by scanning Cache.Waregroups. The loop does not stop at
    /// a match, so if two waregroups share a name the last one wins, and if none matches the result
    /// is 0. Callers check SelectedIndex first, because SelectedValue is null when nothing is
    /// selected.
    /// </summary>
    private int Get_SelectedWaregroupID()
    {
        var wgID = 0;
        foreach (var wg in Cache.Waregroups)
            if (wg.GetName() == cbx_waregroup.SelectedValue.ToString())
                wgID = wg.Get_ID();
        return wgID;
    }

    #endregion

    /// <summary>
    /// Numbers are written with ToString in the current culture, which is the same culture
    /// double.TryParse uses to read them back on save.
    /// </summary>
    private void LoadArticleDataToForm()
    {
        tbx_name.Text = _article.Name;
        tbx_size.Text = _article.Size.ToString();
        tbx_weight.Text = _article.Weight.ToString();
        tbx_price.Text = _article.Price.ToString();

        // Finds the article's waregroup by ID, then selects the combo box item with that name. The
        // break leaves only the inner loop.
        foreach (var arWg in Cache.Waregroups)
            if (arWg.Get_ID() == _article.Get_WaregroupID())
                foreach (var wg in cbx_waregroup.Items)
                    if (arWg.GetName() == wg.ToString())
                    {
                        cbx_waregroup.SelectedItem = wg;
                        break;
                    }

        var pathfront = _article.LocalImagePathFront;
        var pathback = _article.LocalImagePathBack;

        // An empty path means the article has no local photo, so the image stays blank. Tag is not
        // set here, so an unchanged photo is not uploaded again on edit.
        if (pathfront != "")
        {
            var img_front_image = new BitmapImage();
            img_front_image.BeginInit();
            // Uri built from a plain string needs an absolute path, and a relative one throws.
            img_front_image.UriSource = new Uri(pathfront);
            img_front_image.EndInit();

            img_front.Source = img_front_image;
        }

        if (pathback != "")
        {
            var img_back_image = new BitmapImage();
            img_back_image.BeginInit();
            img_back_image.UriSource = new Uri(pathback);
            img_back_image.EndInit();

            img_back.Source = img_back_image;
        }
    }

    #region Event Handlers

    /// <summary>
    /// Shows the chosen JPEG and keeps its full path in Tag. Btn_save_Click treats a non-null Tag
    /// as a newly picked photo.
    /// </summary>
    private void Btn_select_image_front_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        var ofg = new OpenFileDialog
        {
            Multiselect = false,
            Filter = "JPEG Files (*.jpg;*.jpeg)|*.jpg;*.jpeg"
        };

        if (ofg.ShowDialog() == true)
        {
            var img_front_image = new BitmapImage();
            img_front_image.BeginInit();
            img_front_image.UriSource = new Uri(ofg.FileName);
            img_front_image.EndInit();

            img_front.Source = img_front_image;
            img_front.Tag = ofg.FileName;
        }
    }

    /// <summary>
    /// Works like the front button, but for img_back, whose photo is stored as number 2.
    /// </summary>
    private void Btn_select_image_back_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        var ofg = new OpenFileDialog
        {
            Multiselect = false,
            Filter = "JPEG Files (*.jpg;*.jpeg)|*.jpg;*.jpeg"
        };

        if (ofg.ShowDialog() == true)
        {
            var img_back_image = new BitmapImage();
            img_back_image.BeginInit();
            img_back_image.UriSource = new Uri(ofg.FileName);
            img_back_image.EndInit();

            img_back.Source = img_back_image;
            img_back.Tag = ofg.FileName;
        }
    }

    private async void Btn_save_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        var api = new API_Connector();

        if (_openMode == DialogOpeningMode.add)
        {
            // A price, size or weight that is no number counts as missing, and so does a photo.
            if (tbx_name.Text != "" && double.TryParse(tbx_price.Text, out var price) && double.TryParse(tbx_size.Text, out var size) &&
                double.TryParse(tbx_weight.Text, out var weight) && cbx_waregroup.SelectedIndex != -1 && img_front.Tag != null && img_back.Tag != null)
            {
                // Needs a selected item, which the check above ensures.
                var wgID = Get_SelectedWaregroupID();

                // The ID returned for the new record forms the photo keys, so the uploads can only
                // start after this insert.
                var insertedID = await api.Insert_NewArticle(tbx_name.Text, wgID, size, price, weight);

                var parts_front = img_front.Tag.ToString().Split(".");
                var parts_back = img_back.Tag.ToString().Split(".");

                // The path is relative to the working directory, and the thumbnail files in it are
                // overwritten on every save.
                var CacheDir = "Cache/";
                if (!Directory.Exists(CacheDir)) 
                    Directory.CreateDirectory(CacheDir);


                // NetVips shrinks each photo to a 500-pixel thumbnail, so only the reduced copy is
                // uploaded.
                using (var thumbnail = Image.Thumbnail(img_front.Tag.ToString(), 500)) thumbnail.WriteToFile($"{CacheDir}out_front.jpg");
                using (var thumbnail = Image.Thumbnail(img_back.Tag.ToString(), 500)) thumbnail.WriteToFile($"{CacheDir}out_back.jpg");


                // Each upload is waited for in turn before the dialog below. With insertedID 12,
                // the keys are images/articles/12_1.jpg and images/articles/12_2.jpg.
                Task.Run(async () =>
                    await S3_Connector.Upload_Object($"images/articles/{insertedID}_1.jpg",
                        $"{CacheDir}out_front.jpg")).GetAwaiter().GetResult();
                Task.Run(async () =>
                    await S3_Connector.Upload_Object($"images/articles/{insertedID}_2.jpg",
                        $"{CacheDir}out_back.jpg")).GetAwaiter().GetResult();

                var sets = new MetroDialogSettings
                {
                    AffirmativeButtonText = "Ja", NegativeButtonText = "Nein"
                };

                var result = await DialogManager.ShowMessageAsync(this, "Artikel erstellt",
                    "Willst du noch einen Artikel erstellen?", MessageDialogStyle.AffirmativeAndNegative, sets);

                // Yes empties the text fields and photos for the next article. The waregroup stays
                // selected and the window stays in add mode.
                if (result == MessageDialogResult.Affirmative)
                {
                    tbx_name.Text = "";
                    tbx_price.Text = "";
                    tbx_size.Text = "";
                    tbx_weight.Text = "";
                    img_front.Source = null;
                    img_front.Tag = null;
                    img_back.Source = null;
                    img_back.Tag = null;
                }
                else
                {
                    Close();
                }
            }
            else
            {
                await DialogManager.ShowMessageAsync(this, "Es ist ein Fehler aufgetreten", "Es fehlen Daten");
            }
        }
        else if (_openMode == DialogOpeningMode.edit)
        {
            if (tbx_name.Text != "" && double.TryParse(tbx_price.Text, out var price) && double.TryParse(tbx_size.Text, out var size) &&
                double.TryParse(tbx_weight.Text, out var weight) && cbx_waregroup.SelectedIndex != -1)
            {
                // Updates the record first. The photos below keep the existing ID, so their keys
                // do not change.
                api.Edit_Article(_article.Get_ID(), tbx_name.Text, Get_SelectedWaregroupID(), size, price, weight);

                var CacheDir = "Cache/";
                if (!Directory.Exists(CacheDir))
                    Directory.CreateDirectory(CacheDir);

                // Only a photo that was picked again has its path in Tag. It replaces the old one
                // under the same key, e.g. images/articles/12_1.jpg; the other photo stays as it is.
                foreach (var (img, number) in new[] { (img_front, 1), (img_back, 2) })
                    if (img.Tag != null)
                    {
                        // Writes out_1.jpg or out_2.jpg, named after the photo number, so the
                        // front and back files stay separate.
                        using (var thumbnail = Image.Thumbnail(img.Tag.ToString(), 500)) thumbnail.WriteToFile($"{CacheDir}out_{number}.jpg");
                        Task.Run(async () =>
                            await S3_Connector.Upload_Object($"images/articles/{_article.Get_ID()}_{number}.jpg",
                                $"{CacheDir}out_{number}.jpg")).GetAwaiter().GetResult();
                    }

                Close();
            }
            else
            {
                await DialogManager.ShowMessageAsync(this, "Es ist ein Fehler aufgetreten", "Es fehlen Daten");
            }
        }
        else if (_openMode == DialogOpeningMode.delete)
        {
            // Lists every object under the articles prefix and deletes those whose key starts with
            // the ID and an underscore. For ID 12 that matches 12_1.jpg and 12_2.jpg but not
            // 120_1.jpg.
            var images = Task.Run(async () => await S3_Connector.Get_Objects("images/articles/")).GetAwaiter()
                .GetResult();
            foreach (var file in images)
                if (file.Key.StartsWith("images/articles/" + _article.Get_ID() + "_"))
                    Task.Run(
                        async () => await S3_Connector.Delete_Object(new List<string> { file.Key })).GetAwaiter().GetResult();

            // The record is deleted after its photos.
            api.Delete_Article(_article.Get_ID());
            Close();
        }
    }

    /// <summary>
    /// Closes the window without saving anything, in every mode.
    /// </summary>
    private void btn_abort_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        Close();
    }

    #endregion
}
