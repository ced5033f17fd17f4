// Stand-in for the Silverlight runtime's application, host and browser types: only what the
// viewer uses. The host (stubs/SilverlightHost) raises Startup, shows RootVisual and pumps the
// dispatcher; GetResourceStream reads a part from a zip stream.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows.Threading;

namespace System.Windows
{
    public class StartupEventArgs : EventArgs
    {
        public StartupEventArgs(IDictionary<string, string> initParams)
        {
            this.InitParams = initParams;
        }

        public IDictionary<string, string> InitParams { get; private set; }
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex)
        {
            this.ExceptionObject = ex;
        }

        public Exception ExceptionObject { get; private set; }

        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            this.Host = new SilverlightHost();
            this.Resources = new ResourceDictionary();
        }

        public static Application Current { get; private set; }

        public event StartupEventHandler Startup;

        public event EventHandler Exit;

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public SilverlightHost Host { get; private set; }

        public ResourceDictionary Resources { get; private set; }

        public UIElement RootVisual { get; set; }

        /// <summary>Raises Startup, as the plug-in does once the application is created; an exception goes to UnhandledException.</summary>
        public void RaiseStartup(IDictionary<string, string> initParams)
        {
            if (this.Startup != null)
            {
                Threading.Dispatcher.Run(() => this.Startup(this, new StartupEventArgs(initParams)));
            }
        }

        /// <summary>Raises Exit, as the plug-in does when the page goes away.</summary>
        public void RaiseExit()
        {
            if (this.Exit != null)
            {
                this.Exit(this, EventArgs.Empty);
            }
        }

        internal void RaiseUnhandledException(ApplicationUnhandledExceptionEventArgs e)
        {
            if (this.UnhandledException != null)
            {
                this.UnhandledException(this, e);
            }
        }

        /// <summary>Reads one part of a zip package; null when the package has no such part.</summary>
        public static Resources.StreamResourceInfo GetResourceStream(Resources.StreamResourceInfo zipPackageStreamResourceInfo, Uri uriResource)
        {
            Stream package = zipPackageStreamResourceInfo.Stream;
            package.Seek(0, SeekOrigin.Begin);
            string name = Uri.UnescapeDataString(uriResource.OriginalString).TrimStart('/');
            using (ZipArchive zip = new ZipArchive(package, ZipArchiveMode.Read, true))
            {
                ZipArchiveEntry entry = zip.GetEntry(name);
                if (entry == null)
                {
                    return null;
                }
                MemoryStream part = new MemoryStream();
                using (Stream s = entry.Open())
                {
                    s.CopyTo(part);
                }
                part.Seek(0, SeekOrigin.Begin);
                return new Resources.StreamResourceInfo(part, null);
            }
        }

        /// <summary>Builds the component's element tree from the XAML embedded in its assembly.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Markup.XamlLoader.Load(component, resourceLocator);
        }
    }

    public class SilverlightHost
    {
        public SilverlightHost()
        {
            this.Content = new Interop.Content();
        }

        public Interop.Content Content { get; private set; }
    }

    public class Deployment
    {
        private static readonly Deployment current = new Deployment();

        public static Deployment Current
        {
            get { return current; }
        }

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.Current; }
        }
    }
}

namespace System.Windows.Interop
{
    /// <summary>The plug-in's display area: the host sets its size.</summary>
    public class Content
    {
        public Content()
        {
            this.ActualWidth = 800;
            this.ActualHeight = 600;
        }

        public bool IsFullScreen { get; set; }

        public double ActualWidth { get; set; }

        public double ActualHeight { get; set; }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(IO.Stream stream, string contentType)
        {
            this.Stream = stream;
        }

        public IO.Stream Stream { get; private set; }
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        private static readonly HtmlWindow window = new HtmlWindow();
        private static readonly HtmlDocument document = new HtmlDocument();

        public static HtmlWindow Window
        {
            get { return window; }
        }

        public static HtmlDocument Document
        {
            get { return document; }
        }
    }

    /// <summary>Alert writes the message to standard output and keeps it; Eval does the same with the script.</summary>
    public class HtmlWindow
    {
        public readonly List<string> Alerts = new List<string>();
        public readonly List<string> Scripts = new List<string>();

        public void Alert(string alertText)
        {
            this.Alerts.Add(alertText);
            Console.WriteLine("alert: " + alertText);
        }

        public object Eval(string code)
        {
            this.Scripts.Add(code);
            Console.WriteLine("eval: " + code);
            return null;
        }
    }

    public class HtmlDocument
    {
        /// <summary>The page's address, set by the host.</summary>
        public Uri DocumentUri { get; set; }
    }
}
