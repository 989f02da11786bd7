/*
 * Runs a command's action on a BackgroundWorker so the caller is not blocked, and reports
 * CanExecute as false while a run is in progress. Execute sets IsExecuting, raises
 * ExecutionStarted and starts the worker. The completion handler clears the flag, asks WPF to
 * requery CanExecute, then raises ExecutionEnded. IsExecuting is the only state the two share, so
 * CanExecute stays false from Execute until OnRunWorkerCompleted runs.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.ExceptionServices;

namespace DRAVEVIO.Commons.Mvvm.Commands
{
	public sealed class AsyncRelayCommand : ICommand
	{
		#region Constructor Method(s)

		public AsyncRelayCommand(Action executionAction) : this(executionAction, () => true) {}

		public AsyncRelayCommand(Action<Object> executionAction) : this(executionAction, o => true) {}

		/// <summary>
		/// Parameterless delegates are wrapped in lambdas that ignore the command parameter. The
		/// null checks in this body test the original arguments, so a null still throws
		/// ArgumentNullException.
		/// </summary>
		public AsyncRelayCommand(Action executionAction, Func<Boolean> executionPredicate) :
			this(o => executionAction.Invoke(),
				 o => executionPredicate.Invoke()) {
			if (executionAction == null) { throw new ArgumentNullException("executionAction"); }
			if (executionPredicate == null) { throw new ArgumentNullException("executionPredicate"); }
		}

		public AsyncRelayCommand(Action<Object> executionAction, Func<Object, Boolean> executionPredicate) {
			#region Pre-Condition(s)

			if (executionAction == null) { throw new ArgumentNullException("executionAction"); }
			if (executionPredicate == null) { throw new ArgumentNullException("executionPredicate"); }

			#endregion

			#region Instantiate Class-Scoped Variable(s)

			this.executionAction = executionAction;
			this.executionPredicate = executionPredicate;
			IsExecuting = false;

			#endregion
		}
		#endregion

		#region Private Field(s)

		private readonly Action<Object> executionAction;
		private readonly Func<Object, Boolean> executionPredicate;

		#endregion

		#region Public Event(s)

		public event EventHandler ExecutionStarted;

		public event EventHandler ExecutionEnded;

		/// <summary>
		/// Subscriptions go to CommandManager.RequerySuggested, so WPF decides when CanExecute is
		/// queried again; the command asks for that when its worker completes.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{ add { CommandManager.RequerySuggested += value; }
		  remove { CommandManager.RequerySuggested -= value; } }

		#endregion

		#region Public Method(s)

		public Boolean IsExecuting { get; private set; }

		public Boolean CanExecute(Object parameter) {
			// Example: with a predicate that returns true, this yields false from the moment
			// Execute runs until OnRunWorkerCompleted clears IsExecuting.
			return executionPredicate.Invoke(parameter) && !IsExecuting;
		}

		public void Execute(Object parameter) {
			IsExecuting = true;
			EventHandler started = ExecutionStarted;
			if (started != null) { started(this, EventArgs.Empty); }

			BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = false,
															 WorkerSupportsCancellation = false };
			// The parameter is captured by the lambda, and the action runs on a thread-pool thread
			// rather than on the thread that called Execute.
			worker.DoWork += new DoWorkEventHandler( (sender, e) => executionAction.Invoke(parameter));
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnRunWorkerCompleted);
			worker.RunWorkerAsync();
		}

		private void OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			IsExecuting = false;
			// Without this call, WPF could keep showing the command as disabled until some other
			// input made it query CanExecute again.
			CommandManager.InvalidateRequerySuggested();
			EventHandler ended = ExecutionEnded;
			// The worker's completion data is passed as the event args, so a handler can read any
			// error the action threw; with no handler the error is thrown here.
			if (ended != null) { ended(this, e); }
			else if (e.Error != null) { ExceptionDispatchInfo.Capture(e.Error).Throw(); }
		}

		#endregion
	}
}
