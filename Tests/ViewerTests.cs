/*
 * Drives the viewer end to end through Viewer.Start and PluginHost, asserting on named elements,
 * HtmlPage.Window.Alerts and Scripts, and sheet indices. The tests cover startup errors, how each
 * list entry becomes pages in both the main book and the zoom copy, page alignment, the
 * file-dialog fallback, sheet turning, contents links, the zoom lens, full screen, the control
 * panel, auto-advance and movie playback. Tests run one at a time, as set by the assembly
 * attribute in Viewer.cs.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using MyPageEditor;
using SilverlightHost;
using Xunit;
using Zenbedex.Silverlight.MyPageViewer;
using Zenbedex.Silverlight.UI;

namespace Tests
{
    /// <summary>The viewer's jobs, through App and ZoomPage started on the stand-in as the host starts them.</summary>
    public class ViewerTests
    {
        [Fact]
        public void StartWithoutBookDocumentAlerts()
        {
            string book = TestBook.TempFile(".book");
            // With no book named, the root visual is not a ZoomPage and exactly one alert is
            // raised.
            Assert.Null(Viewer.Start(book, null));
            Assert.Equal(new[] { "ブックが指定されていません" }, HtmlPage.Window.Alerts);
        }

        [Fact]
        public void LoadBuildsEachEntryIntoBothBooks()
        {
            ZoomPage zoom = Viewer.Start();
            BookStyleControl book = Viewer.Find<BookStyleControl>(zoom, "book");
            BookStyleControl zoomBook = Viewer.Find<BookStyleControl>(zoom, "ZoomBook");

            // IMAGE and XPS entries both become PageType00, MOKUJI becomes MokujiType01 and MOVIE
            // becomes PageType01, in list order in both books.
            Type[] expected = { typeof(PageType00), typeof(MokujiType01), typeof(PageType00), typeof(PageType01), typeof(PageType00) };
            Assert.Equal(expected, Enumerable.Range(0, book.PageCount).Select(i => book.GetPage(i).GetType()));
            Assert.Equal(expected, Enumerable.Range(0, zoomBook.PageCount).Select(i => zoomBook.GetPage(i).GetType()));

            // the contents page lists the OnMokuji titles with their list positions
            StackPanel contents = Viewer.Find<StackPanel>((MokujiType01)book.GetPage(1), "Target");
            Assert.Equal(new object[] { "Chapter", "Clip" }, contents.Children.Cast<Button>().Select(b => b.Content));
            // Each contents button's Tag is the list position of its entry.
            Assert.Equal(new object[] { 2, 3 }, contents.Children.Cast<Button>().Select(b => b.Tag));

            Color background = ((SolidColorBrush)Viewer.Find<Grid>(zoom, "BookGrid").Background).Color;
            Assert.Equal(TestBook.Background, new[] { background.A, background.R, background.G, background.B });
            // Both grids share one brush instance, so the background in the zoom view matches the
            // main book.
            Assert.Same(Viewer.Find<Grid>(zoom, "BookGrid").Background, Viewer.Find<Grid>(zoom, "ZoomCanvas").Background);
            Assert.Equal(0, ((RotateTransform)book.RenderTransform).Angle);
            Assert.Equal(Visibility.Collapsed, Viewer.Find<Grid>(zoom, "NowLoading").Visibility);
            Assert.Equal(100, Viewer.Find<ProgressBar>(zoom, "progress1").Value);
            Assert.Empty(HtmlPage.Window.Alerts);
            Assert.Empty(HtmlPage.Window.Scripts);
        }

        [Fact]
        public void LoadFailuresAlert()
        {
            // Each Start leaves only its own alerts. An empty list gives one alert. A list with
            // one missing part gives another alert and drops that entry, leaving 1 page. A list
            // whose only entry is missing gives a third alert.
            Viewer.Start(0, new TestBook.Page[0]);
            Assert.Equal(new[] { "ページの読み込みに失敗しました" }, HtmlPage.Window.Alerts);

            ZoomPage zoom = Viewer.Start(0,
                new TestBook.Page(PageListItemType.IMAGE, "a", TestBook.Png),
                new TestBook.Page(PageListItemType.IMAGE, "b", TestBook.Png, missing: true));
            Assert.Equal(new[] { "一部のページの読み込みに失敗しました" }, HtmlPage.Window.Alerts);
            Assert.Equal(1, Viewer.Find<BookStyleControl>(zoom, "book").PageCount);

            Viewer.Start(0, new TestBook.Page(PageListItemType.MOVIE, "c", TestBook.Png, missing: true));
            Assert.Equal(new[] { "全てのページの読み込みに失敗しました" }, HtmlPage.Window.Alerts);
        }

        [Fact]
        public void InsideAlignmentIsTowardTheSpineOnEachSide()
        {
            ZoomPage zoom = Viewer.Start(0,
                new TestBook.Page(PageListItemType.IMAGE, "odd", TestBook.Png),
                new TestBook.Page(PageListItemType.IMAGE, "even", TestBook.Png),
                new TestBook.Page(PageListItemType.MOVIE, "outward", TestBook.Avi(1, 1000), hAlign: 2));
            BookStyleControl book = Viewer.Find<BookStyleControl>(zoom, "book");
            // Indices 0 and 1 are pages 1 and 2: with Inside, page 1 aligns left and page 2 right,
            // while Outside on page 3 aligns it right.
            Assert.Equal(HorizontalAlignment.Left, Viewer.Find<Image>((PageType00)book.GetPage(0), "Target").HorizontalAlignment);
            Assert.Equal(HorizontalAlignment.Right, Viewer.Find<Image>((PageType00)book.GetPage(1), "Target").HorizontalAlignment);
            Assert.Equal(HorizontalAlignment.Right, Viewer.Find<MediaElement>((PageType01)book.GetPage(2), "movie").HorizontalAlignment);
            // The default VAlign of 1 comes out as Center.
            Assert.Equal(VerticalAlignment.Center, Viewer.Find<Image>((PageType00)book.GetPage(0), "Target").VerticalAlignment);
        }

        [Fact]
        public void UnhandledErrorIsReportedToThePage()
        {
            Viewer.Start();
            Deployment.Current.Dispatcher.BeginInvoke(delegate { throw new InvalidOperationException("bad \"page\""); });
            Viewer.Pump();
            Assert.Single(HtmlPage.Window.Scripts);
            // The double quotes in the message become single quotes inside the Error string that
            // is sent to the page.
            Assert.StartsWith("throw new Error(\"Unhandled Error in Silverlight 2 Application bad 'page'", HtmlPage.Window.Scripts[0]);
        }

        [Fact]
        public void BookThatCannotBeDownloadedIsOfferedThroughTheFileDialog()
        {
            string book = TestBook.TempFile(".book");
            TestBook.Write(book, 0, Viewer.Pages);
            string filter = null;
            // The fake dialog records the filter and returns the real book; the finally block
            // resets Choose so later tests do not inherit it.
            OpenFileDialog.Choose = dialog =>
            {
                filter = dialog.Filter;
                return book;
            };
            try
            {
                // "missing.book" does not exist beside the page, so the viewer falls back to the
                // file dialog, and no alert is raised.
                ZoomPage zoom = Viewer.Start(book, "missing.book");
                Assert.Equal("Book Data (*.book)|*.book", filter);
                Assert.Equal(5, Viewer.Find<BookStyleControl>(zoom, "book").PageCount);
                Assert.Empty(HtmlPage.Window.Alerts);
            }
            finally
            {
                OpenFileDialog.Choose = null;
            }
        }

        [Fact]
        public void FourButtonsTurnSheetsAndPagesAreToldWhenTheyLeaveView()
        {
            ZoomPage zoom = Viewer.Start();
            BookStyleControl book = Viewer.Find<BookStyleControl>(zoom, "book");
            Assert.Equal(0, book.CurrentSheetIndex);
            Viewer.Click(zoom, "ButtonPageNext");
            Assert.Equal(1, book.CurrentSheetIndex);
            Viewer.Click(zoom, "ButtonPageLast");
            // As the assertions here and in ContentsEntryGoesToItsPagesSheet show, page index i
            // sits on sheet (i + 1) / 2, so five pages make sheets 0 to 2: index 3 gives (3 + 1) /
            // 2 = 2.
            Assert.Equal(2, book.CurrentSheetIndex);

            PageType01 moviePage = (PageType01)book.GetPage(3);
            MediaElement movie = Viewer.Find<MediaElement>(moviePage, "movie");
            Viewer.Click(moviePage, "PlayButton");
            Assert.Equal(MediaElementState.Playing, movie.CurrentState);

            Viewer.Click(zoom, "ButtonPagePrev");
            Assert.Equal(1, book.CurrentSheetIndex);
            // Turning away from the movie's sheet stops the movie and resets its button to "Play".
            Assert.Equal(MediaElementState.Stopped, movie.CurrentState);
            Assert.Equal("Play", Viewer.Find<Button>(moviePage, "PlayButton").Content);
            Viewer.Click(zoom, "ButtonPageTop");
            Assert.Equal(0, book.CurrentSheetIndex);
        }

        [Fact]
        public void ZoomBookIsOnTheMainBooksSheetAfterEachTurn()
        {
            ZoomPage zoom = Viewer.Start();
            BookStyleControl book = Viewer.Find<BookStyleControl>(zoom, "book");
            BookStyleControl zoomBook = Viewer.Find<BookStyleControl>(zoom, "ZoomBook");
            foreach (string button in new[] { "ButtonPageNext", "ButtonPageNext", "ButtonPagePrev", "ButtonPageLast", "ButtonPageTop" })
            {
                Viewer.Click(zoom, button);
                Assert.Equal(book.CurrentSheetIndex, zoomBook.CurrentSheetIndex);
            }
        }

        [Fact]
        public void RightOpeningBookTurnsBothBooksAndEveryPage()
        {
            // An angle of 180 rotates both books, and each page's LayoutRoot about its centre.
            ZoomPage zoom = Viewer.Start(180, Viewer.Pages);
            foreach (string name in new[] { "book", "ZoomBook" })
            {
                BookStyleControl book = Viewer.Find<BookStyleControl>(zoom, name);
                Assert.Equal(180, ((RotateTransform)book.RenderTransform).Angle);
                for (int i = 0; i < book.PageCount; i++)
                {
                    Grid page = Viewer.Find<Grid>((UserControl)book.GetPage(i), "LayoutRoot");
                    Assert.Equal(180, ((RotateTransform)page.RenderTransform).Angle);
                    Assert.Equal(new Point(0.5, 0.5), page.RenderTransformOrigin);
                }
            }
        }

        [Fact]
        public void ContentsEntryGoesToItsPagesSheet()
        {
            ZoomPage zoom = Viewer.Start();
            BookStyleControl book = Viewer.Find<BookStyleControl>(zoom, "book");
            Viewer.Click(zoom, "ButtonPageNext");
            // The command clicks the contents button that has this text; the contents page (index
            // 1) is on sheet 1, which is why the test turns there first.
            PluginHost.Command(Application.Current, "click Clip");
            Assert.Equal(2, book.CurrentSheetIndex);
            Viewer.Click(zoom, "ButtonPagePrev");
            PluginHost.Command(Application.Current, "click Chapter");
            Assert.Equal(1, book.CurrentSheetIndex);
        }

        [Fact]
        public void ZoomLensFollowsAPressedPointerWithinTheControl()
        {
            ZoomPage zoom = Viewer.Start();
            Grid root = Viewer.Find<Grid>(zoom, "LayoutRoot");
            Grid lensLayer = Viewer.Find<Grid>(zoom, "ZoomCanvas");
            EllipseGeometry lens = Viewer.Find<EllipseGeometry>(zoom, "Lens");

            root.RaiseMouseLeftButtonDown(new Point(100, 50));
            Assert.Equal(Visibility.Visible, lensLayer.Visibility);
            Assert.Equal(new Point(100, 50), lens.Center);
            // Positions outside the control are clamped: x -20 becomes 0 and y 5000 becomes
            // RenderSize.Height.
            root.RaiseMouseMove(new Point(-20, 5000));
            Assert.Equal(new Point(0, zoom.RenderSize.Height), lens.Center);
            root.RaiseMouseLeftButtonUp(new Point(0, 0));
            Assert.Equal(Visibility.Collapsed, lensLayer.Visibility);
            // Once the button is released, moving the pointer leaves the lens where it was.
            root.RaiseMouseMove(new Point(10, 10));
            Assert.Equal(new Point(0, zoom.RenderSize.Height), lens.Center);

            // While the pointer is over a page corner, a press does not open the lens.
            Viewer.Find<BookStyleControl>(zoom, "book").PointerOverCorner(true);
            root.RaiseMouseLeftButtonDown(new Point(100, 50));
            Assert.Equal(Visibility.Collapsed, lensLayer.Visibility);
        }

        [Fact]
        public void FullScreenOnThenOffRestoresTheSize()
        {
            ZoomPage zoom = Viewer.Start();
            zoom.Width = 640;
            zoom.Height = 480;
            Viewer.Click(zoom, "FullScreen");
            Assert.True(Application.Current.Host.Content.IsFullScreen);
            // Full screen clears the explicit size to NaN, and leaving full screen restores 640 x
            // 480.
            Assert.True(double.IsNaN(zoom.Width));
            Viewer.Click(zoom, "FullScreen");
            Assert.False(Application.Current.Host.Content.IsFullScreen);
            Assert.Equal(640, zoom.Width);
            Assert.Equal(480, zoom.Height);
        }

        [Fact]
        public void ControlPanelHidesShowsAndResizesTheButtons()
        {
            ZoomPage zoom = Viewer.Start();
            Viewer.Click(zoom, "ButtonOnOffToggle");
            Assert.Equal("ボタン表示", Viewer.Find<ToggleButton>(zoom, "ButtonOnOffToggle").Content);
            foreach (string name in new[] { "CtrlGridL", "CtrlGridR", "FullScreen", "DummyLeft", "DummyRight" })
            {
                Assert.Equal(Visibility.Collapsed, Viewer.Find<UIElement>(zoom, name).Visibility);
            }
            Viewer.Click(zoom, "ButtonOnOffToggle");
            Assert.Equal(Visibility.Visible, Viewer.Find<UIElement>(zoom, "CtrlGridL").Visibility);
            Assert.Equal(Visibility.Visible, Viewer.Find<UIElement>(zoom, "DummyRight").Visibility);

            // A single slider value of 45 sets the buttons' height and the width of the FullScreen
            // button and the dummy borders.
            Viewer.Find<Slider>(zoom, "ButtonSizeSlider").DragThumbTo(45);
            Assert.Equal(45, Viewer.Find<Button>(zoom, "ButtonPageNext").Height);
            Assert.Equal(45, Viewer.Find<Button>(zoom, "FullScreen").Width);
            Assert.Equal(45, Viewer.Find<Border>(zoom, "DummyLeft").Width);
        }

        [Fact]
        public void AutoAdvanceTurnsAfterTheIntervalWrapsAndStops()
        {
            ZoomPage zoom = Viewer.Start();
            BookStyleControl book = Viewer.Find<BookStyleControl>(zoom, "book");
            // Auto-play disables the book, so the manual Next click below does not turn it.
            Viewer.Click(zoom, "AutoPlayToggle");
            Assert.False(book.IsEnabled);
            Viewer.Click(zoom, "ButtonPageNext");
            Assert.Equal(0, book.CurrentSheetIndex);

            // The default interval is 5 s: 4.9 s does not turn the sheet, and the next 0.1 s does.
            Viewer.Advance(4.9);
            Assert.Equal(0, book.CurrentSheetIndex);
            Viewer.Advance(0.1);
            Assert.Equal(1, book.CurrentSheetIndex);
            Viewer.Find<Slider>(zoom, "AutoPlaySlider").DragThumbTo(2);
            Assert.Equal("2秒", Viewer.Find<TextBlock>(zoom, "AutoPlayTime").Text);
            Viewer.Advance(2);
            Assert.Equal(2, book.CurrentSheetIndex);
            Viewer.Advance(2);
            // After the last sheet (2), the next tick wraps to sheet 0.
            Assert.Equal(0, book.CurrentSheetIndex);

            Viewer.Click(zoom, "AutoPlayToggle");
            Assert.True(book.IsEnabled);
            // Once auto-play is off, no tick turns the book, and manual turning works again.
            Viewer.Advance(10);
            Assert.Equal(0, book.CurrentSheetIndex);
            Viewer.Click(zoom, "ButtonPageNext");
            Assert.Equal(1, book.CurrentSheetIndex);
        }

        [Fact]
        public void MoviePagePlaysSeeksAndEndsWithItsZoomCopy()
        {
            ZoomPage zoom = Viewer.Start();
            BookStyleControl book = Viewer.Find<BookStyleControl>(zoom, "book");
            Viewer.Click(zoom, "ButtonPageLast");
            PageType01 page = (PageType01)book.GetPage(3);
            PageType01 copy = (PageType01)Viewer.Find<BookStyleControl>(zoom, "ZoomBook").GetPage(3);
            MediaElement movie = Viewer.Find<MediaElement>(page, "movie");
            MediaElement copyMovie = Viewer.Find<MediaElement>(copy, "movie");
            SeekSlider seek = Viewer.Find<SeekSlider>(page, "Seek_Slider");
            // Avi(30, 100000) gives 30 x 0.1 s = 3 s.
            Assert.Equal(3.0, seek.Maximum, 3);

            Viewer.Click(page, "PlayButton");
            Assert.Equal("Pause", Viewer.Find<Button>(page, "PlayButton").Content);
            // Playing the main movie also plays the zoom copy, which stays muted.
            Assert.Equal(MediaElementState.Playing, copyMovie.CurrentState);
            Assert.True(copyMovie.IsMuted);
            Viewer.Advance(1.2);
            Assert.Equal(1.2, movie.Position.TotalSeconds, 3);
            // Value is compared at one decimal place and reads 1.0 while Position is 1.2.
            Assert.Equal(1.0, seek.Value, 1);
            Viewer.Click(page, "PlayButton");
            Assert.Equal(MediaElementState.Paused, movie.CurrentState);
            // Pausing brings the copy to the same position as the main movie.
            Assert.Equal(movie.Position, copyMovie.Position);

            seek.DragThumbTo(2.5);
            Assert.Equal(2.5, movie.Position.TotalSeconds, 3);
            Assert.Equal(movie.Position, copyMovie.Position);

            Viewer.Find<Slider>(page, "Volume_Slider").DragThumbTo(0.2);
            Assert.Equal(0.2, movie.Volume, 3);
            // The volume applies to the main movie and is mirrored in the copy's slider.
            Assert.Equal(0.2, Viewer.Find<Slider>(copy, "Volume_Slider").Value, 3);

            Viewer.Click(page, "PlayButton");
            // Playing from 2.5 s for 0.5 s reaches the 3 s end, which returns both movies to zero
            // and resets the button.
            Viewer.Advance(0.5);
            Assert.Equal(TimeSpan.Zero, movie.Position);
            Assert.Equal(TimeSpan.Zero, copyMovie.Position);
            Assert.Equal("Play", Viewer.Find<Button>(page, "PlayButton").Content);
            Assert.Empty(HtmlPage.Window.Scripts);
        }
    }
}
