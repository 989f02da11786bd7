/*
 * Abstracts a view so code can set its data context.
 */
namespace DRAVEVIO.Commons.Mvvm
{
	public interface IView
	{
		object DataContext { get; set; }
	}
}
