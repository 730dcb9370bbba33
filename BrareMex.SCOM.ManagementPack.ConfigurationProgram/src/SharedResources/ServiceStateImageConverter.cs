/*
 * Maps the integer service state code set by ServiceViewModel.QueryService to an image resource
 * path. Codes 2 and 3 share the stopped image, and 0 or any other int shows the not-installed
 * image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.SharedResources
{
    class ServiceStateImageConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null yields no image, while a value that is not an int shows the not-installed
            // image.
            if (o == null)
                return null;
            if (o is int)
            {
                switch ((int)o)
                {
                    case 1: return "/SharedResources/images/servicerunning.png";
                    case 2: return "/SharedResources/images/servicestop.png";
                    case 3: return "/SharedResources/images/servicestop.png";
                    default: return "/SharedResources/images/servicenotinstalled.png";
                }
            }
            return "/SharedResources/images/servicenotinstalled.png";
        }

        /// <summary>
        /// One-way only: the path never converts back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

}
