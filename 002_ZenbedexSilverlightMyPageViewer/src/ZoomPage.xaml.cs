/*
 * Displays a book stored as a zip package as a page-turning viewer, with a magnifying lens and
 * timed page advance. On load the control downloads the book file named in the constructor,
 * resolved against the hosting page's address. If that download fails, it asks the user to pick a
 * local .book file instead. Either stream goes through _webClientResult to DoWork, which returns
 * to the UI thread to run LoadXmlFromPackage. That method reads the page list from the package and
 * adds each built page to book and a child copy to ZoomBook, which is drawn inside the lens. Page
 * turns keep ZoomBook on the same sheet as book, while toggles and sliders resize or hide the
 * navigation buttons, switch full screen and drive a Storyboard used as the auto-advance timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.IO;
using System.Net;
using System.Xml.Linq;
using System.Threading;
using System.Windows.Browser;

namespace Zenbedex.Silverlight.MyPageViewer
{
    public partial class ZoomPage : UserControl
    {
        /// <summary>
        /// Lens magnification used by PositionLens: the zoom canvas is shifted by three times the
        /// pointer offset.
        /// </summary>
        private const double _scale = 3;
        /// <summary>
        /// Values match the PageType integers in the page list; XPS and IMAGE entries are both
        /// built as image pages.
        /// </summary>
        public enum PageListItemType { XPS = 1, IMAGE = 2, MOVIE = 3, MOKUJI = 4 };
        private string _bookDoc;
        private int _pageCount;
        /// <summary>
        /// Holds the book package stream between the download or file-dialog callback and DoWork,
        /// which receives only the control itself.
        /// </summary>
        private System.IO.Stream _webClientResult;
        private WebClient _webClient = new WebClient();
        /// <summary>
        /// Set only when BookSettings gives Angle 90; userControl_SizeChanged then swaps
        /// LayoutRoot's width and height.
        /// </summary>
        private bool isAngle90 = false;
        /// <summary>
        /// Size saved on entering full screen and restored on leaving it.
        /// </summary>
        private double orgWidth;
        private double orgHeight;
        /// <summary>
        /// Plugin host content, whose IsFullScreen property FullScreen_Click toggles.
        /// </summary>
        private System.Windows.Interop.Content contentObject = System.Windows.Application.Current.Host.Content;
        private Storyboard autoPlayTimer;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="bookDocument">閲覧するブックのガイドドキュメント</param>
        public ZoomPage(string bookDocument)
        {
            InitializeComponent();
            // The Storyboard has no children and serves purely as a timer: its Duration comes from
            // AutoPlaySlider and its Completed event turns a page.
            this.autoPlayTimer = new Storyboard();
            this.autoPlayTimer.Completed += new EventHandler(this.autoPlayTimer_Completed);
            this._bookDoc = bookDocument;
            // The handler is attached here so it is already in place when UserControl_Loaded
            // starts the download.
            _webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(_webClient_OpenReadCompleted);
        }

        /// <summary>
        /// ロード時
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.NowLoadingStory.Begin();
            // A relative _bookDoc such as books/a.book resolves next to the HTML page hosting the
            // plugin.
            Uri uri = new Uri(HtmlPage.Document.DocumentUri, _bookDoc);
            _webClient.OpenReadAsync(uri);
        }

        /// <summary>
        /// Book情報(*.book)ドキュメント読み込み後のイベント
        /// </summary>
        private void _webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // A successful download and a locally chosen file take the same path: store the
            // stream, then start DoWork.
            if (e.Error == null)
            {
                Thread thread = new Thread(new ParameterizedThreadStart(DoWork));
                // The field is set before Start, so DoWork always sees this stream.
                this._webClientResult = e.Result;
                thread.Start(this);
            }
            else
            {
                try
                {
                    // Any download error falls back to letting the user choose a .book file;
                    // cancelling the dialog leaves the viewer in its loading state.
                    OpenFileDialog openFile = new OpenFileDialog();
                    openFile.Filter = "Book Data (*.book)|*.book";
                    openFile.Multiselect = false;
                    if (openFile.ShowDialog() == true)
                    {
                        Stream bookFileStream = openFile.File.OpenRead();
                        Thread thread = new Thread(new ParameterizedThreadStart(DoWork));
                        this._webClientResult = bookFileStream;
                        thread.Start(this);
                    }
                }
                catch
                {
                    // Reached when showing the dialog or opening the chosen file throws.
                    HtmlPage.Window.Alert("ブックの読み込みに失敗しました");//ローカルファイル読み込みが失敗。
                }
            }
        }

        /// <summary>
        /// ページリスト読み込み
        /// </summary>
        private static void DoWork(object state)
        {
            ZoomPage zoompage = (ZoomPage)state;
            // The worker thread does nothing but queue this delegate, so the parsing and all page
            // building run on the UI thread, where the controls may be touched.
            zoompage.Dispatcher.BeginInvoke(delegate
            {
                zoompage.progress1.Value = 50;
                zoompage.LoadXmlFromPackage("PageList.xml", zoompage._webClientResult);
            });
        }

        /// <summary>
        /// BookPageInfoの配列を作る
        /// </summary>
        private void LoadXmlFromPackage(string relativeUriString, Stream packageStream)
        {
            // Default instance, replaced by the first BookSettings element once the page list
            // proves non-empty.
            BookInfo settings = new BookInfo();
            Uri relURI = new Uri(@"Document/" + relativeUriString, UriKind.Relative);
            StreamResourceInfo sriBookInf = new StreamResourceInfo(packageStream, null);
            // Reading through a StreamResourceInfo pulls the named entry, here
            // Document/PageList.xml, out of the zip package.
            StreamResourceInfo sriXmlBook = Application.GetResourceStream(sriBookInf, relURI);
            // A locally opened file is closed on every way out, a failed parse included; a
            // downloaded stream is left as it is.
            using (packageStream as System.IO.FileStream)
            using (StreamReader sr = new StreamReader(sriXmlBook.Stream))
            {
                XDocument document = XDocument.Parse(sr.ReadToEnd());
                // The query is deferred, so every Count(), foreach and ToArray below reruns it and
                // builds new BookPageInfo objects. A missing or non-numeric element makes the
                // explicit casts throw when it runs, first at the Count() check, which lies
                // outside any try.
                IEnumerable<BookPageInfo> pages = from doc in document.Descendants("PageListTable")
                                                  orderby (int)doc.Element("PageNo")
                                                  select new BookPageInfo
                            {
                                PageNo = (int)doc.Element("PageNo"),
                                PagePath = (string)doc.Element("PagePath"),
                                PageType = (int)doc.Element("PageType"),
                                BackColorA = (int)doc.Element("BackColorA"),
                                BackColorR = (int)doc.Element("BackColorR"),
                                BackColorG = (int)doc.Element("BackColorG"),
                                BackColorB = (int)doc.Element("BackColorB"),
                                HAlign = (int)doc.Element("HAlign"),
                                VAlign = (int)doc.Element("VAlign"),
                                Title = (string)doc.Element("Title"),
                                Tag = (string)doc.Element("Tag"),
                                OnMokuji = (bool)doc.Element("OnMokuji")
                            };

                IEnumerable<BookInfo> setting = from doc in document.Descendants("BookSettings")
                                                select new BookInfo
                                                {
                                                    BackColorA = (int)doc.Element("BackColorA"),
                                                    BackColorR = (int)doc.Element("BackColorR"),
                                                    BackColorG = (int)doc.Element("BackColorG"),
                                                    BackColorB = (int)doc.Element("BackColorB"),
                                                    Angle = (int)doc.Element("Angle")
                                                };
                // First() throws if the document has pages but no BookSettings element.
                if (pages.Count() != 0)
                {
                    settings = setting.First();
                }

                if (pages.Count() == 0)
                {
                    // An empty list returns from inside the using block, so SetData, hiding the
                    // loading overlay and the background setup after it do not run.
                    this.progress1.Value = 100;
                    HtmlPage.Window.Alert("ページの読み込みに失敗しました");//ページリストが読み取れずに終了
                    return;
                }
                else
                {
                    int pageNo = 0;
                    // Integer share of the remaining 50 progress points: 3 pages give 16 each,
                    // ending at 98; more than 50 pages give 0. The bar is set to 100 after the
                    // loop either way.
                    int per = 50 / pages.Count();//ページ読み込みの進行度合い
                    List<int> errorList = new List<int>();
                    foreach (BookPageInfo info in pages)
                    {
                        try
                        {
                            // pageNo is the 1-based position in PageNo order, not the PageNo value
                            // itself. It is incremented first, so a page that throws is still
                            // recorded under its own number.
                            pageNo++;

                            if (info.PageType == (int)PageListItemType.IMAGE || info.PageType == (int)PageListItemType.XPS)
                            {//イメージページまたは現時点では静的ファイルを表示するXPS用        
                                // Every page builder reads its entry from the same package stream,
                                // which the using above keeps open until the loop ends.
                                PageType00 page = LoadImagePageFromPackage(pageNo, info, packageStream);
                                this.book.SetPage(page);

                                // The lens book gets its own copy of each page because one element
                                // cannot sit in two books.
                                PageType00 zoomPage = page.MakeChild();
                                this.ZoomBook.SetPage(zoomPage);//PageType00に変換する。

                                // A 180-degree book turns every page in both books, in addition to
                                // the whole control turned after the loop.
                                if (settings.Angle == 180)
                                {
                                    page.Angle180.Begin();
                                    zoomPage.Angle180.Begin();
                                }
                            }
                            else if (info.PageType == (int)PageListItemType.MOVIE)
                            {//ムービーページ
                                PageType01 page = LoadMoviePageFromPackage(pageNo, info, packageStream);
                                this.book.SetPage(page);

                                PageType01 zoomPage = page.MakeChild();
                                this.ZoomBook.SetPage(zoomPage);
                                if (settings.Angle == 180)
                                {
                                    page.Angle180.Begin();
                                    zoomPage.Angle180.Begin();
                                }
                            }
                            else if (info.PageType == (int)PageListItemType.MOKUJI)
                            {//目次ページ、ページリスト全てを渡す。
                                // The table of contents receives the full ordered list so it can
                                // list titles by position.
                                MokujiType01 page = LoadMokujiFromPackage(pageNo, info, pages.ToArray());
                                // Only the main-book page is subscribed here, and a selection
                                // moves the main book.
                                page.PageSelected += new MokujiType01.PageSelectedEventHandler(this.mokuji_PageSelected);
                                this.book.SetPage(page);

                                MokujiType01 zoomPage = page.MakeChild();
                                this.ZoomBook.SetPage(zoomPage);

                                if (settings.Angle == 180)
                                {
                                    page.Angle180.Begin();
                                    zoomPage.Angle180.Begin();
                                }
                            }
                            // Counts each entry handled without an exception, whatever its
                            // PageType; LastButton_Click derives the last sheet from it.
                            _pageCount++;
                            this.progress1.Value += per;
                        }
                        catch (System.Exception)
                        {
                            // A failing page is skipped and the loop continues, so one bad entry
                            // does not stop the rest.
                            errorList.Add(pageNo);
                        }
                    }

                    //エラーハンドリング
                    if (errorList.Count > 0)
                    {
                        // Comparing with the total tells a partial failure from a total one, e.g.
                        // 2 failures of 10 pages versus 10 of 10.
                        if (errorList.Count < pages.Count())
                        {//一ページでも読み込みに成功していた場合
                            HtmlPage.Window.Alert("一部のページの読み込みに失敗しました");
                        }
                        else
                        {//全ページ失敗
                            HtmlPage.Window.Alert("全てのページの読み込みに失敗しました");
                        }
                    }
                }
            }
            this.progress1.Value = 100;
            // Both books are refreshed only after every SetPage call, so they take in the complete
            // page set at once.
            this.book.SetData();//ブック設定更新
            this.ZoomBook.SetData();//ブック設定更新
            this.NowLoadingStory.Stop();
            this.NowLoading.Visibility = Visibility.Collapsed;
            this.ViewClickMark.Begin();
            this.isAngle90 = false;
            if (settings.Angle == 180)
            {
                this.Angle180.Begin();
            }
            else if (settings.Angle == 90)
            {
                // Angle 90 only sets the flag; the swapped layout comes from
                // userControl_SizeChanged.
                this.isAngle90 = true;
            }
            // One brush is shared by the book area and the lens canvas, so the magnified view
            // matches the page background.
            Brush backBrush = new SolidColorBrush(settings.BackColor);
            this.BookGrid.Background = backBrush;
            this.ZoomCanvas.Background = backBrush;
        }

        /// <summary>
        /// リスト情報からPageType00を作成する。
        /// </summary>
        /// <param name="pageNo">ページNo</param>
        /// <param name="dataInfo">リスト情報</param>
        /// <param name="packageStream">パッケージファイル</param>
        public PageType00 LoadImagePageFromPackage(int pageNo, BookPageInfo dataInfo, Stream packageStream)
        {
            // PagePath names an entry inside the same zip package as the page list.
            Uri relURI = new Uri(dataInfo.PagePath, UriKind.Relative);
            StreamResourceInfo sriBookInf = new StreamResourceInfo(packageStream, null);
            StreamResourceInfo sri = Application.GetResourceStream(sriBookInf, relURI);
            BitmapImage bitmap = new BitmapImage();
            bitmap.SetSource(sri.Stream);
            //ページ生成
            PageType00 pageImage = new PageType00();
            pageImage.Target.Source = bitmap;
            // On even-numbered pages values 0 and 2 are swapped: HAlign 0 gives Left on page 3 but
            // Right on page 4. Values other than 0 to 2 leave the image's default alignment.
            if (pageNo % 2 == 0)
            {
                switch (dataInfo.HAlign)
                {
                    case 0://左寄せ
                        pageImage.Target.HorizontalAlignment = HorizontalAlignment.Right;
                        break;
                    case 1://中央寄せ
                        pageImage.Target.HorizontalAlignment = HorizontalAlignment.Center;
                        break;
                    case 2://右寄せ
                        pageImage.Target.HorizontalAlignment = HorizontalAlignment.Left;
                        break;
                }
            }
            else
            {
                switch (dataInfo.HAlign)
                {
                    case 0://左寄せ
                        pageImage.Target.HorizontalAlignment = HorizontalAlignment.Left;
                        break;
                    case 1://中央寄せ
                        pageImage.Target.HorizontalAlignment = HorizontalAlignment.Center;
                        break;
                    case 2://右寄せ
                        pageImage.Target.HorizontalAlignment = HorizontalAlignment.Right;
                        break;
                }
            }
            // Cast straight to the enum: 0 Top, 1 Center, 2 Bottom, 3 Stretch.
            pageImage.Target.VerticalAlignment = (VerticalAlignment)dataInfo.VAlign;
            Brush backBrush = new SolidColorBrush(dataInfo.BackColor);
            // The page and its LayoutRoot both get the brush so no gap shows a different colour.
            pageImage.Background = backBrush;
            pageImage.LayoutRoot.Background = backBrush;
            return pageImage;
        }

        /// <summary>
        /// Builds a movie page the same way as LoadImagePageFromPackage, giving the package entry
        /// stream to SetMovieSource instead of decoding a bitmap, with the same even-page swap of
        /// HAlign.
        /// </summary>
        public PageType01 LoadMoviePageFromPackage(int pageNo, BookPageInfo dataInfo, Stream packageStream)
        {
            Uri relURI = new Uri(dataInfo.PagePath, UriKind.Relative);
            StreamResourceInfo sriBookInf = new StreamResourceInfo(packageStream, null);
            StreamResourceInfo sri = Application.GetResourceStream(sriBookInf, relURI);

            PageType01 pageMovie = new PageType01();
            pageMovie.SetMovieSource(sri.Stream);
            if (pageNo % 2 == 0)
            {
                switch (dataInfo.HAlign)
                {
                    case 0://左寄せ
                        pageMovie.movie.HorizontalAlignment = HorizontalAlignment.Right;
                        break;
                    case 1://中央寄せ
                        pageMovie.movie.HorizontalAlignment = HorizontalAlignment.Center;
                        break;
                    case 2://右寄せ
                        pageMovie.movie.HorizontalAlignment = HorizontalAlignment.Left;
                        break;
                }
            }
            else
            {
                switch (dataInfo.HAlign)
                {
                    case 0://左寄せ
                        pageMovie.movie.HorizontalAlignment = HorizontalAlignment.Left;
                        break;
                    case 1://中央寄せ
                        pageMovie.movie.HorizontalAlignment = HorizontalAlignment.Center;
                        break;
                    case 2://右寄せ
                        pageMovie.movie.HorizontalAlignment = HorizontalAlignment.Right;
                        break;
                }
            }
            pageMovie.movie.VerticalAlignment = (VerticalAlignment)dataInfo.VAlign;
            Brush backBrush = new SolidColorBrush(dataInfo.BackColor);
            pageMovie.Background = backBrush;
            pageMovie.LayoutRoot.Background = backBrush;
            return pageMovie;
        }

        /// <summary>
        /// Builds a table-of-contents page: dataInfo sets only its alignment and background, while
        /// pageList supplies the entries.
        /// </summary>
        public MokujiType01 LoadMokujiFromPackage(int pageNo, BookPageInfo dataInfo, BookPageInfo[] pageList)
        {
            MokujiType01 pageMoku = new MokujiType01();
            // Center stays in effect when HAlign is outside 0 to 2.
            HorizontalAlignment h = HorizontalAlignment.Center;
            VerticalAlignment v = (VerticalAlignment)dataInfo.VAlign;

            Brush backBrush = new SolidColorBrush(dataInfo.BackColor);
            if (pageNo % 2 == 0)
            {
                switch (dataInfo.HAlign)
                {
                    case 0://左寄せ
                        h = HorizontalAlignment.Right;
                        break;
                    case 1://中央寄せ
                        h = HorizontalAlignment.Center;
                        break;
                    case 2://右寄せ
                        h = HorizontalAlignment.Left;
                        break;
                }
            }
            else
            {
                switch (dataInfo.HAlign)
                {
                    case 0://左寄せ
                        h = HorizontalAlignment.Left;
                        break;
                    case 1://中央寄せ
                        h = HorizontalAlignment.Center;
                        break;
                    case 2://右寄せ
                        h = HorizontalAlignment.Right;
                        break;
                }
            }
            pageMoku.SetAlignment(h, v);
            pageMoku.Background = backBrush;
            pageMoku.LayoutRoot.Background = backBrush;

            //ページリストから必要なデータを抜き出す。
            int i = 0;
            // i is the zero-based position in the full sorted list, counting entries left out of
            // the contents. For [cover, contents, chapter with OnMokuji], the chapter is added
            // with 2, which mokuji_PageSelected turns into a sheet.
            foreach (BookPageInfo info in pageList)
            {
                if (info.OnMokuji == true)
                    pageMoku.AddContents(info.Title, i);
                i++;
            }

            return pageMoku;
        }

        //フォワードページ
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            this.book.AnimateToNextPage(300);
        }

        //バックページ
        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            this.book.AnimateToPreviousPage(300);
        }

        //最初のページまで移動
        private void TopButton_Click(object sender, RoutedEventArgs e)
        {
            this.book.CurrentSheetIndex = 0;
        }

        //最後のページまで移動
        private void LastButton_Click(object sender, RoutedEventArgs e)
        {
            // With 7 pages this gives sheet 3 and with 8 pages sheet 4, matching the (index + 1) /
            // 2 pairing used elsewhere.
            this.book.CurrentSheetIndex = this._pageCount / 2;
        }

        //目次から指定のページへ
        private void mokuji_PageSelected(object sender, PageSelectedEventArgs e)
        {
            // Index 0 stays alone on sheet 0 and later indices pair up: 1 and 2 give sheet 1,
            // while 3 and 4 give sheet 2.
            int page = e.PageNo / 2;
            if (e.PageNo % 2 != 0)
            {
                page++;//奇数は手前側のページ数
            }
            this.book.CurrentSheetIndex = page;
        }

        // ブック本体をズーム表示
        private void book_OnPageTurned(int leftPageIndex, int rightPageIndex)
        {
            if (leftPageIndex >= 0)
            {
                // The lens book follows the main book on the same sheet. A left index of 5 gives
                // sheet 3, and a negative index (no left page) falls back to sheet 0.
                this.ZoomBook.CurrentSheetIndex = (leftPageIndex + 1) / 2;
            }
            else
            {
                this.ZoomBook.CurrentSheetIndex = 0;
            }
            IBookPage ibookPage;
            // Both books receive one page per loaded entry, so ZoomBook.PageCount bounds the pages
            // of book as well. Only the two visible pages are made active, and every other page
            // that implements IBookPage is told it is inactive.
            for (int i = 0; i < this.ZoomBook.PageCount; i++)
            {
                ibookPage = this.book.GetPage(i) as IBookPage;
                if (ibookPage != null)
                {
                    if (i == leftPageIndex || i == rightPageIndex)
                        ibookPage.OnActive();
                    else
                        ibookPage.OnNotActive();

                }
            }

        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // _corner is true while the pointer is over a page corner, so a press there turns the
            // page instead of opening the lens.
            if (!this._corner)
            {
                double x = e.GetPosition(this.BookGrid).X;
                double y = e.GetPosition(this.BookGrid).Y;
                PositionLens(x, y);
                this.ZoomCanvas.Visibility = Visibility.Visible;
                (sender as FrameworkElement).CaptureMouse();
                // The mouse is captured first, so move and release events keep arriving even when
                // the pointer leaves the element.
                this._dragging = true;
            }
        }

        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Without the flag, a release after a corner press would hide a lens that was never
            // shown.
            if (this._dragging == true)
            {
                this.ZoomCanvas.Visibility = Visibility.Collapsed;
                (sender as FrameworkElement).ReleaseMouseCapture();
                this._dragging = false;
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (this._dragging == true)
            {
                double x = e.GetPosition(this.BookGrid).X;
                double y = e.GetPosition(this.BookGrid).Y;

                // Coordinates are taken relative to BookGrid but clamped to this control's
                // rendered size, so the lens cannot be dragged past the control's edges.
                if (x < 0.0)
                {
                    x = 0.0;
                }
                else if (x > base.RenderSize.Width)
                {
                    x = base.RenderSize.Width;
                }
                if (y < 0.0)
                {
                    y = 0.0;
                }
                else if (y > base.RenderSize.Height)
                {
                    y = base.RenderSize.Height;
                }
                PositionLens(x, y);
            }
        }

        private void PositionLens(double x, double y)
        {
            // The lens shape and its border share one centre so the outline stays on the magnified
            // area.
            Lens.Center = LensBorder.Center = new Point(x, y);
            Thickness margin = new Thickness();
            // Shifting the scaled canvas by three times the pointer offset keeps the magnified
            // spot under the lens: at x = 100, Left is -300 and Right is 300.
            margin.Left = -_scale * x;
            margin.Right = _scale * x;
            margin.Top = -_scale * y;
            margin.Bottom = _scale * y;
            ZoomCanvas.Margin = margin;
            // At x = 100 the scale centre is -50.
            ZoomScale.CenterX = x / -2;
            ZoomScale.CenterY = y / -2;
        }

        private bool _dragging = false;
        private bool _corner = false;

        private void book_OnPageCornerTurned(bool isOver)
        {
            // Raised by the book while the pointer enters or leaves a page corner;
            // LayoutRoot_MouseLeftButtonDown checks it.
            this._corner = isOver;
        }

        private void userControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // For a 90-degree book the layout is sized with the parent's height as width and its
            // width as height, so it fills the parent once rotated. For other angles, size changes
            // are left to normal layout.
            if (isAngle90 == true)
            {
                this.LayoutRoot.Width = (double)LayoutRoot.Parent.GetValue(Grid.ActualHeightProperty);
                this.LayoutRoot.Height = (double)LayoutRoot.Parent.GetValue(Grid.ActualWidthProperty);
            }
        }

        private void FullScreen_Click(object sender, RoutedEventArgs e)
        {
            contentObject.IsFullScreen = !contentObject.IsFullScreen;
            // The branch reads the property back after toggling it, so it follows the state the
            // plugin actually reports.
            if (contentObject.IsFullScreen)
            {
                orgWidth = this.Width;
                orgHeight = this.Height;
                // NaN means auto size, letting the control stretch to the full screen; the saved
                // size is restored on leaving.
                this.Width = double.NaN;
                this.Height = double.NaN;
            }
            else
            {
                this.Width = orgWidth;
                this.Height = orgHeight;
            }
        }

        private void CtrlPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            // Changes to the named visual state with transitions when the pointer is over the
            // control panel.
            VisualStateManager.GoToState(this, "MouseIn", true);
        }

        private void CtrlPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseOut", true);
        }

        //コントローラのボタンサイズ指定は非表示をDoubleで指定する。
        //0より大きい場合は表示する。
        private void SetCtrlBtSize(double size)
        {
            try
            {
                // A size of zero or less hides the buttons and their spacers but keeps their last
                // sizes. The Dummy spacers take the same width, so the side columns stay balanced.
                if (size > 0)
                {//表示
                    this.ButtonPageTop.Width = size;
                    this.ButtonPageTop.Height = size;
                    this.ButtonPageLast.Width = size;
                    this.ButtonPageLast.Height = size;
                    this.ButtonPagePrev.Width = size;
                    this.ButtonPagePrev.Height = size;
                    this.ButtonPageNext.Width = size;
                    this.ButtonPageNext.Height = size;
                    this.CtrlGridL.Visibility = Visibility.Visible;
                    this.CtrlGridR.Visibility = Visibility.Visible;

                    this.FullScreen.Width = size;
                    this.FullScreen.Height = size;
                    this.FullScreen.Visibility = Visibility.Visible;

                    this.DummyLeft.Width = size;
                    this.DummyRight.Width = size;
                    this.DummyLeft.Visibility = Visibility.Visible;
                    this.DummyRight.Visibility = Visibility.Visible;
                }
                else
                {//非表示。(0を指定した場合)
                    this.CtrlGridL.Visibility = Visibility.Collapsed;
                    this.CtrlGridR.Visibility = Visibility.Collapsed;
                    this.FullScreen.Visibility = Visibility.Collapsed;
                    this.DummyLeft.Visibility = Visibility.Collapsed;
                    this.DummyRight.Visibility = Visibility.Collapsed;
                }
            }
            catch
            { }
        }

        //ボタンの表示を切りかえ　ON
        private void ButtonOnOffToggle_Checked(object sender, RoutedEventArgs e)
        {
            ToggleButton button = sender as ToggleButton;
            // The null check skips resizing when the slider field has not been set yet; the
            // caption is still updated.
            if (this.ButtonSizeSlider != null)
                SetCtrlBtSize(this.ButtonSizeSlider.Value);
            button.Content = "ボタン非表示";
        }

        //ボタンの表示を切りかえ　OFF
        private void ButtonOnOffToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            ToggleButton button = sender as ToggleButton;
            if (this.ButtonSizeSlider != null)
                SetCtrlBtSize(0);
            button.Content = "ボタン表示";
        }

        //ボタンサイズ切りかえ。スライド式
        private void ButtonSizeSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (this.ButtonOnOffToggle != null)
            {
                // While the buttons are hidden, slider moves only change the value, which is
                // applied the next time they are shown.
                if (this.ButtonOnOffToggle.IsChecked == true)   //ボタンが表示中であれば
                    SetCtrlBtSize(this.ButtonSizeSlider.Value); //ボタンサイズを変更する。
            }
        }

        //自動送りを開始、止める
        private void AutoPlayToggle_Checked(object sender, RoutedEventArgs e)
        {
            ToggleButton button = sender as ToggleButton;
            button.Content = "自動送りoff";
            if (this.AutoPlaySlider != null)
            {
                // Truncated to whole seconds: a slider value of 4.7 gives 4.
                int duration = (int)this.AutoPlaySlider.Value;
                if (this.autoPlayTimer != null)
                {
                    // Stopping before changing Duration restarts the countdown from zero with the
                    // new length.
                    this.autoPlayTimer.Stop();
                    this.autoPlayTimer.Duration = new Duration(TimeSpan.FromSeconds(duration));
                    this.autoPlayTimer.Begin();
                }

                // Manual page turning and the navigation buttons are disabled while pages advance
                // on their own. If the slider is not set, the timer does not start and these stay
                // enabled.
                this.book.IsEnabled = false;
                this.ButtonPageTop.IsEnabled = false;
                this.ButtonPagePrev.IsEnabled = false;
                this.ButtonPageNext.IsEnabled = false;
                this.ButtonPageLast.IsEnabled = false;
            }
        }

        //自動送りを開始、止める
        private void AutoPlayToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            ToggleButton button = sender as ToggleButton;
            button.Content = "自動送りon";
            if (this.autoPlayTimer != null)
            {
                this.autoPlayTimer.Stop();
            }
            // Controls are re-enabled even if the timer was never started.
            this.book.IsEnabled = true;
            this.ButtonPageTop.IsEnabled = true;
            this.ButtonPagePrev.IsEnabled = true;
            this.ButtonPageNext.IsEnabled = true;
            this.ButtonPageLast.IsEnabled = true;
        }

        //自動送りの時間変更を反映
        private void AutoPlaySlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (this.AutoPlayTime != null)
            {
                int duration = (int)this.AutoPlaySlider.Value;
                // The label always follows the slider, but the timer is only restarted while
                // auto-advance is on, and the restart resets its countdown.
                this.AutoPlayTime.Text = duration + "秒";
                if (this.AutoPlayToggle != null)
                {
                    if (this.AutoPlayToggle.IsChecked == true)
                    {
                        if (this.autoPlayTimer != null)
                        {
                            this.autoPlayTimer.Stop();
                            this.autoPlayTimer.Duration = new Duration(TimeSpan.FromSeconds(duration));
                            this.autoPlayTimer.Begin();
                        }
                    }
                }
            }
        }

        //自動送りの再生終了時のイベント
        private void autoPlayTimer_Completed(object sender, EventArgs e)
        {
            Storyboard story = sender as Storyboard;
            // After the toggle is switched off, a pending completion does nothing and the timer is
            // not restarted.
            if (this.AutoPlayToggle.IsChecked == true)
            {
                // With 8 pages the sheets run from 0 to 4: sheet 3 advances to 4, and at sheet 4
                // the test 5 <= 4 fails, so the book jumps back to sheet 0.
                if (this.book.CurrentSheetIndex + 1 <= this.book.PageCount / 2)
                {
                    this.book.AnimateToNextPage(500);
                }
                else
                {
                    this.book.CurrentSheetIndex = 0;
                }
                // Beginning the same Storyboard again repeats the countdown, so pages keep turning
                // until the toggle is cleared.
                story.Begin();
            }
        }
    }
}
