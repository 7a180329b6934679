/*
 * Holds one immutable error: the data item and property it belongs to, and its message.
 * ViewModelBase replaces an earlier error with the same item and property pair.
 */
namespace ValdeRix.ViewModels
{
    /// <summary>
    /// A conversion error a view found in one of its bindings.
    /// </summary>
    public class UIValidationError
    {
        /// <summary>
        /// Together with m_PropertyName, this names the error's slot in the view model's list.
        /// </summary>
        private readonly string m_DataItemName;
        private readonly string m_PropertyName;
        private readonly string m_ErrorMessage;

        public UIValidationError(string dataItemName, string propertyName, string errorMessage)
        {
            m_DataItemName = dataItemName;
            m_PropertyName = propertyName;
            m_ErrorMessage = errorMessage;
        }

        public string DataItemName
        {
            get { return m_DataItemName; }
        }

        public string PropertyName
        {
            get { return m_PropertyName; }
        }

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
        }
    }
}
