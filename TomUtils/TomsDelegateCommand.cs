using System;
using System.Windows.Input;

namespace TomUtils
{
    /// <summary>
    /// A bindable command over two delegates; WPF asks canExecute again whenever the
    /// CommandManager suggests a requery.
    /// </summary>
    public class TomsDelegateCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public TomsDelegateCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute();
        }

        public void Execute(object parameter)
        {
            execute();
        }
    }
}
