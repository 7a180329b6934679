using System.Collections.ObjectModel;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// An empty collection to build a ListCollectionView over.
    /// </summary>
    public class MyCollectionViewSource<T>
    {
        private readonly ObservableCollection<T> m_Source = new ObservableCollection<T>();

        public ObservableCollection<T> Source
        {
            get { return m_Source; }
        }
    }
}
