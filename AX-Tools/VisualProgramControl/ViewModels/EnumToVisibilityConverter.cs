/*
 * Converts an enum value to Visible when it equals the enum member named by the converter
 * parameter, and to Hidden otherwise; conversion works in one direction only.
 */
using Microsoft.Xaml.Behaviors.Media;
using System;
using System.Windows;
using System.Windows.Data;

namespace VisualProgramControl.ViewModels
{
    /// <summary>
    /// Enumの値によって表示,非表示を切り替えるための変換クラス
    /// </summary>
    public class EnumToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var targetValue = parameter as string;
            if (targetValue == null)
            {
                return Visibility.Hidden;
            }
            // Undefined values, such as an integer cast outside the members, give Hidden. The
            // parameter is parsed with the value's own enum type, so "MODE1" against
            // DisplayMode.MODE1 gives Visible, and Enum.Parse throws on a name that isn't a
            // member.
            if(!Enum.IsDefined(value.GetType(), value))
            {
                return Visibility.Hidden;
            }

            var actualEnumValue = Enum.Parse(value.GetType(), targetValue);
            return actualEnumValue.Equals(value) ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
