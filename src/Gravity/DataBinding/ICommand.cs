/*
 * An action that reports whether it may run now.
 */
namespace Gravity.DataBinding
{
    public interface ICommand
    {
        bool CanExecute();
        void Execute();
    }
}
