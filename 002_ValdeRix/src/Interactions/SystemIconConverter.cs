/*
 * Converts the MessageBoxImage given as ConverterParameter into a WPF BitmapSource of the matching
 * System.Drawing system icon. The bound value itself is ignored.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ValdeRix.Interactions
{
    /// <summary>
    /// Gives the system icon of the MessageBoxImage passed as parameter as an ImageSource.
    /// </summary>
    public class SystemIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Icon icon;
            // A parameter that is not a MessageBoxImage counts as None. Hand and Stop share
            // Error's value, Exclamation shares Warning's and Asterisk shares Information's, so
            // they map to the same icons. None and any other value return null, and no image is
            // shown.
            switch (parameter is MessageBoxImage ? (MessageBoxImage)parameter : MessageBoxImage.None)
            {
                case MessageBoxImage.Question:
                    icon = SystemIcons.Question;
                    break;
                case MessageBoxImage.Error:
                    icon = SystemIcons.Error;
                    break;
                case MessageBoxImage.Warning:
                    icon = SystemIcons.Warning;
                    break;
                case MessageBoxImage.Information:
                    icon = SystemIcons.Information;
                    break;
                default:
                    return null;
            }
            // Int32Rect.Empty takes the whole icon, at the icon's own size.
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one-way only.
            throw new NotSupportedException();
        }
    }
}
