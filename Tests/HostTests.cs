/*
 * Starts the viewer's xap through PluginHost the way a browser page would. The test walks up from
 * the working directory to find the repository root, writes a two-page book, fills the editor's
 * TestPage.html template, and copies the sample xap into ClientBin beside the page. It then checks
 * the root visual's type and its text view before and after one "click >" command.
 */
using System.IO;
using System.Windows;
using MyPageEditor;
using SilverlightHost;
using Xunit;

namespace Tests
{
    public class HostTests
    {
        /// <summary>A page made from the editor's template, the xap in ClientBin/ and the book beside the page.</summary>
        [Fact]
        public void HostStartsTheXapOfAPageMadeFromTheTemplate()
        {
            string root = Directory.GetCurrentDirectory();
            // The loop climbs one directory at a time until it finds the solution file. If no
            // directory contains it, root eventually becomes null and Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "MyPage.slnx")))
            {
                root = Path.GetDirectoryName(root);
            }
            string book = TestBook.TempFile(".book");
            string dir = Path.GetDirectoryName(book);
            TestBook.Write(book, 0,
                new TestBook.Page(PageListItemType.IMAGE, "Cover", TestBook.Png),
                new TestBook.Page(PageListItemType.MOVIE, "Clip", TestBook.Avi(10, 100000)));
            // The book is named by file name only, so the page finds it beside itself.
            string page = File.ReadAllText(Path.Combine(root, "001_MyPageEditor", "Resource", "TestPage.html"))
                .Replace("--width--", "100%").Replace("--height--", "100%").Replace("--book--", Path.GetFileName(book));
            File.WriteAllText(Path.Combine(dir, "book.html"), page);
            Directory.CreateDirectory(Path.Combine(dir, "ClientBin"));
            File.Copy(Path.Combine(root, "samples", "ClientBin", "MyPageViewer.xap"), Path.Combine(dir, "ClientBin", "MyPageViewer.xap"));

            Application app = PluginHost.Open(Path.Combine(dir, "book.html"));
            string view = PluginHost.View(app.RootVisual);

            Assert.Equal("Zenbedex.Silverlight.MyPageViewer.ZoomPage", app.RootVisual.GetType().FullName);
            // The full name matches but the Type object differs from the one this test assembly
            // references, so the root visual's type was loaded separately through the host.
            Assert.NotSame(typeof(Zenbedex.Silverlight.MyPageViewer.ZoomPage), app.RootVisual.GetType());
            Assert.Contains("  BookStyleControl book: sheet 0 of 1\n    PageType00\n      Image (" + TestBook.Png.Length + " bytes)\n", view.Replace("\r", ""));
            PluginHost.Command(app, "click >");
            Assert.Contains("BookStyleControl book: sheet 1 of 1\n    PageType01 userControl\n      Movie Paused 0.0s\n", PluginHost.View(app.RootVisual).Replace("\r", ""));
        }
    }
}
