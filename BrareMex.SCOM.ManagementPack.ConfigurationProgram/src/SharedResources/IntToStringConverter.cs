/*
 * Shows any value as text through ToString, with null shown as "0", and turns edited text back
 * into an int.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.SharedResources
{
    class IntToStringConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            if (o == null)
                return "0";
            return o.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int temp;
            // For example, "12" gives 12, while "abc", empty text, null or a number outside the
            // int range gives 0.
            if (value != null && int.TryParse(value.ToString(), out temp))
                return temp;
            return 0;
        }
    }

}
