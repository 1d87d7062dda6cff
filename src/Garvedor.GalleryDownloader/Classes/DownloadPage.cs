/*
 * Loads a gallery page with HtmlAgilityPack and turns every anchor whose href ends in .jpg, .jpeg,
 * .png or .gif into a DownloadImage. All the work happens in the constructor. The two roots are
 * computed before FetchImages because each DownloadImage resolves its relative href from them. Any
 * exception during that work is swallowed and leaves IsInit false, so callers can tell a failed
 * page from one that loaded. Downloader reads ImageLinks to build its download queue.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Garvedor.GalleryDownloader.Classes
{
    public class DownloadPage : INotifyPropertyChanged
    {
        private string link;
        private DateTime added;
        private DateTime endDownload;
        private int numberOfImages;
        private ObservableCollection<DownloadImage> imageLinks;
        private string siteImageRoot;
        private string siteRoot;
        private bool isInit;

        public DateTime EndDownload
        {
            get
            {
                return endDownload;
            }
            set
            {
                endDownload = value;
                NotifyPropertyChanged("EndDownload");
            }
        }

        public DateTime Added
        {
            get
            {
                return added;
            }
            set
            {
                added = value;
                NotifyPropertyChanged("Added");
            }
        }

        public string Link
        {
            get
            {
                return link;
            }
            internal set
            {
                link = value;
                NotifyPropertyChanged("Link");
            }
        }

        public int NumberOfImages
        {
            get
            {
                return numberOfImages;
            }
            set
            {
                numberOfImages = value;
                NotifyPropertyChanged("NumberOfImages");
            }
        }

        public ObservableCollection<DownloadImage> ImageLinks
        {
            get
            {
                return imageLinks;
            }
            set
            {
                imageLinks = value;
                NotifyPropertyChanged("ImageLinks");
            }
        }

        public string SiteImageRoot
        {
            get
            {
                return siteImageRoot;
            }
            set
            {
                siteImageRoot = value;
                NotifyPropertyChanged("SiteImageRoot");
            }
        }

        /// <summary>
        /// Unlike most setters here, SiteRoot and IsInit raise no PropertyChanged.
        /// </summary>
        public string SiteRoot
        {
            get
            {
                return siteRoot;
            }
            set
            {
                siteRoot = value;
            }
        }

        public bool IsInit
        {
            get
            {
                return isInit;
            }
            set
            {
                isInit = value;
            }
        }

        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private List<DownloadImage> downloadedImages = new List<DownloadImage>();

        public List<DownloadImage> DownloadedImages
        {
            get
            {
                return downloadedImages;
            }
            set
            {
                downloadedImages = value;
            }
        }

        Stack<DownloadImage> imagesToDownload = new Stack<DownloadImage>();

        public DownloadPage(string pageLink, bool? isFolderPage = false)
        {
            // Link and Added are set outside the try, so they hold even when loading fails.
            Link = pageLink;
            Added = DateTime.Now;
            try
            {
                // Created before FetchImages, which adds to the backing field directly.
                ImageLinks = new ObservableCollection<DownloadImage>();
                SiteImageRoot = ResolveSiteImageRoot();
                SiteRoot = ResolveSiteRoot();
                FetchImages();
                // Reached only when every step above succeeded; after a failure, ImageLinks may
                // still hold the images added before the throw.
                IsInit = true;
            }
            catch
            {
            }
        }

        private string ResolveSiteImageRoot()
        {
            var uri = new Uri(Link);
            string root = uri.Authority;

            foreach (var segment in uri.Segments)
                if (segment.Contains(@"/"))
                    root += segment;
            return root;
        }

        /// <summary>
        /// Authority is the host plus any non-default port, with no scheme or trailing slash.
        /// </summary>
        private string ResolveSiteRoot()
        {
            var uri = new Uri(Link);
            return uri.Authority;
        }

        /// <summary>
        /// Downloads and parses Link synchronously, so the constructor blocks until the page
        /// arrives.
        /// </summary>
        private void FetchImages()
        {
            var web = new HtmlWeb();
            var doc = web.Load(Link);
            // HtmlAgilityPack returns null when no anchor matches, so the Where below throws and
            // the constructor's catch leaves IsInit false.
            var linkList = doc.DocumentNode.SelectNodes("//a[@href]");
            // The extension check is lowercased, so .JPG matches, but an href with a query or
            // fragment after the extension does not.
            var imageNodes = linkList.Where(l => l.Attributes["href"].Value.ToLower().EndsWith(".jpg") || l.Attributes["href"].Value.ToLower().EndsWith(".jpeg") || l.Attributes["href"].Value.ToLower().EndsWith(".png") || l.Attributes["href"].Value.ToLower().EndsWith(".gif"));

            foreach (var imageNode in imageNodes)
            {
                var href = imageNode.Attributes["href"].Value;
                // Passing this lets the image read SiteRoot and SiteImageRoot, which the
                // constructor has already set.
                var downloadImage = new DownloadImage(this, href);
                imageLinks.Add(downloadImage);
                imagesToDownload.Push(downloadImage);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
