/*
 * Executes a command only when it is non-null and CanExecute returns true for the same parameter;
 * otherwise the call does nothing.
 */
using System.Windows.Input;

namespace BaseTools.Core.Utility
{
    public static class CommandHelper
    {
        /// <summary>
        /// Invokes a command with CanExecute checking
        /// </summary>
        public static void InvokeSafe(this ICommand command, object commandParameter = null)
        {
            if (command == null) return;

            if (command.CanExecute(commandParameter))
            {
                command.Execute(commandParameter);
            }
        }
    }
}
