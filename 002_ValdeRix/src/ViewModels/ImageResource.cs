/*
 * Two resource nodes for images. ImageResource holds a picture's bytes and decodes a bitmap from
 * them on demand, dropping the cached bitmap whenever the bytes change. ImageResources is the
 * image branch of the resource tree. Its LoadChildren fills Children with one Category for each
 * category that has Image-type resources, then watches the children so later edits mark this node
 * as changed.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Media.Imaging;

namespace ValdeRix.ViewModels
{
    [Serializable()]
    public class ImageResource : ResourceBase
    {
        /// <summary>
        /// The serialized image state; source is a NonSerialized cache derived from it.
        /// </summary>
        private byte[] imageData;

        [NonSerialized]
        private BitmapImage source;

        public ImageResource(ResourceBase _parent, bool lazyLoadChildren)
            : base(_parent, lazyLoadChildren)
        {
            this.MyInitializeThis();
        }

        public byte[] ImageData
        {
            get
            {
                return this.imageData;
            }
            set
            {
                if (value != this.imageData)
                {
                    this.imageData = value;
                    OnPropertyChanged("ImageData");
                    // Clearing the cache raises a Source change, and the next read decodes the new
                    // bytes.
                    this.Source = null;
                }
            }
        }

        public BitmapImage Source
        {
            get
            {
                // Decodes only when no bitmap is cached and ImageData is set. With ImageData null
                // it returns the cached bitmap, or null.
                if (this.source == null && this.ImageData != null)
                {
                    this.source = Util.GetBitmapImageFromBytes(this.ImageData, 200);
                }
                return this.source;
            }
            set
            {
                if (this.source != value)
                {
                    this.source = value;
                    OnPropertyChanged("Source");
                }
            }
        }

        public void LoadImageFromFile(string FileName)
        {
            this.ImageData = Util.GetFileBytes(FileName);
        }

        /// <summary>
        /// Rejects files longer than Int32.MaxValue bytes. It then builds a bitmap from the file
        /// path, decoded to Width pixels wide, and assigns it to Source directly; ImageData is left
        /// unchanged.
        /// </summary>
        public void LoadImage(string FileName, int Width)
        {
            FileStream fileStream = new FileStream(FileName, FileMode.Open);
            if (fileStream.Length > Int32.MaxValue)
            {
                fileStream.Close();
                throw new LocalHandledException("Imagem muito grande.");
            }
            byte[] buffer = new byte[fileStream.Length];
            int read = fileStream.Read(buffer, 0, (int)fileStream.Length);
            fileStream.Close();

            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.UriSource = new Uri(FileName);
            bitmapImage.BeginInit();
            bitmapImage.DecodePixelWidth = Width;
            bitmapImage.EndInit();
            this.Source = bitmapImage;
        }

        [OnDeserialized]
        void OnDesserialized(StreamingContext context)
        {
            // this has to be added here as these are not serialized
            MyInitializeThis();
        }

        /// <summary>
        /// Runs from the constructor and after deserialization, so Type is Image in both cases.
        /// </summary>
        private void MyInitializeThis()
        {
            this.Type = ResourceType.Image;
        }
    }

    [Serializable()]
    public class ImageResources : ResourceBase
    {
        public ImageResources(ResourceBase _parent, bool lazyLoadChildren)
            : base(_parent, lazyLoadChildren)
        {
            this.MyInitializeThis();
        }

        [OnDeserialized]
        void OnDesserialized(StreamingContext context)
        {
            // this has to be added here as these are not serialized
            MyInitializeThis();
        }

        private void MyInitializeThis()
        {
            this.Type = ResourceType.Image;
        }

        /// <summary>
        /// Rebuilds the children from the database on every call. Handlers are attached and sorting
        /// set only after the list is filled, so adding the loaded categories does not call
        /// MarkChildChanged.
        /// </summary>
        protected override void LoadChildren()
        {
            System.Data.OleDb.OleDbDataReader reader = null;
            try
            {
                using (new WpfHourGlass())
                {
                    // A reload first drops the handlers and sort of the previous load.
                    ((ObservableCollection<ResourceBase>)this.Children.SourceCollection).CollectionChanged -= OnCollectionViewChanged;
                    this.Children.CurrentChanged -= new EventHandler(OnCurrentChanged);
                    this.Children.SortDescriptions.Clear();
                    ((ObservableCollection<ResourceBase>)this.Children.SourceCollection).Clear();
                    App.ResConnection.Open();
                    // DISTINCT lists each category once even when it holds many resources. Only
                    // resources whose Type equals this node's Type count.
                    reader = Util.GetResDataReader("Select Distinct C.Id, C.Category From ResourceCategory As C Inner Join Resources As R ON (C.Id = R.CategoryId And R.Type = " + ((int)this.Type).ToString() + ")  Order by C.Category", null);
                    while (reader.Read())
                    {
                        Category category = new Category(this, true);
                        category.Id = reader.GetInt32(0);
                        category.CategoryName = reader.GetString(1);
                        category.Parent = this;
                        // Loaded categories are marked clean and not new, so they are not treated
                        // as pending edits.
                        category.MarkDirty(false);
                        category.MarkNew(false);
                        ((ObservableCollection<ResourceBase>)this.Children.SourceCollection).Add(category);
                    }
                    reader.Close();
                    App.ResConnection.Close();
                    ((ObservableCollection<ResourceBase>)this.Children.SourceCollection).CollectionChanged += OnCollectionViewChanged;
                    this.Children.CurrentChanged += new EventHandler(OnCurrentChanged);
                    this.Children.SortDescriptions.Add(new System.ComponentModel.SortDescription("CategoryName", System.ComponentModel.ListSortDirection.Ascending));
                    // Raised so that views pick up the refilled Children.
                    this.OnPropertyChanged("Children");
                }
            }
            catch (Exception err)
            {
                Util.ThrowProcError(err, System.Reflection.MethodInfo.GetCurrentMethod());
            }
            finally
            {
                // If the load failed partway, this closes whatever reader or connection is still
                // open.
                if (reader != null && reader.IsClosed == false) reader.Close();
                if (App.ResConnection.State == System.Data.ConnectionState.Open)
                {
                    App.ResConnection.Close();
                }
            }
        }

        void OnCollectionViewChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any add or remove after loading marks this node as having a changed child.
            this.MarkChildChanged(true);
        }

        void OnCurrentChanged(object sender, System.EventArgs e)
        {
            // Makes WPF re-evaluate command CanExecute states when the current category changes.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }
}
