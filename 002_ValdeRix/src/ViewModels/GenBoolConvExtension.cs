using System;
using System.Windows.Markup;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// Used to generate text based on a bool setting.
    /// </summary>
    public class GenBoolConvExtension : MarkupExtension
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

        /// <summary>
        /// Returns the extension itself instead of a value, so the binding code can read OnTrue and
        /// OnFalse and pick one from the bool setting.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
