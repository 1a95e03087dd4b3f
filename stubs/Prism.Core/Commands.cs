// Stand-in for Prism.Core's Prism.Commands.DelegateCommand<T>: runs its action; with ObservesCanExecute
// it can run while the observed bool property is true and raises CanExecuteChanged when it changes.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private Func<bool> _canExecute = () => true;

        /// <summary>
        /// Prism throws for a non-nullable value type T; any T is accepted here.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute();

        public void Execute(object parameter) => _execute(parameter == null ? default : (T)parameter);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        public DelegateCommand<T> ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            _canExecute = canExecuteExpression.Compile();
            // Watches one member level, with its owner read once; Prism follows nested property
            // chains.
            if (canExecuteExpression.Body is MemberExpression member && member.Expression != null
                && Expression.Lambda(member.Expression).Compile().DynamicInvoke() is INotifyPropertyChanged owner)
            {
                owner.PropertyChanged += (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == member.Member.Name) RaiseCanExecuteChanged();
                };
            }
            return this;
        }
    }
}
