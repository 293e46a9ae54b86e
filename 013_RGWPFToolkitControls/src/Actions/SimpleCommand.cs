using System;
using System.Windows.Input;

namespace RG.WPF.Toolkit.Actions
{
    /// <summary>
    /// 简单命令：执行委托，可选的判断委托决定能否执行
    /// </summary>
    public class SimpleCommand : ICommand
    {
        private readonly Predicate<object> canExecute;
        private readonly Action<object> execute;

        /// <summary>
        /// A null canExecute means the command can always run.
        /// </summary>
        public SimpleCommand(Predicate<object> canExecute, Action<object> execute)
        {
            this.canExecute = canExecute;
            this.execute = execute;
        }

        /// <summary>
        /// Re-queried by WPF whenever it re-evaluates commands.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        /// <summary>
        /// Does nothing when CanExecute is false, as a bound control would.
        /// </summary>
        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                execute?.Invoke(parameter);
            }
        }
    }

    /// <summary>
    /// 带类型参数的简单命令；参数不是 T 时按 T 的默认值传入
    /// </summary>
    public class SimpleCommand<T> : SimpleCommand
    {
        public SimpleCommand(Action<T> execute, Predicate<T> canExecute = null)
            : base(canExecute == null ? (Predicate<object>)null : p => canExecute(p is T t ? t : default(T)),
                   p => execute(p is T t ? t : default(T)))
        {
        }
    }
}
