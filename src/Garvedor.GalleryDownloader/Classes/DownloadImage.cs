/*
 * Represents one image link found on a gallery page, raising PropertyChanged from each setter so
 * bound views refresh. The constructor turns the raw href into an absolute Uri using the owning
 * page's SiteRoot or SiteImageRoot, then takes the last path segment as Name; Downloader later
 * sets IsDownloaded and DateDownloaded.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Garvedor.GalleryDownloader.Classes
{
    public class DownloadImage : INotifyPropertyChanged
    {
        private string name = string.Empty;
        private Uri link;
        private bool isDownloaded;
        private DateTime dateDownloaded;
        private DownloadPage dp;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public Uri Link
        {
            get
            {
                return link;
            }
            set
            {
                link = value;
                OnPropertyChanged("Link");
            }
        }

        public bool IsDownloaded
        {
            get
            {
                return isDownloaded;
            }
            set
            {
                isDownloaded = value;
                OnPropertyChanged("IsDownloaded");
            }
        }

        public DateTime DateDownloaded
        {
            get
            {
                return dateDownloaded;
            }
            set
            {
                dateDownloaded = value;
                OnPropertyChanged("DateDownloaded");
            }
        }

        public DownloadImage(DownloadPage downloadPage, string link)
        {
            // Assigned first because NormalizeUri reads the page's roots through dp.
            dp = downloadPage;
            Link = new Uri(NormalizeUri(link));
            Name = Link.Segments.LastOrDefault();
        }

        private string NormalizeUri(string link)
        {
            if (link.ToLower().Contains("http://") || link.ToLower().Contains("https://"))
                return link;
            else if (link.ToLower()[0] == '/')
                link = string.Format("http://{0}{1}", dp.SiteRoot, link);
            else
            {
                link = string.Format("http://{0}{1}", dp.SiteImageRoot, link);
                return link;
            }
            return link;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
