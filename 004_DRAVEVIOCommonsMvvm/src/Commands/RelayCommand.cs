/*
 * Wraps an action and a predicate as a WPF ICommand whose action runs synchronously on the calling
 * thread. Only the constructor that takes parameter-aware delegates stores state. The other
 * constructors adapt parameterless delegates or supply a predicate that always allows execution.
 * Every constructor path rejects null delegates with ArgumentNullException.
 */
using System;
using System.Windows.Input;

namespace DRAVEVIO.Commons.Mvvm.Commands
{
    public sealed class RelayCommand : ICommand
    {
        #region Constructor Method(s)

        public RelayCommand( Action executionAction ) : this( executionAction, () => true ) {}

        public RelayCommand( Action<Object> executionAction ) : this( executionAction, o => true ) {}

        public RelayCommand(Action executionAction, Func<Boolean> executionPredicate) : 
            this( o => executionAction.Invoke(),
                  o => executionPredicate.Invoke() ) { 
            if( executionAction == null ) { throw new ArgumentNullException( "executionAction" ); }
            if (executionPredicate == null) { throw new ArgumentNullException("executionPredicate"); }
        }

        public RelayCommand( Action<Object> executionAction, Func<Object,Boolean> executionPredicate ) {
            #region Pre-Condition(s)

            if (executionAction == null) { throw new ArgumentNullException("executionAction"); }
            if (executionPredicate == null) { throw new ArgumentNullException("executionPredicate"); }

            #endregion

            #region Instantiate Class-Scoped Variable(s)

            this.executionAction = executionAction;
            this.executionPredicate = executionPredicate;

            #endregion
        }
        #endregion

        #region Private Field(s)

        private readonly Action<Object> executionAction;
        private readonly Func<Object,Boolean> executionPredicate;

        #endregion

        #region Public Event(s)

        /// <summary>
        /// Handlers attach to CommandManager.RequerySuggested, so CanExecute is queried again
        /// whenever WPF suggests it, not when the predicate's inputs change.
        /// </summary>
        public event EventHandler CanExecuteChanged
        { add { CommandManager.RequerySuggested += value; }
          remove { CommandManager.RequerySuggested -= value; } }

        #endregion

        #region Public Method(s)

        public Boolean CanExecute(Object parameter) {
            // The parameter is passed through unchanged, so a null command parameter reaches the
            // predicate as null.
            return executionPredicate.Invoke( parameter );
        }

        public void Execute(Object parameter) {
            executionAction.Invoke( parameter );
        }

        #endregion
    }
}
