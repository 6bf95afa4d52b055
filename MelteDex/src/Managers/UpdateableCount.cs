using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MelteDex.Managers
{
    /// <summary>
    /// The number of items in a collection, announced as "Count" each time the collection changes.
    /// </summary>
    public class UpdateableCount<T> : INotifyPropertyChanged
    {
        private readonly ObservableCollection<T> m_Items;

        public UpdateableCount(ObservableCollection<T> items)
        {
            m_Items = items;
            m_Items.CollectionChanged += (s, e) =>
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Count"));
            };
        }

        public int Count
        {
            get { return m_Items.Count; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
