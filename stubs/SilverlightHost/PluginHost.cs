// The short example that does the Silverlight plug-in's part and no more: given a page (.html), it
// reads the Silverlight <object>'s source (the .xap, relative to the page) and initParams, opens
// the xap, reads its AppManifest.xaml, loads its assembly parts, creates the entry type, raises
// Startup with the init params, shows RootVisual (raising Loaded) and pumps the dispatcher. It
// prints alerts and a text view of what is visible, and reads lines that stand in for the mouse:
//   click <name or text> | slider <name> <value> | press|move|release <x> <y> | enter|leave <name>
//   | wait <seconds> | quit
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace SilverlightHost
{
    public static class PluginHost
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: SilverlightHost <page.html>");
                return 2;
            }
            OpenFileDialog.Choose = dialog =>
            {
                Console.WriteLine("open file (" + dialog.Filter + "):");
                return Console.ReadLine();
            };
            Application app = Open(args[0]);
            Console.Write(View(app.RootVisual));
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    string answer = Command(app, line.Trim());
                    if (answer.Length > 0)
                    {
                        Console.WriteLine(answer);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
                Console.Write(View(app.RootVisual));
            }
            app.RaiseExit();
            return 0;
        }

        /// <summary>Starts the application of the page's Silverlight object, as the plug-in does.</summary>
        public static Application Open(string pagePath)
        {
            string page = File.ReadAllText(pagePath);
            Dictionary<string, string> param = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(page, "<param\\s+name=\"([^\"]+)\"\\s+value=\"([^\"]*)\"", RegexOptions.IgnoreCase))
            {
                param[m.Groups[1].Value] = m.Groups[2].Value;
            }
            Uri pageUri = new Uri(Path.GetFullPath(pagePath));
            Dictionary<string, byte[]> parts = new Dictionary<string, byte[]>();
            XElement manifest;
            // The xap is opened from disk at the source path resolved against the page's file
            // path, where the plug-in downloads it relative to the page's location.
            using (ZipArchive xap = ZipFile.OpenRead(new Uri(pageUri, param["source"]).LocalPath))
            {
                using (Stream s = xap.GetEntry("AppManifest.xaml").Open())
                {
                    manifest = XDocument.Load(s).Root;
                }
                // Only AssemblyPart entries are loaded, and the manifest's ExtensionPart entries
                // are not fetched as the plug-in would fetch them.
                foreach (XElement part in manifest.Descendants().Where(e => e.Name.LocalName == "AssemblyPart"))
                {
                    using (Stream s = xap.GetEntry((string)part.Attribute("Source")).Open())
                    {
                        MemoryStream bytes = new MemoryStream();
                        s.CopyTo(bytes);
                        parts[Path.GetFileNameWithoutExtension((string)part.Attribute("Source"))] = bytes.ToArray();
                    }
                }
            }
            XapContext context = new XapContext(parts);
            Assembly entry = context.LoadFromAssemblyName(new AssemblyName((string)manifest.Attribute("EntryPointAssembly")));
            Dictionary<string, string> initParams = new Dictionary<string, string>();
            string init;
            if (param.TryGetValue("initParams", out init))
            {
                foreach (string pair in init.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    initParams[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
                }
            }
            Application app = (Application)Activator.CreateInstance(entry.GetType((string)manifest.Attribute("EntryPointType")));
            Start(app, pageUri, initParams);
            return app;
        }

        /// <summary>Raises Startup, shows RootVisual (raising Loaded) and pumps the dispatcher until loading settles.</summary>
        public static void Start(Application app, Uri documentUri, IDictionary<string, string> initParams)
        {
            System.Windows.Threading.Dispatcher.Reset();
            HtmlPage.Window.Alerts.Clear();
            HtmlPage.Window.Scripts.Clear();
            HtmlPage.Document.DocumentUri = documentUri;
            app.RaiseStartup(initParams);
            if (app.RootVisual != null)
            {
                app.RootVisual.RaiseLoaded();
            }
            Deployment.Current.Dispatcher.Pump();
        }

        /// <summary>Carries out one line that stands in for the mouse.</summary>
        public static string Command(Application app, string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return "";
            }
            UIElement root = app.RootVisual;
            UserControl control = root as UserControl;
            UIElement surface = control != null && control.Content != null ? control.Content : root;
            string rest = line.Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "click":
                    ButtonBase button = Visible(root).OfType<ButtonBase>().FirstOrDefault(b => b.Name == rest || Convert.ToString(b.Content) == rest);
                    if (button == null)
                    {
                        return "no button " + rest;
                    }
                    button.PerformClick();
                    break;
                case "slider":
                    Slider slider = Visible(root).OfType<Slider>().FirstOrDefault(s => s.Name == words[1]);
                    if (slider == null)
                    {
                        return "no slider " + words[1];
                    }
                    slider.DragThumbTo(Number(words[2]));
                    break;
                case "press":
                    surface.RaiseMouseLeftButtonDown(new Point(Number(words[1]), Number(words[2])));
                    break;
                case "move":
                    surface.RaiseMouseMove(new Point(Number(words[1]), Number(words[2])));
                    break;
                case "release":
                    surface.RaiseMouseLeftButtonUp(new Point(Number(words[1]), Number(words[2])));
                    break;
                case "enter":
                case "leave":
                    UIElement target = ((FrameworkElement)root).FindName(rest) as UIElement;
                    if (target == null)
                    {
                        return "no element " + rest;
                    }
                    target.RaiseMouseEnterLeave(words[0] == "enter");
                    break;
                case "wait":
                    Deployment.Current.Dispatcher.Advance(TimeSpan.FromSeconds(Number(words[1])));
                    return "";
                default:
                    return "unknown command " + words[0];
            }
            Deployment.Current.Dispatcher.Pump();
            return "";
        }

        /// <summary>The elements that are not collapsed and not fully transparent, parents first.</summary>
        public static IEnumerable<UIElement> Visible(UIElement element)
        {
            // Elements with Opacity 0 are left out, so click cannot reach such a button, though in
            // Silverlight opacity does not stop the mouse from hitting an element.
            if (element == null || element.Visibility == Visibility.Collapsed || element.Opacity == 0)
            {
                yield break;
            }
            yield return element;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                foreach (UIElement e in Visible((UIElement)VisualTreeHelper.GetChild(element, i)))
                {
                    yield return e;
                }
            }
        }

        /// <summary>A line for each visible element worth telling, indented by the told elements above it.</summary>
        public static string View(UIElement root)
        {
            StringBuilder text = new StringBuilder();
            Describe(root, 0, text);
            return text.ToString();
        }

        private static void Describe(UIElement element, int depth, StringBuilder text)
        {
            if (element == null || element.Visibility == Visibility.Collapsed || element.Opacity == 0)
            {
                return;
            }
            string line = Line(element);
            if (line != null)
            {
                text.Append(new string(' ', depth * 2)).Append(line).AppendLine();
                depth++;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Describe((UIElement)VisualTreeHelper.GetChild(element, i), depth, text);
            }
        }

        private static string Line(UIElement element)
        {
            string name = ((FrameworkElement)element).Name;
            string disabled = element is Control && !((Control)element).IsEnabled ? " (disabled)" : "";
            if (element is ButtonBase)
            {
                ToggleButton toggle = element as ToggleButton;
                return "[" + ((ButtonBase)element).Content + "]" + (toggle != null && toggle.IsChecked == true ? " (on)" : "") + disabled;
            }
            if (element is TextBlock)
            {
                return ((TextBlock)element).Text;
            }
            if (element is RangeBase)
            {
                return element.GetType().Name + " " + name + " = " + ((RangeBase)element).Value.ToString(CultureInfo.InvariantCulture);
            }
            if (element is Image)
            {
                BitmapImage image = ((Image)element).Source as BitmapImage;
                return "Image" + (image != null && image.Data != null ? " (" + image.Data.Length + " bytes)" : "");
            }
            if (element is MediaElement)
            {
                MediaElement movie = (MediaElement)element;
                return "Movie " + movie.CurrentState + " " + movie.Position.TotalSeconds.ToString("0.0", CultureInfo.InvariantCulture) + "s";
            }
            if (element.GetType().Assembly != typeof(UIElement).Assembly)
            {
                string shown = element.ToString();
                return element.GetType().Name + (string.IsNullOrEmpty(name) ? "" : " " + name) + (shown == element.GetType().FullName ? "" : ": " + shown) + disabled;
            }
            return null;
        }

        private static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>Loads the xap's assembly parts; everything else (the runtime stand-in) comes from the host.</summary>
        private class XapContext : AssemblyLoadContext
        {
            private readonly Dictionary<string, byte[]> parts;

            public XapContext(Dictionary<string, byte[]> parts)
            {
                this.parts = parts;
            }

            protected override Assembly Load(AssemblyName assemblyName)
            {
                byte[] bytes;
                return this.parts.TryGetValue(assemblyName.Name, out bytes) ? this.LoadFromStream(new MemoryStream(bytes)) : null;
            }
        }
    }
}
