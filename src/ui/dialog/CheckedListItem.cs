/*
 * Pairs any item with a checked flag for data binding. Setting Item or IsChecked raises
 * PropertyChanged with that property's name, so a bound check box or item display refreshes.
 */
using System.ComponentModel;

namespace CytoDetectViewer.ui.dialog
{
    public class CheckedListItem<T> : INotifyPropertyChanged
    {
        private bool isChecked;
        private T item;

        public event PropertyChangedEventHandler PropertyChanged;

        public CheckedListItem()
        {
        }

        /// <summary>
        /// Sets the fields directly, so no change events fire during construction.
        /// </summary>
        public CheckedListItem(T item, bool isChecked = false)
        {
            this.item = item;
            this.isChecked = isChecked;
        }

        public T Item
        {
            get { return item; }
            set
            {
                item = value;
                // The event is raised on every set, even when the value is unchanged.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Item"));
            }
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }
    }
}
