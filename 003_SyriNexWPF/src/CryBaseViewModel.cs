/*
 * Base class that raises PropertyChanged only on the application's UI thread.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.ComponentModel;
using System.Runtime;
using System.ComponentModel.DataAnnotations;
using System.Security.AccessControl;

namespace SyriNex.WPF
{
    public class CryBaseViewModel : DependencyObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void Changed([CallerMemberName] string member = "")
        {
           // Off the UI thread, the call re-queues itself on the dispatcher at Send priority and
           // returns at once; listeners get the notice later, on the UI thread.
           if (!Application.Current.Dispatcher.CheckAccess())
           {
               Application.Current.Dispatcher.BeginInvoke(() => Changed(member), System.Windows.Threading.DispatcherPriority.Send);
               return;
           }

           PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(member));
        }
    }
}
