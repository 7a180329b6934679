using System;
using System.ComponentModel;
using System.Windows.Input;

namespace ValdeRix.Commands
{
    /// <summary>
    /// RelayCommand whose parameter is converted to T before it reaches the delegates.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> m_Execute;
        private readonly Predicate<T> m_CanExecute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            m_Execute = execute;
            m_CanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return m_CanExecute == null || m_CanExecute(Convert(parameter));
        }

        public void Execute(object parameter)
        {
            m_Execute(Convert(parameter));
        }

        /// <summary>
        /// A CommandParameter written in XAML arrives as a string, e.g. "Yes" for an enum T.
        /// </summary>
        private static T Convert(object parameter)
        {
            if (parameter == null)
            {
                return default(T);
            }
            if (parameter is T)
            {
                return (T)parameter;
            }
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(parameter);
        }
    }
}
