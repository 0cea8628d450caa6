/*
 * Declares the event callback that receives the raising SimpleTextHttpDownloader.
 */
namespace DalleZo.Utility
{
    public delegate void STHttpDownloaderEventHandler(SimpleTextHttpDownloader source);
}
