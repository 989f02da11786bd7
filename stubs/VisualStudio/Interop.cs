// Stands in for Visual Studio's interop API (Shell.Interop, OLE.Interop, TextManager.Interop) and
// VSConstants, because Visual Studio cannot run here. Only the members the project calls are declared.
namespace Microsoft.VisualStudio
{
    using System;

    public static class VSConstants
    {
        public const int S_OK = 0;

        /// <summary>
        /// The command group of Visual Studio's standard commands.
        /// </summary>
        public static readonly Guid GUID_VSStandardCommandSet97 = new Guid("5efc7975-14bc-11cf-9b2b-00aa00573819");
    }
}

namespace Microsoft.VisualStudio.OLE.Interop
{
    using System;

    public interface IServiceProvider
    {
    }

    public interface IConnectionPoint
    {
        void Advise(object pUnkSink, out uint pdwCookie);
        void Unadvise(uint dwCookie);
    }

    public interface IConnectionPointContainer
    {
        void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP);
    }
}

namespace Microsoft.VisualStudio.Shell.Interop
{
    public interface IVsWindowFrame
    {
        int Show();
    }

    public interface IVsUIHierarchy
    {
    }
}

namespace Microsoft.VisualStudio.TextManager.Interop
{
    using System.Runtime.InteropServices;

    public interface IVsTextManager
    {
    }

    /// <summary>
    /// The service type under which the text manager is asked for.
    /// </summary>
    public interface SVsTextManager
    {
    }

    public interface IVsTextLines
    {
    }

    public interface IVsTextView
    {
    }

    /// <summary>
    /// The outgoing interface of a text view, found through its connection point.
    /// </summary>
    [Guid("E1965DA9-E791-49E2-9F9D-ED766D885967")]
    public interface IVsTextViewEvents
    {
        void OnChangeScrollInfo(IVsTextView pView, int iBar, int iMinUnit, int iMaxUnits, int iVisibleUnits, int iFirstVisibleUnit);
        void OnChangeCaretLine(IVsTextView pView, int iNewLine, int iOldLine);
    }
}
