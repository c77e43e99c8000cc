/*
 * Plain data holder for a found location's name, ID, country and LocationAdmin1 value.
 */
using System.Windows;

namespace PhotoWeather.Classes
{
    public class FoundLocationItem
    {
        public string LocationName { get; set; }
        public string LocationID { get; set; }
        public string LocationCountry { get; set; }
        public string LocationAdmin1 { get; set; }
    }
}
