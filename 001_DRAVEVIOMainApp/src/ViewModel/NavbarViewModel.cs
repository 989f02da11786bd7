using DRAVEVIO.Commons.Mvvm;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DRAVEVIO.MainApp.ViewModel
{
	/// <summary>
	/// View model for the navbar.
	/// </summary>
	public sealed class NavbarViewModel : DRAVEVIO.Commons.Mvvm.ViewModel
	{
		/// <summary>
		/// The collection is created once and never replaced, so bindings to Items stay valid;
		/// callers add and remove items in place.
		/// </summary>
		private readonly ObservableCollection<NavbarItemViewModel> items;

		/// <summary>
		/// Creates a new instance of the <c>NavbarViewModel</c> class.
		/// </summary>
		public NavbarViewModel ()
		{
			items = new ObservableCollection<NavbarItemViewModel> ();
		}
		/// <summary>
		/// Gets the navbar items.
		/// </summary>
		public ObservableCollection<NavbarItemViewModel> Items
		{
			get { return items; }
		}

		/// <summary>
		/// View model for a navbar item.
		/// </summary>
		public sealed class NavbarItemViewModel : DRAVEVIO.Commons.Mvvm.ViewModel
		{
			/// <summary>
			/// Creates a new instace of the <c>NavbarItemViewModel</c> class.
			/// </summary>
			/// <param name="header">The header.</param>
			/// <param name="command">The command.</param>
			/// <param name="commandParameter">The command parameter.</param>
			public NavbarItemViewModel (object header, ICommand command, ContentViewModel commandParameter)
			{
				// All three values are fixed at construction; the item never raises property
				// change notifications because nothing can change after this point.
				Header = header;
				Command = command;
				CommandParameter = commandParameter;
			}
			
			/// <summary>
			/// Gets the header.
			/// </summary>
			public object Header
			{
				get;
				private set;
			}
			/// <summary>
			/// Gets the command.
			/// </summary>
			public ICommand Command
			{
				get;
				private set;
			}
			/// <summary>
			/// Gets the command parameter.
			/// </summary>
			public ContentViewModel CommandParameter
			{
				get;
				private set;
			}
		}
	}
}
