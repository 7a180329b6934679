namespace ValdeRix.ViewModels
{
    /// <summary>
    /// A validation rule of a view model property; Description says what is wrong when it breaks.
    /// </summary>
    public abstract class Rule
    {
        private readonly string m_PropertyName;
        private readonly string m_Description;

        protected Rule(string propertyName, string brokenDescription)
        {
            m_PropertyName = propertyName;
            m_Description = brokenDescription;
        }

        public string PropertyName
        {
            get { return m_PropertyName; }
        }

        public string Description
        {
            get { return m_Description; }
        }

        public abstract bool ValidateRule(ViewModelBase domainObject);
    }
}
