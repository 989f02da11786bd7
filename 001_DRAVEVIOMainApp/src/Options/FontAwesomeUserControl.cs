using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DRAVEVIO.MainApp.Options
{
    /// <summary>
    /// A WinForms control whose buttons can show Font Awesome icons. The font is optional: when it
    /// cannot be loaded the buttons keep their own text and font.
    /// </summary>
    [TypeDescriptionProvider(typeof(AbstractControlDescriptionProvider<FontAwesomeUserControl, UserControl>))]
    public abstract class FontAwesomeUserControl : UserControl
    {
        private PrivateFontCollection fontCollection;

        /// <summary>
        /// The font data must stay in memory while the collection uses it.
        /// </summary>
        private IntPtr fontData = IntPtr.Zero;

        /// <summary>
        /// Loads the Font Awesome font from the resources into a private font collection. Returns
        /// false when the font is missing or cannot be loaded.
        /// </summary>
        protected bool TryLoadFontAwesome()
        {
            try
            {
                byte[] font = Resources.FontAwesome;
                if (font == null || font.Length == 0)
                {
                    return false;
                }
                fontData = Marshal.AllocCoTaskMem(font.Length);
                Marshal.Copy(font, 0, fontData, font.Length);
                fontCollection = new PrivateFontCollection();
                fontCollection.AddMemoryFont(fontData, font.Length);
                // The font must also draw: some GDI+ builds cannot use a font loaded from memory,
                // and then the buttons keep their own text.
                using (Font probe = new Font(fontCollection.Families[0], 9f))
                {
                    return probe.Height > 0;
                }
            }
            catch (SystemException)
            {
                fontCollection = null;
                return false;
            }
        }

        /// <summary>
        /// Puts the icons on the control's buttons; called once the font is loaded.
        /// </summary>
        protected abstract void ApplyFontAwesome();

        /// <summary>
        /// Shows the icon with the given code on the button, in the button's font size.
        /// </summary>
        protected void ApplyFontAwesomeToButton(Button button, string code)
        {
            if (fontCollection != null)
            {
                button.Font = new Font(fontCollection.Families[0], button.Font.Size);
                button.Text = code;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (fontData != IntPtr.Zero)
            {
                if (fontCollection != null)
                {
                    fontCollection.Dispose();
                }
                Marshal.FreeCoTaskMem(fontData);
                fontData = IntPtr.Zero;
            }
        }
    }
}
