/*
 * Supplies a concrete ApplyFontAwesome that does nothing, for subclasses to override.
 */
namespace DRAVEVIO.MainApp.Options
{
    public class FontAwesomeUserControlImpl : FontAwesomeUserControl
    {
        protected override void ApplyFontAwesome()
        {
        }
    }
}
