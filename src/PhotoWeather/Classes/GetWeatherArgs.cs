using System.Windows;
using System.Net;

namespace PhotoWeather.Classes
{
    /// <summary>
    /// Simple class to run an asynch method
    /// </summary>
    public class GetWeatherArgs
    {
        /// <summary>
        /// http Request object
        /// </summary>
        public HttpWebRequest Request;
        public MyLocationItem LocationItem;
    }
}
