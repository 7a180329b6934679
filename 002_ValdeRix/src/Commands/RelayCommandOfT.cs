using System;
using System.ComponentModel;

namespace ValdeRix.Commands
{
    /// <summary>
    /// RelayCommand whose parameter is converted to T before it reaches the delegates.
    /// </summary>
    public class RelayCommand<T> : RelayCommand
    {
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
            : base(o => execute(Convert(o)), canExecute == null ? (Predicate<object>)null : o => canExecute(Convert(o)))
        {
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
