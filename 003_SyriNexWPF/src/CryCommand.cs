/*
 * The library's ICommand: Execute hands its parameter to the action, CanExecute asks the
 * predicate (the command parameter is not passed to it).
 */
using System.Windows.Input;

namespace SyriNex.WPF
{
    public class CryCommand : ICommand
    {
        private readonly Action<object> m_xExecute;
        private readonly Func<bool> m_xCanExecute;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public CryCommand(Action<object> xExecute, Func<bool> xCanExecute)
        {
            m_xExecute = xExecute;
            m_xCanExecute = xCanExecute;
        }

        public bool CanExecute(object parameter)
        {
            return m_xCanExecute?.Invoke() ?? true;
        }

        public void Execute(object parameter)
        {
            m_xExecute(parameter);
        }
    }
}
