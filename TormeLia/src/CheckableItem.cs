using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace TormeLia
{
    public class CheckableItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public ObservableCollection<CheckableItem> Children { get; set; }

        public object Tag { get; set; }


        public ToolTip ToolTip 
        { get { return _tooltip; } 
            set { _tooltip = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ToolTip")); } 
        }

        /// <summary>
        /// Note: The child is still Enabled if the parent is false. This is because the Choice Set labels are child items and must remain enabled
        /// while the Choice Set collection is disabled if the Choice Set Button is not pushed.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsEnabled"));
            }
        }

        private bool _isChecked;
        private bool _isEnabled;
        private string _value;
        private ToolTip _tooltip;
        private SolidColorBrush _foreground;


        public bool IsChecked
        {
            get { return _isChecked; }
            // Raises IsChecked on every set, even when the value has not changed.
            set 
            { _isChecked = value;
                // Cascades through the whole subtree, because each child's setter repeats this
                // loop. Parents are never updated from their children, and a null Children list is
                // skipped.
                if (Children != null) { foreach (CheckableItem children in Children) { children.IsChecked = value; } }
                if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }

        public SolidColorBrush Foreground
        {
            get { return _foreground; }
            set
            {
                _foreground = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Foreground"));
            }
        }


        public string Value
        {
            get
            {
                // Never returns null; a null value reads back as "".
                if (_value == null) return "";
                else return _value;
            }
            // Raises no change notification, so a bound view won't see updates.
            set { _value = value; }
        }
    }
}
