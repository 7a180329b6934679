using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ValdeRix.Interactions;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// Base of the view models: change notification, the new/dirty/deleted/child-changed flags,
    /// validation rules, an edit snapshot, deep cloning and the requests a view model makes to its
    /// view. Derived objects are stored as BinaryFormatter blobs, so everything that cannot be
    /// serialized is marked NonSerialized and rebuilt by InitializeThis.
    /// </summary>
    [Serializable]
    public class ViewModelBase : INotifyPropertyChanged, IDataErrorInfo
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool isNew = true;
        private bool isDirty;
        private bool isDeleted;
        private bool isChildChanged;
        [NonSerialized]
        private bool m_InEdition;
        [NonSerialized]
        private byte[] m_EditSnapshot;
        private ModalityType m_Modality;

        [NonSerialized]
        private object m_Model;
        [NonSerialized]
        private List<Rule> m_Rules;
        [NonSerialized]
        private List<UIValidationError> m_UIValidationErrors;
        [NonSerialized]
        private GenericInteractionRequestObj m_CloseNotification;
        [NonSerialized]
        private GenericInteractionRequestObj m_GenericInteractionNotification;
        [NonSerialized]
        private bool m_CanSetRulesNotFirstRun;

        public ViewModelBase()
        {
            InitializeThis();
        }

        #region Change notification

        /// <summary>
        /// Marks the object dirty and announces the change.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            MarkDirty(true);
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Announces every public property, as the handlers expect: the changed one with
        /// SourceProperty true, the others with false so that bindings of derived values refresh.
        /// The dirty flag is left as it is.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null)
            {
                return;
            }
            handler(this, new ExPropertyChangedEventArgs(propertyName, true));
            foreach (PropertyInfo pi in GetType().GetProperties())
            {
                if (pi.Name != propertyName && pi.GetIndexParameters().Length == 0)
                {
                    handler(this, new ExPropertyChangedEventArgs(pi.Name, false));
                }
            }
        }

        #endregion

        #region State flags

        public bool IsNew
        {
            get { return isNew; }
        }

        public bool IsDirty
        {
            get { return isDirty; }
        }

        public bool IsDeleted
        {
            get { return isDeleted; }
        }

        public bool IsChildChanged
        {
            get { return isChildChanged; }
        }

        public void MarkNew(bool value)
        {
            isNew = value;
        }

        public void MarkDirty(bool value)
        {
            isDirty = value;
        }

        /// <summary>
        /// A later Save deletes the object's row.
        /// </summary>
        public void MarkDeleted(bool value)
        {
            isDeleted = value;
        }

        public void MarkChildChanged(bool value)
        {
            isChildChanged = value;
        }

        #endregion

        #region Rules

        protected virtual List<Rule> CreateRules()
        {
            return new List<Rule>();
        }

        private List<Rule> Rules
        {
            get
            {
                if (m_Rules == null)
                {
                    m_Rules = CreateRules() ?? new List<Rule>();
                }
                return m_Rules;
            }
        }

        private List<UIValidationError> UIValidationErrors
        {
            get
            {
                if (m_UIValidationErrors == null)
                {
                    m_UIValidationErrors = new List<UIValidationError>();
                }
                return m_UIValidationErrors;
            }
        }

        /// <summary>
        /// True when every rule holds and the views report no conversion error.
        /// </summary>
        public bool IsValid
        {
            get
            {
                foreach (Rule rule in Rules)
                {
                    if (!rule.ValidateRule(this))
                    {
                        return false;
                    }
                }
                return UIValidationErrors.Count == 0;
            }
        }

        public void AddUIValidationError(UIValidationError error)
        {
            RemoveUIValidationError(error.DataItemName, error.PropertyName);
            UIValidationErrors.Add(error);
        }

        public void RemoveUIValidationError(string dataItemName, string propertyName)
        {
            UIValidationErrors.RemoveAll(e => e.DataItemName == dataItemName && e.PropertyName == propertyName);
        }

        public bool CanSetRulesNotFirstRun
        {
            get { return m_CanSetRulesNotFirstRun; }
            set { m_CanSetRulesNotFirstRun = value; }
        }

        /// <summary>
        /// The descriptions of the broken rules and of the views' conversion errors, one a line.
        /// </summary>
        public string Error
        {
            get
            {
                IEnumerable<string> broken = Rules.Where(r => !r.ValidateRule(this)).Select(r => r.Description);
                return string.Join(Environment.NewLine, broken.Concat(UIValidationErrors.Select(e => e.ErrorMessage)).ToArray());
            }
        }

        public string this[string propertyName]
        {
            get
            {
                return string.Join(Environment.NewLine, Rules.Where(r => r.PropertyName == propertyName && !r.ValidateRule(this)).Select(r => r.Description).ToArray());
            }
        }

        public string GetPropertyFriendlyName(string propertyName)
        {
            string name = propertyName.Substring(propertyName.LastIndexOf('.') + 1);
            PropertyInfo pi = GetType().GetProperty(name);
            if (pi != null)
            {
                FriendlyNameAttribute attr = (FriendlyNameAttribute)Attribute.GetCustomAttribute(pi, typeof(FriendlyNameAttribute));
                if (attr != null)
                {
                    return attr.Name;
                }
            }
            return name;
        }

        #endregion

        #region Edition

        public bool InEdition
        {
            get { return m_InEdition; }
            private set
            {
                if (m_InEdition != value)
                {
                    m_InEdition = value;
                    RaisePropertyChanged("InEdition");
                }
            }
        }

        /// <summary>
        /// Takes a serialized snapshot of the object's fields.
        /// </summary>
        public virtual void BeginEdit()
        {
            m_EditSnapshot = null;
            m_EditSnapshot = Serialize(this);
            InEdition = true;
        }

        /// <summary>
        /// Puts back the fields the snapshot holds; what is not serialized stays as it is.
        /// </summary>
        public virtual void CancelEdit()
        {
            if (m_EditSnapshot != null)
            {
                object snapshot = Deserialize(m_EditSnapshot);
                for (Type t = GetType(); t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!fi.IsNotSerialized)
                        {
                            fi.SetValue(this, fi.GetValue(snapshot));
                        }
                    }
                }
                m_EditSnapshot = null;
            }
            InEdition = false;
        }

        public virtual void ApplyEdit()
        {
            m_EditSnapshot = null;
            InEdition = false;
        }

        public T Clone<T>()
        {
            return (T)Deserialize(Serialize(this));
        }

        private static byte[] Serialize(object o)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, o);
                return ms.ToArray();
            }
        }

        private static object Deserialize(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                return new BinaryFormatter().Deserialize(ms);
            }
        }

        #endregion

        #region Persistence

        public virtual void Save(bool OnClosing = false)
        {
        }

        public virtual void Save(OleDbTransaction trs, bool OnClosing = false)
        {
        }

        #endregion

        #region Requests to the view

        /// <summary>
        /// Raised to ask the window that shows this view model to close.
        /// </summary>
        public GenericInteractionRequestObj CloseNotification
        {
            get
            {
                if (m_CloseNotification == null)
                {
                    m_CloseNotification = new GenericInteractionRequestObj();
                }
                return m_CloseNotification;
            }
        }

        /// <summary>
        /// Raised to ask the view to show a dialog.
        /// </summary>
        public GenericInteractionRequestObj GenericInteractionNotification
        {
            get
            {
                if (m_GenericInteractionNotification == null)
                {
                    m_GenericInteractionNotification = new GenericInteractionRequestObj();
                }
                return m_GenericInteractionNotification;
            }
        }

        /// <summary>
        /// What the dialog that shows this view model hands back to its caller.
        /// </summary>
        public object Model
        {
            get { return m_Model; }
            set { m_Model = value; }
        }

        public ModalityType Modality
        {
            get { return m_Modality; }
            set { m_Modality = value; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Rebuilds what is not serialized; it runs at construction and after deserialization.
        /// </summary>
        protected virtual void InitializeThis()
        {
            m_Rules = null;
        }

        [OnDeserialized]
        private void OnDeserializedBase(StreamingContext context)
        {
            InitializeThis();
        }

        #endregion
    }
}
