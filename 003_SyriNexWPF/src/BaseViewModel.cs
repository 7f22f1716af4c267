/*
 * Derived models call OnPropertyChanged with a property name after a change; subscribers receive
 * this object as sender.
 */
using System.Windows;
using System.ComponentModel;

namespace SyriNex.WPF {
    public class BaseViewModel : DependencyObject, INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string propertyName) {
            // A local copy keeps the null check and the call on the same delegate.
            PropertyChangedEventHandler eh = PropertyChanged;
            if (eh != null) {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                eh(this, e);
            }
        }
    }
}
