/*
 * Extends the standard property-change event arguments with a SourceProperty flag, fixed at
 * construction and false by default, that handlers can read alongside the property name.
 */
using System.ComponentModel;


namespace ValdeRix.ViewModels
{
    public class ExPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        #region "Constructor"
        public ExPropertyChangedEventArgs(string propertyName, bool sourceProperty = false)
            : base(propertyName)
        {
            this.SourceProperty = sourceProperty;
        }
        #endregion
        #region "Properties"
        #region "SourceProperty"

        public bool SourceProperty { get; private set; }

        #endregion
        #endregion
    }
}
