/*
 * Starts the viewer's App through PluginHost for the tests, on a book in a fresh temp directory
 * with the page address set beside it. It also offers shortcuts for finding named elements,
 * clicking buttons and driving the dispatcher. Pages is the default five-entry book.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using MyPageEditor;
using SilverlightHost;
using Xunit;
using Zenbedex.Silverlight.MyPageViewer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Starts the viewer's App on the stand-in as the host does, on a book written beside a page.</summary>
    public static class Viewer
    {
        /// <summary>
        /// Index 1 is a contents page with no data; indices 2 and 3 are in the contents list, so
        /// the contents page shows "Chapter" and "Clip" with tags 2 and 3; Clip lasts 30 x 0.1 s =
        /// 3 s.
        /// </summary>
        public static readonly TestBook.Page[] Pages =
        {
            new TestBook.Page(PageListItemType.IMAGE, "Cover", TestBook.Png),
            new TestBook.Page(PageListItemType.MOKUJI, "目次", null),
            new TestBook.Page(PageListItemType.XPS, "Chapter", TestBook.Png, onMokuji: true),
            new TestBook.Page(PageListItemType.MOVIE, "Clip", TestBook.Avi(30, 100000), onMokuji: true),
            new TestBook.Page(PageListItemType.IMAGE, "End", TestBook.Png),
        };

        public static ZoomPage Start()
        {
            return Start(0, Pages);
        }

        /// <summary>Writes the book and starts the viewer with BookDocument naming it, relative to the page.</summary>
        public static ZoomPage Start(int angle, params TestBook.Page[] pages)
        {
            string book = TestBook.TempFile(".book");
            TestBook.Write(book, angle, pages);
            return Start(book, Path.GetFileName(book));
        }

        public static ZoomPage Start(string besideBook, string bookDocument)
        {
            App app = new App();
            Dictionary<string, string> initParams = new Dictionary<string, string>();
            // A null bookDocument leaves BookDocument out of the init params;
            // StartWithoutBookDocumentAlerts relies on this.
            if (bookDocument != null)
            {
                initParams["BookDocument"] = bookDocument;
            }
            // The page address is page.html in the book's directory, so a bare file name in
            // BookDocument resolves to the book beside it.
            PluginHost.Start(app, new Uri(Path.Combine(Path.GetDirectoryName(besideBook), "page.html")), initParams);
            // The "as" cast returns null when the root visual is not a ZoomPage, as happens when
            // no book is named.
            return app.RootVisual as ZoomPage;
        }

        public static T Find<T>(FrameworkElement scope, string name)
        {
            return (T)scope.FindName(name);
        }

        public static void Click(FrameworkElement scope, string name)
        {
            Find<ButtonBase>(scope, name).PerformClick();
            // Pumping after the click runs the work that the handlers queued, so the caller's
            // assertions see its result.
            Pump();
        }

        public static void Pump()
        {
            Deployment.Current.Dispatcher.Pump();
        }

        public static void Advance(double seconds)
        {
            // Moves the dispatcher's time forward by the given seconds; the auto-advance and movie
            // tests depend on this for timer turns and playback position.
            Deployment.Current.Dispatcher.Advance(TimeSpan.FromSeconds(seconds));
        }
    }
}
