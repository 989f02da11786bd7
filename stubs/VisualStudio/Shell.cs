// Stands in for Visual Studio's managed package framework (Microsoft.VisualStudio.Shell), because
// Visual Studio cannot run here. Only the members the project calls are declared; the host
// (VisualStudio.StandIn.Host) sites the package and drives it.
namespace Microsoft.VisualStudio.Shell
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Xml.Linq;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.TextManager.Interop;

    /// <summary>
    /// Base of a package. The host sites it and then calls Initialize.
    /// </summary>
    public abstract class Package
    {
        private IServiceProvider site;
        private readonly Dictionary<Type, DialogPage> dialogPages = new Dictionary<Type, DialogPage>();
        private readonly Dictionary<Type, ToolWindowPane> toolWindows = new Dictionary<Type, ToolWindowPane>();

        /// <summary>
        /// Sites the package in the host and initializes it.
        /// </summary>
        internal void SetSite(OLE.Interop.IServiceProvider oleSite)
        {
            site = new ServiceProvider(oleSite);
            Initialize();
        }

        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// A service of the host, or null.
        /// </summary>
        protected virtual object GetService(Type serviceType)
        {
            return site == null ? null : site.GetService(serviceType);
        }

        /// <summary>
        /// A service of the running host, or null when no host runs.
        /// </summary>
        public static object GetGlobalService(Type serviceType)
        {
            return ServiceProvider.GlobalProvider == null ? null : ServiceProvider.GlobalProvider.GetService(serviceType);
        }

        /// <summary>
        /// The package's options page of the given type, created and loaded from storage once.
        /// </summary>
        protected DialogPage GetDialogPage(Type dialogPageType)
        {
            DialogPage page;
            if (!dialogPages.TryGetValue(dialogPageType, out page))
            {
                page = (DialogPage)Activator.CreateInstance(dialogPageType);
                page.LoadSettingsFromStorage();
                dialogPages[dialogPageType] = page;
            }
            return page;
        }

        internal DialogPage GetDialogPageForHost(Type dialogPageType)
        {
            return GetDialogPage(dialogPageType);
        }

        /// <summary>
        /// The tool window of the given type; it is created once, when create is true.
        /// </summary>
        public ToolWindowPane FindToolWindow(Type toolWindowType, int id, bool create)
        {
            ToolWindowPane pane;
            if (!toolWindows.TryGetValue(toolWindowType, out pane) && create)
            {
                pane = (ToolWindowPane)Activator.CreateInstance(toolWindowType);
                pane.Frame = new WindowFrame();
                toolWindows[toolWindowType] = pane;
            }
            return pane;
        }

        /// <summary>
        /// The frame the host gives a tool window.
        /// </summary>
        internal sealed class WindowFrame : IVsWindowFrame
        {
            public int Show()
            {
                return VSConstants.S_OK;
            }
        }
    }

    /// <summary>
    /// A page of the Tools Options dialog. Its public settable properties that are shown (not
    /// DesignerSerializationVisibility.Hidden) are kept in a small file under the user's
    /// configuration folder, as Visual Studio keeps them in its settings store.
    /// </summary>
    public class DialogPage : Component
    {
        protected virtual IWin32Window Window
        {
            get { return null; }
        }

        protected virtual void OnApply(PageApplyEventArgs e)
        {
            SaveSettingsToStorage();
        }

        protected virtual void OnClosed(EventArgs e)
        {
        }

        public virtual void SaveSettingsToStorage()
        {
            var settings = new XElement("Settings");
            foreach (PropertyDescriptor property in StoredProperties())
            {
                object value = property.GetValue(this);
                if (value != null)
                {
                    settings.Add(new XElement("Setting", new XAttribute("Name", property.Name), property.Converter.ConvertToInvariantString(value)));
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(StorageFile));
            settings.Save(StorageFile);
        }

        public virtual void LoadSettingsFromStorage()
        {
            if (!File.Exists(StorageFile))
            {
                return;
            }
            var stored = XElement.Load(StorageFile).Elements("Setting").ToDictionary(s => (string)s.Attribute("Name"), s => s.Value);
            foreach (PropertyDescriptor property in StoredProperties())
            {
                string value;
                if (stored.TryGetValue(property.Name, out value))
                {
                    property.SetValue(this, property.Converter.ConvertFromInvariantString(value));
                }
            }
        }

        /// <summary>
        /// The page's window, as the options dialog hosts it.
        /// </summary>
        internal IWin32Window HostWindow
        {
            get { return Window; }
        }

        /// <summary>
        /// What the options dialog does when it closes with OK (apply) or Cancel.
        /// </summary>
        internal void Close(bool apply)
        {
            if (apply)
            {
                OnApply(new PageApplyEventArgs());
            }
            OnClosed(EventArgs.Empty);
        }

        private string StorageFile
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VisualStudioStandIn", GetType().FullName + ".xml");
            }
        }

        private IEnumerable<PropertyDescriptor> StoredProperties()
        {
            return TypeDescriptor.GetProperties(this).Cast<PropertyDescriptor>().Where(p =>
                p.ComponentType != typeof(Component) && !p.IsReadOnly && p.SerializationVisibility != DesignerSerializationVisibility.Hidden
                && p.Converter.CanConvertTo(typeof(string)) && p.Converter.CanConvertFrom(typeof(string)));
        }
    }

    public class PageApplyEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The pane of a tool window; the host gives it its frame.
    /// </summary>
    public class ToolWindowPane
    {
        public ToolWindowPane(IServiceProvider provider)
        {
        }

        public string Caption { get; set; }
        public int BitmapResourceID { get; set; }
        public int BitmapIndex { get; set; }
        public object Content { get; set; }
        public object Frame { get; set; }
    }

    /// <summary>
    /// Keeps the menu commands a package adds. GlobalInvoke hands a command to the host.
    /// </summary>
    public class OleMenuCommandService : MenuCommandService
    {
        private readonly Func<CommandID, object, bool> globalInvoke;

        internal OleMenuCommandService(IServiceProvider serviceProvider, Func<CommandID, object, bool> globalInvoke) : base(serviceProvider)
        {
            this.globalInvoke = globalInvoke;
        }

        public override bool GlobalInvoke(CommandID commandID, object arg)
        {
            return globalInvoke(commandID, arg);
        }
    }

    /// <summary>
    /// A managed service provider over the host's OLE service provider.
    /// </summary>
    public class ServiceProvider : IServiceProvider
    {
        private readonly OLE.Interop.IServiceProvider oleProvider;

        public ServiceProvider(OLE.Interop.IServiceProvider sp)
        {
            if (sp == null)
            {
                throw new ArgumentNullException("sp");
            }
            oleProvider = sp;
        }

        /// <summary>
        /// The running host's service provider.
        /// </summary>
        public static ServiceProvider GlobalProvider { get; internal set; }

        public object GetService(Type serviceType)
        {
            // The host's provider answers managed requests directly; there is no COM here.
            var managed = oleProvider as IServiceProvider;
            return managed == null ? null : managed.GetService(serviceType);
        }
    }

    public static class VsShellUtilities
    {
        /// <summary>
        /// True when the host has the document open; gives its frame.
        /// </summary>
        public static bool IsDocumentOpen(IServiceProvider provider, string fullPath, Guid logicalView, out IVsUIHierarchy hierarchy, out uint itemID, out IVsWindowFrame windowFrame)
        {
            hierarchy = null;
            itemID = 0;
            windowFrame = null;
            var host = provider.GetService(typeof(EnvDTE.DTE)) as global::VisualStudio.StandIn.Host;
            global::VisualStudio.StandIn.TextView view;
            if (host == null || !host.OpenDocuments.TryGetValue(Path.GetFullPath(fullPath), out view))
            {
                return false;
            }
            windowFrame = view;
            return true;
        }

        public static IVsTextView GetTextView(IVsWindowFrame windowFrame)
        {
            return windowFrame as IVsTextView;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PackageRegistrationAttribute : Attribute
    {
        public bool UseManagedResourcesOnly { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InstalledProductRegistrationAttribute : Attribute
    {
        public InstalledProductRegistrationAttribute(string productName, string productDetails, string productId)
        {
        }

        public int IconResourceID { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProvideMenuResourceAttribute : Attribute
    {
        public ProvideMenuResourceAttribute(string resourceID, int version)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideToolWindowAttribute : Attribute
    {
        public ProvideToolWindowAttribute(Type toolType)
        {
        }

        public int Width { get; set; }
        public int Height { get; set; }
        public int PositionX { get; set; }
        public int PositionY { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideAutoLoadAttribute : Attribute
    {
        public ProvideAutoLoadAttribute(string cmdUiContextGuid)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideOptionPageAttribute : Attribute
    {
        public ProvideOptionPageAttribute(Type pageType, string categoryName, string pageName, short categoryResourceID, short pageNameResourceID, bool supportsAutomation)
        {
            PageType = pageType;
            PageName = pageName;
        }

        public Type PageType { get; private set; }
        public string PageName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideProfileAttribute : Attribute
    {
        public ProvideProfileAttribute(Type objectType, string categoryName, string objectName, short categoryResourceID, short objectNameResourceID, bool isToolsOptionPage)
        {
        }

        public int DescriptionResourceID { get; set; }
    }
}
