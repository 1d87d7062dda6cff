/*
 * Runs a full download of two gallery pages into a fresh temporary folder. It checks the event
 * counts, which images are marked downloaded, and the names files get when a name is already
 * taken. The test waits on the Completed event, not on the DownloadAsync call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Garvedor.GalleryDownloader.Classes;
using Xunit;

namespace Garvedor.GalleryDownloader.Tests
{
    public class DownloaderTests
    {
        [Fact]
        public async Task DownloadsEveryImageIntoTheSaveFolderUnderANameNotYetUsed()
        {
            // gone.jpg is linked but not served, so the server answers 404; page two links
            // my_pic.png twice, so the same image is expected to be saved twice.
            var files = new Dictionary<string, byte[]>
            {
                { "/one/page.html", Encoding.UTF8.GetBytes("<a href=\"a.jpg\">1</a><a href=\"gone.jpg\">2</a><a href=\"my_pic.png\">3</a>") },
                { "/two/page.html", Encoding.UTF8.GetBytes("<a href=\"a.jpg\">1</a><a href=\"my_pic.png\">2</a><a href=\"my_pic.png\">3</a>") },
                { "/one/a.jpg", new byte[] { 1, 1 } },
                { "/one/my_pic.png", new byte[] { 2, 2, 2 } },
                { "/two/a.jpg", new byte[] { 3 } },
                { "/two/my_pic.png", new byte[] { 4, 4, 4, 4 } }
            };
            string saveDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(saveDirectory);
            // A file that already exists under a name close to a.jpg; the test expects it to stay
            // and not to block the name a.jpg.
            File.WriteAllBytes(Path.Combine(saveDirectory, "a (2).jpg"), new byte[] { 9 });
            var downloader = new Downloader();
            int updates = 0;
            int completions = 0;
            // TrySetResult is used so a second Completed event does not throw inside the handler;
            // the completion count still records it.
            var completed = new TaskCompletionSource<bool>();
            downloader.Update += d => updates++;
            downloader.Completed += (s, e) =>
            {
                completions++;
                completed.TrySetResult(true);
            };

            using (var server = new TestServer(files))
            {
                downloader.DownloadPages.Add(new DownloadPage(server.Root + "/one/page.html", false));
                downloader.DownloadPages.Add(new DownloadPage(server.Root + "/two/page.html", false));
                downloader.SaveDirectory = saveDirectory;
                downloader.DownloadAsync();
                // The 30 second delay limits the wait: if Completed never fires, the test goes on
                // and fails on the completion count instead of hanging.
                await Task.WhenAny(completed.Task, Task.Delay(30000));
            }

            Assert.Equal(1, completions);
            // Five updates match the number of images actually served: six links minus gone.jpg.
            Assert.Equal(5, updates);
            Assert.Equal(new[] { true, false, true }, downloader.DownloadPages[0].ImageLinks.Select(i => i.IsDownloaded));
            // Ordinal order puts space (0x20) before '.' (0x2E) before '_' (0x5F), so a (2).jpg,
            // a.jpg and a_1.jpg sort as listed; later copies of a name gain _1, _2 before the
            // extension.
            Assert.Equal(new[] { "a (2).jpg", "a.jpg", "a_1.jpg", "my_pic.png", "my_pic_1.png", "my_pic_2.png" },
                Directory.GetFiles(saveDirectory).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal(files["/one/a.jpg"], File.ReadAllBytes(Path.Combine(saveDirectory, "a.jpg")));
            Assert.Equal(files["/two/a.jpg"], File.ReadAllBytes(Path.Combine(saveDirectory, "a_1.jpg")));
            Assert.Equal(files["/one/my_pic.png"], File.ReadAllBytes(Path.Combine(saveDirectory, "my_pic.png")));
            Assert.Equal(files["/two/my_pic.png"], File.ReadAllBytes(Path.Combine(saveDirectory, "my_pic_1.png")));
            Assert.Equal(files["/two/my_pic.png"], File.ReadAllBytes(Path.Combine(saveDirectory, "my_pic_2.png")));
            Directory.Delete(saveDirectory, true);
        }
    }
}
