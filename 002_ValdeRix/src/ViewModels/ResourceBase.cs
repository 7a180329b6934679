/*
 * Tree node and database record in one: each node carries a parent, a ListCollectionView of
 * children over an ObservableCollection, and the Id, Key, Title, Type and CategoryId it is stored
 * under. A node built with lazyLoadChildren starts with the shared placeholder child; the first
 * time IsExpanded becomes true the placeholder is removed and LoadChildren, overridden by
 * subclasses, fills in the real children. Save picks insert, delete or update from the IsNew,
 * IsDeleted and IsDirty flags and writes the serialized node into the Resources row along with its
 * column values.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using System.Windows.Data;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// A node of the stock tree. A node made with lazyLoadChildren holds a placeholder child until
    /// it is first expanded; then LoadChildren fills it. A resource that does not save itself is
    /// stored as a blob in the Resources table of the stock database.
    /// </summary>
    [Serializable]
    public class ResourceBase : ViewModelBase
    {
        /// <summary>
        /// One placeholder shared by every lazy node; IsExpanded finds and removes it by reference.
        /// </summary>
        private static readonly ResourceBase DummyChild = new ResourceBase();

        /// <summary>
        /// Tree links and expansion state are kept out of serialization, so the stored blob holds
        /// the data fields, not the tree.
        /// </summary>
        [NonSerialized]
        private ResourceBase m_Parent;
        [NonSerialized]
        private ListCollectionView m_Children;
        [NonSerialized]
        private bool m_IsExpanded;
        [NonSerialized]
        private bool m_IsSelected;
        private int m_Id;
        private string m_Key;
        private string m_Title;
        private ResourceType m_Type;
        private int m_CategoryId;

        /// <summary>
        /// Used only for DummyChild, which gets no Key and no parent.
        /// </summary>
        private ResourceBase()
        {
        }

        public ResourceBase(ResourceBase _parent, bool lazyLoadChildren)
        {
            m_Parent = _parent;
            // A 32-character hex GUID with the dashes removed; Save uses it to find the Id the
            // database gave a newly inserted row.
            m_Key = Guid.NewGuid().ToString().Replace("-", "").Trim();
            if (lazyLoadChildren)
            {
                // ChildrenSource casts m_Children, so the children view must already exist when
                // this body runs; the placeholder lets the tree show an expander before any child
                // is loaded.
                ChildrenSource.Add(DummyChild);
            }
        }

        #region Tree

        public ResourceBase Parent
        {
            get { return m_Parent; }
            set { m_Parent = value; }
        }

        public ListCollectionView Children
        {
            get { return m_Children; }
        }

        private ObservableCollection<ResourceBase> ChildrenSource
        {
            get { return (ObservableCollection<ResourceBase>)m_Children.SourceCollection; }
        }

        /// <summary>
        /// Expanding the node for the first time loads its children.
        /// </summary>
        public bool IsExpanded
        {
            get { return m_IsExpanded; }
            set
            {
                if (m_IsExpanded != value)
                {
                    m_IsExpanded = value;
                    RaisePropertyChanged("IsExpanded");
                }
                // This test sits outside the change check, so setting true again still loads if
                // the placeholder is there; removing it before LoadChildren means a second
                // expansion, or a set made from inside LoadChildren, does not load twice.
                if (m_IsExpanded && ChildrenSource.Contains(DummyChild))
                {
                    ChildrenSource.Remove(DummyChild);
                    LoadChildren();
                }
            }
        }

        public bool IsSelected
        {
            get { return m_IsSelected; }
            set
            {
                if (m_IsSelected != value)
                {
                    m_IsSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// The base loads nothing, so a lazy node of a class that does not override this is left
        /// empty after its first expansion.
        /// </summary>
        protected virtual void LoadChildren()
        {
        }

        #endregion

        #region Data

        public int Id
        {
            get { return m_Id; }
            set
            {
                if (m_Id != value)
                {
                    m_Id = value;
                    OnPropertyChanged("Id");
                }
            }
        }

        public string Key
        {
            get { return m_Key; }
            set
            {
                if (m_Key != value)
                {
                    m_Key = value;
                    OnPropertyChanged("Key");
                }
            }
        }

        public string Title
        {
            get { return m_Title; }
            set
            {
                if (m_Title != value)
                {
                    m_Title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        public ResourceType Type
        {
            get { return m_Type; }
            set
            {
                if (m_Type != value)
                {
                    m_Type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        public int CategoryId
        {
            get { return m_CategoryId; }
            set
            {
                if (m_CategoryId != value)
                {
                    m_CategoryId = value;
                    OnPropertyChanged("CategoryId");
                }
            }
        }

        #endregion

        /// <summary>
        /// Inserts a new resource, deletes a deleted one and updates a changed one in the Resources
        /// table; the row holds the serialized resource.
        /// </summary>
        public override void Save(bool OnClosing = false)
        {
            try
            {
                OleDbCommand cmd = new OleDbCommand("", App.ResConnection);
                cmd.CommandType = CommandType.Text;
                // Branches are tried in order: new and not deleted inserts, deleted and not new
                // deletes, dirty and not deleted updates; a node that is both new and deleted
                // writes nothing but still has its flags cleared.
                if (IsNew && !IsDeleted)
                {
                    if (!IsValid)
                        throw new LocalHandledException("Dados inválidos para salvamento do recurso.");
                    App.ResConnection.Open();
                    cmd.CommandText = "Insert Into Resources (Type, Title, CategoryId, Data, [Key]) Values (@Type, @Title, @CategoryId, @Data, @Key)";
                    AddDataParameters(cmd);
                    if (cmd.ExecuteNonQuery() == 0)
                        throw new LocalHandledException("Falha na inclusão do recurso.");
                    // The insert wrote the Key, so reading back by Key gives the Id the database
                    // assigned to the row.
                    cmd.CommandText = "Select Id From Resources Where [Key]=@Key";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@Key", Key);
                    Id = (int)cmd.ExecuteScalar();
                }
                else if (IsDeleted && !IsNew)
                {
                    App.ResConnection.Open();
                    cmd.CommandText = "Delete * From Resources Where Id=@Id";
                    cmd.Parameters.AddWithValue("@Id", Id);
                    cmd.ExecuteNonQuery();
                }
                else if (IsDirty && !IsDeleted)
                {
                    if (!IsValid)
                        throw new LocalHandledException("Dados inválidos para salvamento do recurso.");
                    App.ResConnection.Open();
                    cmd.CommandText = "Update Resources Set Type=@Type, Title=@Title, CategoryId=@CategoryId, Data=@Data, [Key]=@Key Where Id=@Id";
                    AddDataParameters(cmd);
                    // @Id goes last because OleDb binds parameters by position, matching the Where
                    // clause that follows the five Set values.
                    cmd.Parameters.AddWithValue("@Id", Id);
                    if (cmd.ExecuteNonQuery() == 0)
                        throw new LocalHandledException("Falha na atualização do recurso.");
                }
                // The flags are reset only when no step above threw.
                MarkNew(false);
                MarkDirty(false);
            }
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
            }
            finally
            {
                // Each branch opens the connection itself, and this closes it whether the command
                // succeeded or not.
                if (App.ResConnection.State == ConnectionState.Open)
                    App.ResConnection.Close();
            }
        }

        /// <summary>
        /// The values of the columns Type, Title, CategoryId, Data and [Key], in that order.
        /// </summary>
        private void AddDataParameters(OleDbCommand cmd)
        {
            // Added in the column order of both the Insert and the Update text, since OleDb
            // ignores the parameter names.
            cmd.Parameters.AddWithValue("@Type", (int)Type);
            cmd.Parameters.AddWithValue("@Title", Title ?? "");
            cmd.Parameters.AddWithValue("@CategoryId", CategoryId);
            // The whole node, subclass fields included, is serialized into Data, while the same
            // values also go into their own columns.
            cmd.Parameters.AddWithValue("@Data", Util.SerializeObject(this));
            cmd.Parameters.AddWithValue("@Key", Key);
        }

        /// <summary>
        /// Creates the children view once, over an ObservableCollection, the type that
        /// ChildrenSource and Dictionary.LoadChildren cast its source to.
        /// </summary>
        protected override void InitializeThis()
        {
            base.InitializeThis();
            if (m_Children == null)
            {
                m_Children = new ListCollectionView(new ObservableCollection<ResourceBase>());
            }
        }
    }
}
