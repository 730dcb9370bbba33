/*
 * Turns a bool binding value into 1 or 0, or into a value taken from the converter parameter. A
 * non-array parameter is returned unchanged for both true and false, while an array supplies
 * element 1 for true and element 0 for false. A value that is not a bool takes the true path, but
 * falls back to element 0 when the array has only one element. ConvertBack ignores the bound value
 * and hands back the parameter, or false when there is none.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.SharedResources
{
    public class BooleanToIntConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                if ((bool)value == true)
                {
                    if (parameter == null)
                        return 1;
                    if (parameter is System.Array)
                    {
                        // True needs at least two elements: {"Off","On"} gives "On", but {"X"}
                        // gives 1, not "X".
                        if ((parameter as System.Array).Length > 1)
                            return (parameter as System.Array).GetValue(1);
                        else
                            return 1;
                    }
                    return parameter;
                }
                else
                {
                    if (parameter == null)
                        return 0;
                    if (parameter is System.Array)
                    {
                        if ((parameter as System.Array).Length > 0)
                            return (parameter as System.Array).GetValue(0);
                        else
                            return 0;
                    }
                    return parameter;
                }
            }
            else
            {
                // Non-bool input, including null, lands here: {"X"} yields "X" here, where a true
                // bool would yield 1.
                if (parameter == null)
                    return 1;
                if (parameter is System.Array)
                {
                    if ((parameter as System.Array).Length > 1)
                        return (parameter as System.Array).GetValue(1);
                    if ((parameter as System.Array).Length > 0)
                        return (parameter as System.Array).GetValue(0);
                    else
                        return 1;
                }
                return parameter;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter == null)
                return false;
            return parameter;
        }
    }
}
