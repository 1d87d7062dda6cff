/*
 * Extension helpers on FileInfo that Downloader uses to build numbered file names.
 */
using System;
using System.IO;
using System.Linq;

namespace Garvedor.GalleryDownloader.Classes
{
    public static class FileInfoEx
    {
        /// <summary>
        /// Returns the name without its last extension: my.pic.jpg gives my.pic, and a name with no
        /// dot gives an empty string.
        /// </summary>
        public static string FileName(this FileInfo file)
        {
            string[] fullNameParts = file.FullName.Split(Path.DirectorySeparatorChar);
            string last = fullNameParts.Last();
            string[] parts = last.Split(".".ToCharArray());
            string fileName = string.Empty;

            bool first = true;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (!first)
                {
                    fileName += ".";
                }
                first = false;
                fileName += parts[i];
            }

            return fileName;
        }
    }
}
