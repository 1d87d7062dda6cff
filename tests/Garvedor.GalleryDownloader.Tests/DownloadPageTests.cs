/*
 * Checks how DownloadPage turns a gallery page into image links: which anchors it keeps, how each
 * href becomes an absolute URL, and what name each link gets.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garvedor.GalleryDownloader.Classes;
using Xunit;

namespace Garvedor.GalleryDownloader.Tests
{
    public class DownloadPageTests
    {
        [Fact]
        public void AddsEveryImageLinkOfAGalleryPageWithItsPort()
        {
            var files = new Dictionary<string, byte[]>();
            using (var server = new TestServer(files))
            {
                // The page is filled in after the server starts because the first link needs
                // server.Root; the next.html anchor is expected to be dropped, leaving five of the
                // six links.
                files["/gallery/page.html"] = Encoding.UTF8.GetBytes(string.Format(
                    "<html><body><a href=\"{0}/abs.jpg\">a</a> <a href=\"/root.jpg\">b</a> <a href=\"my_pic.png\">c</a> " +
                    "<a href=\"anim.gif\">d</a> <a href=\"next.html\">e</a> <a href=\"https://example.com/secure.jpg\">f</a></body></html>", server.Root));

                var page = new DownloadPage(server.Root + "/gallery/page.html", false);

                Assert.True(page.IsInit);
                // Expected resolution: an absolute href stays as it is, /root.jpg resolves against
                // the host, and my_pic.png and anim.gif resolve against the page's folder
                // /gallery/.
                Assert.Equal(new[]
                {
                    server.Root + "/abs.jpg",
                    server.Root + "/root.jpg",
                    server.Root + "/gallery/my_pic.png",
                    server.Root + "/gallery/anim.gif",
                    "https://example.com/secure.jpg"
                }, page.ImageLinks.Select(i => i.Link.AbsoluteUri));
                Assert.Equal(new[] { "abs.jpg", "root.jpg", "my_pic.png", "anim.gif", "secure.jpg" }, page.ImageLinks.Select(i => i.Name));
            }

            // Text that is not a URL is expected to leave the page uninitialised with no links.
            var typed = new DownloadPage("not a link", false);

            Assert.False(typed.IsInit);
            Assert.Empty(typed.ImageLinks);
        }
    }
}
