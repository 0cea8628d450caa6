/*
 * Declares a downloader event callback and a per-server route map tracking temporary primary-route
 * outages.
 */
namespace DalleZo.Utility
{
    public delegate void HttpDownloaderEventHandler(HttpDownloader source);

    #region RouteMap
    public interface RouteMap
    {
        void PrimaryRouteIsTemporarelyDown(string server);
        bool IsPrimaryRouteTemporarelyDown(string server);

        ServerRoutes GetRouteMapFor(string server);
    }
    #endregion
}
