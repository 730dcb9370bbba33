/*
 * Formats a DateTime for display relative to the local current date, using German day words for
 * today, yesterday and tomorrow, and parses edited text back into a DateTime.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.SharedResources
{
    class DateTimeToStringConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            if (o == null)
                return null;
            if (o is DateTime)
            {
                DateTime dt = DateTime.Now;
                // Only the date parts are compared: with now on the 5th, a value on the 4th at
                // 23:10 gives "gestern 23:10:00".
                if (((DateTime)o).Date == dt.Date) 
                    return "heute " + ((DateTime)o).ToString("HH:mm:ss");
                else if (((DateTime)o).Date == dt.Date.AddDays(-1))
                    return "gestern " + ((DateTime)o).ToString("HH:mm:ss");
                else if (((DateTime)o).Date == dt.Date.AddDays(+1))
                    return "morgen " + ((DateTime)o).ToString("HH:mm:ss");
                else
                    return ((DateTime)o).ToString("dd.MM.yyyy HH:mm:ss");
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime temp;
            // TryParse uses the current culture, not the culture argument; unparsable or null text
            // yields null.
            if (DateTime.TryParse((string)value, out temp) == false)
                return null;
            return temp;
        }
    }

}
