/*
 * Binding converter that turns a unit type into "F" for 0, "C" for any other int and an empty
 * string for null. ConvertBack throws, so it supports only one-way bindings.
 */
using System;
using System.Windows.Data;

namespace PhotoWeather.Classes
{
    public class UnitTypeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                if ((int)value == 0)
                {
                    return "F";
                }
                else
                {
                    return "C";
                }
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
