/*
 * Wraps delegates as an ICommand.
 */
using System;

namespace Gravity.DataBinding
{
    public class RelayCommand : ICommand
    {
        private readonly Action execute;
        /// <summary>
        /// Null means there is no guard.
        /// </summary>
        private readonly Func<bool> canExecute;

        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute()
        {
            // With no predicate, the command can always run.
            return canExecute == null || canExecute();
        }

        public void Execute()
        {
            // Runs the action without consulting CanExecute.
            execute();
        }
    }
}
