/*
 * Declares the callback signature the downloader uses to report its state.
 */
namespace Garvedor.GalleryDownloader.Classes.Handlers
{
    public delegate void UpdateEventHandler(Downloader downloaderState);
}
