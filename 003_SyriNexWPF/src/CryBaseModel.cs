/*
 * Base of the library's models: a DependencyObject that tells bindings of its plain properties
 * through INotifyPropertyChanged. SetProperty stores a new value and raises PropertyChanged only
 * when the value differs.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace SyriNex.WPF
{
    public class CryBaseModel : DependencyObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T xField, T xValue, [CallerMemberName] string sMember = "")
        {
            if (EqualityComparer<T>.Default.Equals(xField, xValue))
                return false;

            xField = xValue;
            Changed(sMember);
            return true;
        }

        protected void Changed([CallerMemberName] string sMember = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(sMember));
        }
    }
}
