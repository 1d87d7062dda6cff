/*
 * Downloads the images of every page in DownloadPages into SaveDirectory one at a time through a
 * single WebClient. DownloadAsync fills a queue and starts the first transfer. Each
 * DownloadFileCompleted callback starts the next, so the chain runs on WebClient events rather
 * than in a loop. Update is raised after each successful file and Completed once the queue is
 * empty. The fields what and where hold the current transfer's URL and target path; DownloadFile
 * and the completion handler share them, which works because only one transfer is in flight.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using Garvedor.GalleryDownloader.Classes.Handlers;
using Garvedor.GalleryDownloader.Classes.Extensions;

namespace Garvedor.GalleryDownloader.Classes
{
    public class Downloader : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to the user's Pictures folder.
        /// </summary>
        private string saveDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        private List<DownloadPage> downloadPages = new List<DownloadPage>();
        private ObservableCollection<DownloadPage> downloadedPages = new ObservableCollection<DownloadPage>();

        private WebClient wc = new WebClient();

        private string what;
        private string where;

        public string SaveDirectory
        {
            get
            {
                return saveDirectory;
            }
            set
            {
                saveDirectory = value;
            }
        }

        public List<DownloadPage> DownloadPages
        {
            get
            {
                return downloadPages;
            }
            set
            {
                downloadPages = value;
            }
        }

        public ObservableCollection<DownloadPage> DownloadedPages
        {
            get
            {
                return downloadedPages;
            }
            set
            {
                downloadedPages = value;
            }
        }

        int maxConcurrentDownloads = 5;

        Queue<DownloadImage> toDownload = new Queue<DownloadImage>();

        public event UpdateEventHandler Update;

        protected virtual void OnUpdate()
        {
            if (Update != null)
                Update(this);
        }

        public event EventHandler Completed;

        protected virtual void OnCompleted()
        {
            if (Completed != null)
                Completed(this, new EventArgs());
        }

        public Downloader()
        {
            // Handlers are attached once here; the same WebClient serves every download.
            wc.DownloadDataCompleted += new DownloadDataCompletedEventHandler(wc_DownloadDataCompleted);
            wc.DownloadFileCompleted += new AsyncCompletedEventHandler(wc_DownloadFileCompleted);
            wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(wc_DownloadProgressChanged);
        }

        void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            //not used at this point
        }

        /// <summary>
        /// On failure the image is marked not downloaded and the possibly partial file at where is
        /// removed. Either way the next queued image is started, so one failed file does not end
        /// the run.
        /// </summary>
        void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
                OnUpdate();
            else
            {
                ((DownloadImage)e.UserState).IsDownloaded = false;
                if (File.Exists(where))
                    File.Delete(where);
            }
            TryDownloadFile();
        }

        /// <summary>
        /// Queues pages in list order and each page's images in their own order. With nothing
        /// queued, TryDownloadFile raises Completed immediately.
        /// </summary>
        public void DownloadAsync()
        {
            foreach (var downloadPage in downloadPages)
                foreach (var downloadImage in downloadPage.ImageLinks)
                    toDownload.Enqueue(downloadImage);

            TryDownloadFile();
        }

        /// <summary>
        /// The single step of the chain: start the next queued image or, when none is left, signal
        /// Completed.
        /// </summary>
        private void TryDownloadFile()
        {
            if (toDownload.Any())
            {
                DownloadFile(toDownload.Dequeue());
            }
            else OnCompleted();
        }

        private void DownloadFile(DownloadImage downloadImage)
        {
            // Stored in fields so wc_DownloadFileCompleted can find the target path to delete on
            // error.
            what = downloadImage.Link.AbsoluteUri;

            string name = NotUsedFilename(what);
            where = Path.Combine(saveDirectory, name);
            try
            {
                // The image is passed as user state so the completion handler can reset its
                // IsDownloaded flag.
                wc.DownloadFileAsync(new Uri(what), where, downloadImage);
            }
            catch (Exception)
            {
            }
            // Set as soon as the transfer starts, not when it finishes; a failed transfer sets
            // IsDownloaded back to false in the completion handler.
            downloadImage.DateDownloaded = DateTime.Now;
            downloadImage.IsDownloaded = true;
        }

        void wc_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Takes the last URL segment, drops ? and maps + and % to -. If that name is taken, it
        /// appends one more than the highest trailing _number among files matching name*ext. With
        /// pic.jpg, pic_1.jpg and pic_3.jpg present, pic.jpg becomes pic_4.jpg; with only pic.jpg
        /// present, it becomes pic_1.jpg. Suffixes that are not numbers count as 0.
        /// </summary>
        private string NotUsedFilename(string absoluteUri)
        {
            string name = absoluteUri.Split(@"/".ToCharArray()).Last();
            name = name.Replace("?", "");
            name = name.Replace("+", "-");
            name = name.Replace("%", "-");
            var file = new FileInfo(Path.Combine(saveDirectory, name));
            string[] files = GetNames(file);

            if (file.Exists)
            {
                int nextNumber = 0;
                var fileNamewithUnderscore = files.Select(n => new FileInfo(n).FileName().Split("_".ToArray(), StringSplitOptions.RemoveEmptyEntries));
                if (fileNamewithUnderscore.Any())
                {
                    var numbers = fileNamewithUnderscore.Where(n => n.Count() > 1).Select(n => n.Last().ToInt());
                    if (numbers.Any())
                        nextNumber = numbers.Max();
                }
                // Splitting on underscores with empty entries removed, then rejoining, collapses
                // repeated underscores, so my__pic.jpg is based on my_pic.
                var fileNameParts = file.FileName().Split("_".ToArray(), StringSplitOptions.RemoveEmptyEntries);
                string fileNameBase = string.Empty;
                if (fileNameParts.Length == 1)
                    fileNameBase = fileNameParts[0];
                else
                {
                    for (int i = 0; i < fileNameParts.Count(); i++)
                    {
                        if (i > 0)
                            fileNameBase = fileNameBase + "_";
                        fileNameBase = fileNameBase + fileNameParts[i];
                    }
                }
                file = new FileInfo(Path.Combine(saveDirectory, string.Format("{0}_{1}{2}", fileNameBase, nextNumber + 1, file.Extension)));
            }
            return file.Name;
        }

        /// <summary>
        /// The pattern base*ext also matches longer names, such as picture_9.jpg for pic.jpg, and
        /// their suffixes count too.
        /// </summary>
        private static string[] GetNames(FileInfo file)
        {
            return Directory.GetFiles(file.DirectoryName, string.Format("{0}*{1}", file.FileName(), file.Extension));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
