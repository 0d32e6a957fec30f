/*
 * Adapts parameterless synchronous or asynchronous actions, each with an optional can-execute
 * check, to the generic ActionCommand. Each one is wrapped in a lambda that ignores the command
 * parameter.
 */
using System;
using System.Threading.Tasks;

namespace Elvinia.Tickets.ViewModels.Common
{
    /// <summary>
    /// A command whose actions take no parameter.
    /// </summary>
    public class ActionCommand : ActionCommand<object>
    {
        public ActionCommand(Action action) : base(_ => action())
        {
        }

        public ActionCommand(Action action, Func<bool> canExecute) : base(_ => action(), _ => canExecute())
        {
        }

        public ActionCommand(Func<Task> asyncAction) : base(_ => asyncAction())
        {
        }

        public ActionCommand(Func<Task> asyncAction, Func<bool> canExecute) : base(_ => asyncAction(), _ => canExecute())
        {
        }
    }
}
