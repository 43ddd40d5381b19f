/*
 * One-way converter that yields true when the value's text parses as an int no greater than 90,
 * and false otherwise: 90 gives true, while 91 or "abc" gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace VisualProgramControl.ViewModels
{
    /// <summary>
    /// intをboolに返すConverter
    /// </summary>
    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // There is no lower bound, so negative numbers also give true.
            if (int.TryParse(value.ToString(), out int result) && result <= 90)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
