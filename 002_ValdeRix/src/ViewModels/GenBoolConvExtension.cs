/*
 * A markup extension that is also a value converter, so XAML can create it inline with two values
 * and have a bound bool pick one of them.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// Used to generate text based on a bool setting.
    /// </summary>
    public class GenBoolConvExtension : MarkupExtension, IValueConverter
    {
        public GenBoolConvExtension()
        {
        }

        public GenBoolConvExtension(object onTrue, object onFalse)
        {
            OnTrue = onTrue;
            OnFalse = onFalse;
        }

        [ConstructorArgument("onTrue")]
        public object OnTrue { get; set; }

        [ConstructorArgument("onFalse")]
        public object OnFalse { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning the instance itself lets the extension be used directly as a binding's
            // Converter.
            return this;
        }

        /// <summary>
        /// OnTrue for a true value, OnFalse for anything else.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed bool passes the type test, so null or the string "true" also gives
            // OnFalse.
            return (value is bool && (bool)value) ? OnTrue : OnFalse;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns true only when the value equals OnTrue; with OnTrue "Yes" and OnFalse "No",
            // any value other than "Yes" converts back to false.
            return Equals(value, OnTrue);
        }
    }
}
