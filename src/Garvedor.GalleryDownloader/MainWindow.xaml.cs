/*
 * Collects gallery page links into the shared downloader's page list, shows how many pages and
 * images are queued, and starts a download into a chosen folder. A link is added either when a
 * multi-character paste lands in the link box, or by reading every anchor on a folder page. Both
 * paths skip links that already exist, comparing case-insensitively. The downloader's Update event
 * advances a counter and progress bar, and its Completed event logs a finish line. Both the
 * progress bar maximum and the finish message read the image count that UpdateStatus last wrote to
 * a label.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garvedor.GalleryDownloader.Classes;
using Garvedor.GalleryDownloader.Classes.Extensions;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using Garvedor.GalleryDownloader.Classes.Handlers;
using HtmlAgilityPack;
using MouseKeyboardActivityMonitor;
using MouseKeyboardActivityMonitor.WinApi;

namespace Garvedor.GalleryDownloader
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The single downloader that every handler shares; its DownloadPages list is the queue the
        /// window fills and clears.
        /// </summary>
        private Downloader downloader = new Downloader();
        private KeyboardHookListener hk;

        public MainWindow()
        {
            InitializeComponent();

            downloader.Update += new UpdateEventHandler(downloader_Update);
            downloader.Completed += new EventHandler(downloader_Completed);
            // The folder box starts with the downloader's current save directory.
            txDownloadFolder.Text = downloader.SaveDirectory;
        }

        void downloader_Completed(object sender, EventArgs e)
        {
            // The image count comes from the label set by the last UpdateStatus, not from a count
            // of saved files.
            lbStatus.Items.Add(string.Format("Download ({0} imgs) finished at {1:g}",
                lbFetchedImages.Content, DateTime.Now));
        }

        void downloader_Update(Downloader downloaderState)
        {
            // An update counts as one image only when the page list has at least one entry.
            var latestPage = downloaderState.DownloadPages.LastOrDefault();
            if(latestPage != null)
            {
                // The counter lives in the label text: it is parsed, incremented and written back
                // to both controls, so "4" becomes 5.
                var val = lbDownloadedImages.Content.ToString().ToInt();
                lbDownloadedImages.Content = ++val;
                pbDownloadProgress.Value = val;
            }
        }

        private void hk_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {

        }

        private void TxLink_GotFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as System.Windows.Controls.TextBox;
            // Selecting all on focus and on mouse-up lets the next paste replace the previous
            // link.
            tb.SelectAll();
        }

        private void TxLink_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var tb = sender as System.Windows.Controls.TextBox;
            tb.SelectAll();
        }

        private void AddLinkToList(string link)
        {
            downloader.DownloadPages.Add(new DownloadPage(link, false));
        }

        private void AddFolderLinkToList(string folderLink)
        {
            var web = new HtmlWeb();
            var doc = web.Load(folderLink);

            // HtmlAgilityPack returns null rather than an empty list when no anchor matches, hence
            // the check.
            var nodes = doc.DocumentNode.SelectNodes("//a[@href]");
            if (nodes != null)
            {
                // Each href is resolved against the folder page address, so relative links become
                // absolute and absolute links stay as they are.
                foreach (var lnk in nodes.Select(a => new Uri(new Uri(folderLink), a.Attributes["href"].Value).AbsoluteUri))
                {
                    // Links added earlier in this same loop are in the list too, so repeats on one
                    // page are skipped.
                    var existingLink = downloader.DownloadPages.Where(dp => dp.Link.ToLower().Equals(lnk.ToLower())).FirstOrDefault();
                    if (existingLink == null)
                    {
                        downloader.DownloadPages.Add(new DownloadPage(lnk, false));
                    }
                }
            }
        }

        private void BtDownload_Click(object sender, RoutedEventArgs e)
        {
            pbDownloadProgress.Minimum = 0;
            // Sets the progress maximum to the image total shown by the last UpdateStatus.
            pbDownloadProgress.Maximum = lbFetchedImages.Content.ToString().ToInt();
            pbDownloadProgress.Value = 0;

            // Whatever is typed in the folder box takes precedence over the earlier dialog choice.
            downloader.SaveDirectory = txDownloadFolder.Text;
            try
            {
                var directoryInfo = new DirectoryInfo(txDownloadFolder.Text);
                if (!directoryInfo.Exists)
                    directoryInfo.Create();
            }
            catch
            {

            }

            lbStatus.Items.Add(string.Format("Starting download at {0:g}", DateTime.Now));
            // Progress and completion arrive through the Update and Completed handlers wired in
            // the constructor.
            downloader.DownloadAsync();
        }

        private void btClear_Click(object sender, RoutedEventArgs e)
        {
            downloader.DownloadPages.Clear();
            // After clearing the list, this shows zero pages and zero images.
            UpdateStatus();

            pbDownloadProgress.Value = 0;
            lbDownloadedImages.Content = 0;

            txLink.Text = string.Empty;
            txLink.Focus();
        }

        private void btChooseDirectory_Click(object sender, RoutedEventArgs e)
        {
            var fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.RootFolder = System.Environment.SpecialFolder.MyComputer;
            fbd.ShowNewFolderButton = true;
            fbd.Description = "Select your download directory";
            // The dialog opens at the current directory; cancelling leaves the save directory
            // unchanged.
            fbd.SelectedPath = downloader.SaveDirectory;

            DialogResult result = fbd.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                downloader.SaveDirectory = fbd.SelectedPath;
                txDownloadFolder.Text = downloader.SaveDirectory;
            }
        }

        protected void UpdateStatus()
        {
            lbFetchedPages.Content = downloader.DownloadPages.Count;
            // Sums the image links across all pages; a page with no image links adds zero.
            lbFetchedImages.Content = downloader.DownloadPages.Select(d => d.ImageLinks.Count()).Sum();
        }

        private void txLink_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a change that inserts more than one character at once, such as a paste, adds
            // the link; typing one character at a time does not.
            if (e.Changes.Any(c => c.AddedLength > 1))
                TryAddLinkFromTextBox();
        }

        private void TryAddLinkFromTextBox()
        {
            if (!string.IsNullOrEmpty(txLink.Text))
            {
                // A duplicate is not added again, but the status and focus are still refreshed.
                var existingLink = downloader.DownloadPages.Where(dp => dp.Link.ToLower().Equals(txLink.Text.ToLower())).FirstOrDefault();
                if (existingLink == null)
                {
                    AddLinkToList(txLink.Text);
                }

                UpdateStatus();

                // Moving focus away and back raises GotFocus again, which selects the link ready
                // for the next paste.
                txLink.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                txLink.Focus();
            }
        }

        private void AddPagesFromTextBox()
        {
            if (!string.IsNullOrEmpty(txFolderPage.Text))
            {
                // HtmlWeb.Load fetches the folder page synchronously, on the window's thread.
                AddFolderLinkToList(txFolderPage.Text);
                UpdateStatus();

                // The same focus round-trip as for the link box selects the folder address again.
                txFolderPage.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                txFolderPage.Focus();
            }
        }

        private void Window_Drop_1(object sender, System.Windows.DragEventArgs e)
        {
            Console.Write(e.Data);
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            txLink.Focus();
        }

        private void btAddFolder_Click(object sender, RoutedEventArgs e)
        {
            AddPagesFromTextBox();
        }
    }
}
