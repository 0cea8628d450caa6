/*
 * Downloads like its base class, but each change notification wraps the matching handler in a
 * delegate and passes it to MessageQueuePoster.Post instead of calling it directly.
 */
using DalleZo.Utility;

namespace DalleZo.Avalanche.WeatherMapSuite
{
    class WeatherMapHttpDownloader : HttpDownloader
    {
        /// <summary>
        /// Parameterless delegate type that matches the handler methods passed to Post.
        /// </summary>
        delegate void MyVoidDelegate();

        public WeatherMapHttpDownloader(string url, RouteMap routeMap) : base(url,routeMap)
        {

        }

        protected override void FireContentChanged()
        {
            MessageQueuePoster.Post(new MyVoidDelegate(this.OnContentChanged));
        }

        protected override void FireStatusChanged()
        {
            MessageQueuePoster.Post(new MyVoidDelegate(this.OnStatusChanged));
        }




    }
}
