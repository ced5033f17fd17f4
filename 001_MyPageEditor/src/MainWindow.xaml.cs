/*
 * Builds a page list from book, XPS, image and movie files, lets the user reorder, split, retitle
 * and style the pages, and then writes a zipped book file with the viewer files and an HTML host
 * page beside it. All page state lives in the shared PageItemCollection taken from the window
 * resources. Handlers change it through AddNewPage, RemovePage, InsertPage and AddPage, and call
 * ResetPageNo after each move, split and delete. The build runs on a BackgroundWorker:
 * ButtonMakeBook_Click disables the window, _worker_DoWork packs and copies, and
 * _worker_ProgressChanged re-enables the window when it sees 100 or a negative value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;

namespace MyPageEditor
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Filters in the "description|pattern" form used by the file dialogs. Each load handler
        /// assigns one to _OpenDlg.Filter before showing it, because one dialog instance serves
        /// every file type.
        /// </summary>
        const string _filterBook = "舞頁 Book (*.book)|*.book";
        const string _filterXPS = "XPS Document (*.xps)|*.xps";
        const string _filterImage = "Image File (*.jpg, *.png)|*.jpg;*.jpeg;*.png";
        const string _filterMovie = "Movie File (*.wmv, *.avi)|*.wmv;*.avi";
        const string _filterAudio = "Audio File (*.wma, *.mp3)|*.wma;*.mp3";
        /// <summary>
        /// These relative paths are resolved twice in _worker_DoWork: against the Resource folder
        /// next to the program as the source, and against the chosen book's folder as the target.
        /// The xap path includes a subfolder, which is created before the copy.
        /// </summary>
        const string _xapFile = @"ClientBin\MyPageViewer.xap";
        const string _htmlFile = @"TestPage.html";
        const string _jsFile = @"Silverlight.js";

        /// <summary>
        /// The instance comes from the ObjectDataProvider resource in the constructor. Handlers
        /// index it with PageList.SelectedIndex, so they assume its order matches the list box
        /// items one for one.
        /// </summary>
        PageListItemCollection PageItemCollection;
        /// <summary>
        /// Reused by every load handler, so FileName and Filter are reset before each use;
        /// otherwise the previous choice and filter would carry over.
        /// </summary>
        System.Windows.Forms.OpenFileDialog _OpenDlg;
        System.Windows.Forms.SaveFileDialog _SaveDlg;
        /// <summary>
        /// Runs the book build off the UI thread. It does not support cancellation, so once started
        /// the window stays disabled until progress reports 100 or a negative value.
        /// </summary>
        BackgroundWorker _worker;
        /// <summary>
        /// True when the size boxes hold pixels, false for percent. _worker_DoWork reads it to
        /// choose the "px" or "%" suffix for the HTML template.
        /// </summary>
        bool _sizeModePixel;

        /// <summary>
        /// 初期化
        /// </summary>
        public MainWindow()
        {
            // Must come first: the resources and named controls used below are created by it.
            InitializeComponent();

            // ページリスト使用開始
            PageItemCollection = (PageListItemCollection)((ObjectDataProvider)this.Resources["PageItemCollection"]).Data;
            // ページがある間だけ目次追加ボタンを表示（追加・削除では IsDataIn、Clear では Count が通知される）
            ((INotifyPropertyChanged)PageItemCollection).PropertyChanged += (s, e) =>
                AddContentsPage.Visibility = PageItemCollection.IsDataIn ? Visibility.Visible : Visibility.Hidden;

            // OpenFileDialog
            _OpenDlg = new System.Windows.Forms.OpenFileDialog();
            _OpenDlg.AddExtension = true;
            _OpenDlg.CheckFileExists = true;
            _OpenDlg.CheckPathExists = true;

            // SaveFileDialog
            _SaveDlg = new System.Windows.Forms.SaveFileDialog();
            // The save dialog only ever produces book files, so its filter is set once here
            // instead of per use.
            _SaveDlg.Filter = _filterBook;
            _SaveDlg.AddExtension = true;

            // BackGroundWorker
            _worker = new BackgroundWorker();
            // BackgroundWorker raises ProgressChanged through the context captured at
            // RunWorkerAsync. Started from a click, that is the UI thread, which lets the handler
            // touch controls.
            _worker.ProgressChanged += _worker_ProgressChanged;
            _worker.DoWork += _worker_DoWork;
            // Without this, ReportProgress in _worker_DoWork throws InvalidOperationException.
            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = false;

            // 画面パラメータ初期化
            radioButtonL.IsChecked = true;
            sizeModePer.IsChecked = true;
            // Set explicitly so percent mode holds even before any Checked handler has run.
            _sizeModePixel = false;
            // The background starts as white, as a new book does.
            bookBgColor.SelectedColor = Colors.White;

            // ページ編集フォーム非表示
            EditPageTab.Visibility = Visibility.Hidden;
            // Stays hidden until the collection reports pages through the PropertyChanged handler
            // above.
            AddContentsPage.Visibility = Visibility.Hidden;
        }

        #region リンククリック 会社HP、ブログページを開く

        /// <summary>
        /// リンククリック（会社）
        /// </summary>
        private void OnHyperlinkClick1(
            object sender,
            RoutedEventArgs e)
        {
            // Process.Start with a URL opens it through the shell's default handler. Any exception
            // is swallowed, so a failed launch leaves the editor running.
            try
            {
                Process.Start("http://www.company.example/");
            }
            catch
            {
            }
        }

        /// <summary>
        /// リンククリック（ブログ）
        /// </summary>
        private void OnHyperlinkClick2(
            object sender,
            RoutedEventArgs e)
        {
            // Same pattern as OnHyperlinkClick1: any launch failure is ignored.
            try
            {
                Process.Start("http://blog.company.example/");
            }
            catch
            {
            }
        }

        #endregion

        #region ページ一覧操作

        #region 各ファイルのページ追加

        /// <summary>
        /// 既存のブックファイル（.book）のページを読み込む
        /// </summary>
        private void LoadBookButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            // Cleared so the previous selection is not offered again.
            _OpenDlg.FileName = "";
            _OpenDlg.Filter = _filterBook;
            if (_OpenDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            // Loading a book replaces the current pages rather than appending to them, so the user
            // confirms first. Answering No leaves everything unchanged.
            if (PageItemCollection.Count > 0)
            {
                if (System.Windows.MessageBox.Show("現在のブックを破棄してもよろしいですか？", "確認", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                PageItemCollection.Clear();
            }

            // AddNewPage runs synchronously on the UI thread. Disabling the window and showing the
            // modeless wait window blocks input until the call returns.
            this.IsEnabled = false;
            WaitWindow dlg = new WaitWindow();
            dlg.Owner = this;
            dlg.Show();

            // ページ読み込み
            PageItemCollection.AddNewPage(PageListItemType.BOOK, _OpenDlg.FileName);
            // The loaded angle drives the radio buttons: exactly 180 selects the right button, and
            // any other value selects the left one.
            if (PageItemCollection.BookAngle != 180)
                radioButtonL.IsChecked = true;
            else
                radioButtonR.IsChecked = true;

            // Shows the loaded book's background color; bookBgColor_ColorChanged writes the
            // picker's changes back to BookBG.
            bookBgColor.SelectedColor = PageItemCollection.BookBG;

            dlg.Close();

            this.IsEnabled = true;
            // The guard keeps an empty list from being indexed at -1.
            if (PageList.Items.Count > 0)
                PageList.ScrollIntoView(PageList.Items[PageList.Items.Count - 1]);
        }

        /// <summary>
        /// 既存のXPSファイル（.xps）のページを読み込む
        /// </summary>
        private void LoadXpsButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            // ファイル選択
            _OpenDlg.FileName = "";
            // FileName was cleared on the line above for the same reason as in
            // LoadBookButton_Click.
            _OpenDlg.Filter = _filterXPS;
            if (_OpenDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            // XPSRender設定
            XpsRenderConfig xrcDlg = new XpsRenderConfig();
            xrcDlg.Owner = this;
            xrcDlg.RenderMode = PageItemCollection.XpsRenderMode;
            xrcDlg.ShowDialog();
            // DialogResult is bool?, so both null (closed) and false cancel the import, and the
            // stored mode stays unchanged.
            if (xrcDlg.DialogResult != true)
                return;
            PageItemCollection.XpsRenderMode = xrcDlg.RenderMode;

            // The window is disabled and a wait window shown for the synchronous load, as in
            // LoadBookButton_Click.
            this.IsEnabled = false;
            WaitWindow dlg = new WaitWindow();
            dlg.Owner = this;
            dlg.Show();

            // ページ読み込み
            PageItemCollection.AddNewPage(PageListItemType.XPS, _OpenDlg.FileName);

            dlg.Close();

            this.IsEnabled = true;
            // Scrolls to the last list item; guarded for an empty list.
            if (PageList.Items.Count > 0)
                PageList.ScrollIntoView(PageList.Items[PageList.Items.Count - 1]);
        }

        /// <summary>
        /// 画像ファイルのページを追加する
        /// </summary>
        private void LoadImageButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            // Same pick, wait and scroll sequence as the XPS loader, without a render step.
            _OpenDlg.FileName = "";
            _OpenDlg.Filter = _filterImage;
            if (_OpenDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            // Input is blocked while AddNewPage decodes the image on the UI thread.
            this.IsEnabled = false;
            WaitWindow dlg = new WaitWindow();
            dlg.Owner = this;
            dlg.Show();

            // ページ読み込み
            PageItemCollection.AddNewPage(PageListItemType.IMAGE, _OpenDlg.FileName);

            dlg.Close();

            this.IsEnabled = true;
            if (PageList.Items.Count > 0)
                PageList.ScrollIntoView(PageList.Items[PageList.Items.Count - 1]);
        }

        /// <summary>
        /// ビデオファイルのページを追加する
        /// </summary>
        private void LoadMovieButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            // Same sequence again, with the movie filter; PageList_MouseDoubleClick later plays
            // the page from FullPath.
            _OpenDlg.FileName = "";
            _OpenDlg.Filter = _filterMovie;
            if (_OpenDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            // Input is blocked while AddNewPage runs.
            this.IsEnabled = false;
            WaitWindow dlg = new WaitWindow();
            dlg.Owner = this;
            dlg.Show();

            // ページ読み込み
            PageItemCollection.AddNewPage(PageListItemType.MOVIE, _OpenDlg.FileName);

            dlg.Close();

            this.IsEnabled = true;
            if (PageList.Items.Count > 0)
                PageList.ScrollIntoView(PageList.Items[PageList.Items.Count - 1]);
        }

        #endregion

        /// <summary>
        /// 目次ページの追加
        /// </summary>
        private void AddContentsPage_Click(
            object sender,
            RoutedEventArgs e)
        {
            // 目次ページが存在する場合はスルー
            foreach (PageListItem rec in PageItemCollection)
            {
                // Only one MOKUJI page is kept; a repeat click returns silently without adding
                // anything.
                if (rec.PageType == PageListItemType.MOKUJI)
                    return;
            }
            // 目次ページ追加
            PageItemCollection.AddNewPage(PageListItemType.MOKUJI, string.Empty);
            // Guarded so an empty list is never indexed at -1.
            if (PageList.Items.Count > 0)
            {
                PageList.ScrollIntoView(PageList.Items[PageList.Items.Count - 1]);
                // Index Items.Count - 1 assumes the new page was appended last and that the list
                // and the collection have the same count. That page is then centred horizontally.
                PageListItem pageItem = PageItemCollection[PageList.Items.Count - 1];
                pageItem.HAlign = PageHorizontalAlignment.Center;
            }
        }

        #region ページの分割（A4分割）

        /// <summary>
        /// Replaces the selected page with two IMAGE pages, holding its left and right halves, at
        /// the same position.
        /// </summary>
        private void DivLR_Click(object sender, RoutedEventArgs e)
        {
            // ページリスト
            PageListItem currentItem = Div_GetSelectedItem();
            if (currentItem == null)
                return;

            // 分割
            int currentIndex = PageList.SelectedIndex;
            // The page's stored bytes are decoded as a GDI+ image. XPS pages take this path too,
            // because Div_GetSelectedItem rejects only MOVIE and UNKNOWN.
            System.Drawing.Image orgImage = System.Drawing.Image.FromStream(currentItem.RawData);

            // The left half gets floor(width/2) and the right half the rest, so no column is lost.
            // For example, width 1001 gives a left half of 500 and a right half of 501.
            Bitmap newImage_L = new Bitmap(orgImage.Width / 2, orgImage.Height);
            Bitmap newImage_R = new Bitmap(orgImage.Width - newImage_L.Width, orgImage.Height);
            using (Graphics g = Graphics.FromImage(newImage_L))
            {
                // The source is columns 0 up to width/2, drawn 1:1 into the left bitmap.
                RectangleF srcRect = new RectangleF(0, 0, orgImage.Width/2, orgImage.Height);
                RectangleF dstRect = new RectangleF(0, 0, newImage_L.Width, newImage_L.Height);
                g.DrawImage(orgImage, dstRect, srcRect, GraphicsUnit.Pixel);
            }

            using (Graphics g = Graphics.FromImage(newImage_R))
            {
                // The source starts at width/2 and spans the remainder. For width 1001 that is x =
                // 500 with a width of 501.
                RectangleF srcRect = new RectangleF(orgImage.Width/2, 0, orgImage.Width - newImage_L.Width, orgImage.Height);
                RectangleF dstRect = new RectangleF(0, 0, newImage_R.Width, newImage_R.Height);
                g.DrawImage(orgImage, dstRect, srcRect, GraphicsUnit.Pixel);
            }

            // add pages
            MemoryStream stream_1 = new MemoryStream();
            MemoryStream stream_2 = new MemoryStream();
            // Both halves are encoded as PNG whatever the source format, matching the ".png" names
            // below. The streams stay open because the new PageListItem objects take them as page
            // data.
            newImage_L.Save(stream_1, System.Drawing.Imaging.ImageFormat.Png);
            newImage_R.Save(stream_2, System.Drawing.Imaging.ImageFormat.Png);
            // The GDI+ images are released once their bytes are in the streams.
            orgImage.Dispose();
            newImage_L.Dispose();
            newImage_R.Dispose();

            // Names the half "L_" + the original base name + ".png", so "scan.jpg" becomes
            // "L_scan.png". _worker_DoWork takes the resource extension and MIME type from this
            // name.
            string file_1 = "L_" + System.IO.Path.GetFileNameWithoutExtension(currentItem.FileName) + ".png";
            // Each new page gets its own fresh row from the shared table rather than sharing the
            // original page's row.
            var recItem_1 = PageItemCollection.PageListTable.NewPageListTableRow();
            PageListItem page1 = new PageListItem(recItem_1, PageListItemType.IMAGE, stream_1, file_1);
            page1.PageTitle = "L_" + currentItem.PageTitle;
            // Only the background color is copied. Alignment and the MOKUJI flag take whatever
            // defaults PageListItem gives.
            page1.BackColor = currentItem.BackColor;

            string file_2 = "R_" + System.IO.Path.GetFileNameWithoutExtension(currentItem.FileName) + ".png";
            var recItem_2 = PageItemCollection.PageListTable.NewPageListTableRow();
            PageListItem page2 = new PageListItem(recItem_2, PageListItemType.IMAGE, stream_2, file_2);
            page2.PageTitle = "R_" + currentItem.PageTitle;
            page2.BackColor = currentItem.BackColor;

            // remove current
            PageItemCollection.RemovePage(currentItem);
            // currentIndex was captured before the removal, so inserting at that index puts page1
            // where the original was and page2 right after it.
            PageItemCollection.InsertPage(currentIndex, page1);
            PageItemCollection.InsertPage(currentIndex + 1, page2);

            PageList.ScrollIntoView(page1);
            // Renumbers the pages, because the list grew by one in the middle.
            ResetPageNo();
        }

        /// <summary>
        /// Same as DivLR_Click, but splits into top and bottom halves.
        /// </summary>
        private void DivTB_Click(object sender, RoutedEventArgs e)
        {
            // ページリスト
            PageListItem currentItem = Div_GetSelectedItem();
            if (currentItem == null)
                return;

            // 分割
            int currentIndex = PageList.SelectedIndex;
            System.Drawing.Image orgImage = System.Drawing.Image.FromStream(currentItem.RawData);

            // The top half gets floor(height/2) and the bottom half the rest. For example, height
            // 7 gives a top of 3 rows and a bottom of 4.
            Bitmap newImage_T = new Bitmap(orgImage.Width, orgImage.Height / 2);
            Bitmap newImage_B = new Bitmap(orgImage.Width, orgImage.Height - newImage_T.Height);
            using (Graphics g = Graphics.FromImage(newImage_T))
            {
                RectangleF srcRect = new RectangleF(0, 0, orgImage.Width, orgImage.Height/2);
                RectangleF dstRect = new RectangleF(0, 0, newImage_T.Width, newImage_T.Height);
                g.DrawImage(orgImage, dstRect, srcRect, GraphicsUnit.Pixel);
            }

            using (Graphics g = Graphics.FromImage(newImage_B))
            {
                // The source starts at row height/2. For height 7 that is y = 3 with a height of
                // 4.
                RectangleF srcRect = new RectangleF(0, orgImage.Height/2, orgImage.Width, orgImage.Height - newImage_T.Height);
                RectangleF dstRect = new RectangleF(0, 0, newImage_B.Width, newImage_B.Height);
                g.DrawImage(orgImage, dstRect, srcRect, GraphicsUnit.Pixel);
            }

            // add pages
            MemoryStream stream_1 = new MemoryStream();
            MemoryStream stream_2 = new MemoryStream();
            // Both halves are stored as PNG, and the streams are handed to the new pages below.
            newImage_T.Save(stream_1, System.Drawing.Imaging.ImageFormat.Png);
            newImage_B.Save(stream_2, System.Drawing.Imaging.ImageFormat.Png);
            orgImage.Dispose();
            newImage_T.Dispose();
            newImage_B.Dispose();

            // For example, "scan.jpg" becomes "T_scan.png" and "B_scan.png".
            string file_1 = "T_" + System.IO.Path.GetFileNameWithoutExtension(currentItem.FileName) + ".png";
            var recItem_1 = PageItemCollection.PageListTable.NewPageListTableRow();
            PageListItem page1 = new PageListItem(recItem_1, PageListItemType.IMAGE, stream_1, file_1);
            page1.PageTitle = "T_" + currentItem.PageTitle;
            page1.BackColor = currentItem.BackColor;

            string file_2 = "B_" + System.IO.Path.GetFileNameWithoutExtension(currentItem.FileName) + ".png";
            var recItem_2 = PageItemCollection.PageListTable.NewPageListTableRow();
            PageListItem page2 = new PageListItem(recItem_2, PageListItemType.IMAGE, stream_2, file_2);
            page2.PageTitle = "B_" + currentItem.PageTitle;
            page2.BackColor = currentItem.BackColor;

            // remove current
            PageItemCollection.RemovePage(currentItem);
            // Insertion works as in DivLR_Click: the top half takes the original position and the
            // bottom half follows it.
            PageItemCollection.InsertPage(currentIndex, page1);
            PageItemCollection.InsertPage(currentIndex + 1, page2);

            PageList.ScrollIntoView(page1);
            ResetPageNo();
        }

        /// <summary>
        /// Returns the selected page when it can be split. It returns null with no message when
        /// nothing is selected, and null after an error box for MOVIE and UNKNOWN pages.
        /// </summary>
        private PageListItem Div_GetSelectedItem()
        {
            if (PageList.Items.Count == 0 || PageList.SelectedIndex == -1)
                return null;

            int index = PageList.SelectedIndex;
            PageListItem currentItem = PageItemCollection[index];

            if (currentItem.PageType == PageListItemType.MOVIE ||
                currentItem.PageType == PageListItemType.UNKNOWN)
            {
                System.Windows.MessageBox.Show("この種類のページは分割できません。", "エラー");
                return null;
            }
            return currentItem;
        }

        #endregion

        #region ページの設定変更

        /// <summary>
        /// ページの設定を変更する
        /// </summary>
        private void SetButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            // Does nothing when no page is selected.
            if (PageList.SelectedIndex >= 0)
            {
                // With SetAllCheck on, the title and MOKUJI flag still go only to the selected
                // page, while alignment and background color are applied to every page.
                if (SetAllCheck.IsChecked == true)
                {
                    PageListItem current = PageList.SelectedItem as PageListItem;
                    current.PageTitle = PageTitle.Text;
                    current.OnMokuji = (CheckMokuji.IsChecked == true);
                    // The loop includes the selected page, so it receives the shared settings too.
                    foreach (PageListItem item in PageItemCollection)
                    {
                        SetSetting(item);
                    }
                }
                else
                {
                    PageListItem item = PageList.SelectedItem as PageListItem;
                    item.PageTitle = PageTitle.Text;
                    item.OnMokuji = (CheckMokuji.IsChecked == true);
                    SetSetting(item);
                }
            }
        }

        private void SetSetting(PageListItem item)
        {
            // Combo box indexes are cast straight to the enums, so the HAlign and VAlign items
            // must follow the enums' declaration order. PageList_SelectionChanged applies the
            // reverse cast.
            item.HAlign = (PageHorizontalAlignment)HAlign.SelectedIndex;
            item.VAlign = (System.Windows.VerticalAlignment)VAlign.SelectedIndex;
            item.BackColor = PageBgColor.SelectedColor;
        }

        /// <summary>
        /// ブックの角度を変更する
        /// </summary>
        private void radioButtonL_Checked(
            object sender,
            RoutedEventArgs e)
        {
            // 0 marks the left-bound book. LoadBookButton_Click maps any angle other than 180 back
            // to this button.
            PageItemCollection.BookAngle = 0;
        }

        /// <summary>
        /// ブックの角度を変更する
        /// </summary>
        private void radioButtonR_Checked(
            object sender,
            RoutedEventArgs e)
        {
            // 180 marks the right-bound book, the only value that LoadBookButton_Click maps to
            // this button.
            PageItemCollection.BookAngle = 180;
        }

        /// <summary>
        /// ブックの背景色を変更する
        /// </summary>
        private void bookBgColor_ColorChanged(
            object sender,
            Zenbedex.Calvolor.WPF.UI.ColorChangeEventArgs e
            )
        {
            // Stored on the collection. LoadBookButton_Click reads the same property back after a
            // load.
            PageItemCollection.BookBG = e.NewColor;
        }

        /// <summary>
        /// サイズモードの変更
        /// </summary>
        private void sizeModePer_Checked(
            object sender,
            RoutedEventArgs e)
        {
            // In percent mode the size boxes are capped at 100; pixel mode lifts the cap.
            sizeWidth.MaxValue = 100;
            sizeHeight.MaxValue = 100;
            _sizeModePixel = false;
        }

        /// <summary>
        /// サイズモードの変更
        /// </summary>
        private void sizeModePixel_Checked(
            object sender,
            RoutedEventArgs e)
        {
            // Pixel mode allows any size up to decimal.MaxValue.
            sizeWidth.MaxValue = decimal.MaxValue;
            sizeHeight.MaxValue = decimal.MaxValue;
            _sizeModePixel = true;
        }

        #endregion

        #region ブック作成開始

        /// <summary>
        /// ブック作成開始
        /// </summary>
        private void ButtonMakeBook_Click(
            object sender,
            RoutedEventArgs e)
        {       
            // Nothing happens unless a target file is chosen.
            if (_SaveDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                statusProgress.Value = 0;
                // Disabling the window also stops a second start: RunWorkerAsync throws while the
                // worker is busy. Only _worker_ProgressChanged re-enables the window.
                this.IsEnabled = false;
                // 非同期ブック作成開始 _worker_DoWorkへ
                _worker.RunWorkerAsync(_SaveDlg.FileName);
            }
        }

        /// <summary>
        /// 非同期ブック作成
        /// </summary>
        private void _worker_DoWork(
            object sender,
            DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            string bookFile = e.Argument as string;
            // The step is 100 / (Count + 1) in integer division, and the extra slot also avoids
            // dividing by zero on an empty list. For example, 3 pages give 25, reported as 25, 50
            // and 75. The loop never reaches 100, so 100 comes only after the HTML is written.
            // Above 99 pages the step is 0.
            int progBase = 100 / (PageItemCollection.Count+1);
            try
            {
                // ブックファイル（zip）に梱包
                using (ZipPackager zip = new ZipPackager(bookFile))
                {
                    // 梱包作成
                    MyPageEditor.Classes.BookData bookData = PageItemCollection.BookData;
                    // The book's page table is rebuilt on every build.
                    MyPageEditor.Classes.BookData.PageListTableDataTable pageList = bookData.PageListTable;
                    // The table is cleared and refilled in current list order, so the XML order
                    // equals the page order.
                    pageList.Rows.Clear();
                    for (int i = 0; i < PageItemCollection.Count; i++)
                    {
                        PageListItem record = PageItemCollection[i];
                        MyPageEditor.Classes.BookData.PageListTableRow pageRec = record.PageListTableRow;
                        // MOKUJI and UNKNOWN pages still get a row but no packed file.
                        if (record.PageType != PageListItemType.MOKUJI &&
                            record.PageType != PageListItemType.UNKNOWN)
                        {
                            // The resource name is "Resource\Page", the 1-based position and the
                            // original extension. For example, the third page "scan.png" becomes
                            // "Resource\Page3.png".
                            string resource = @"Resource\Page" +
                                Convert.ToString(i + 1) +
                                Path.GetExtension(record.FileName);
                            // The MIME type comes from the resource name's extension through
                            // System.Web.MimeMapping.
                            zip.AddFile(resource, record.RawData, System.Web.MimeMapping.GetMimeMapping(resource));
                            // The path stored in the row uses forward slashes, while the name
                            // passed to the zip above keeps backslashes.
                            pageRec.PagePath = resource.Replace(@"\", "/");
                        }
                        pageList.AddPageListTableRow(pageRec);

                        // Reports one step after each page.
                        worker.ReportProgress(progBase * (i + 1));
                    }
                    // The page table is serialized in memory and packed as Document/PageList.xml.
                    MemoryStream xmlStream = new MemoryStream();
                    bookData.WriteXml(xmlStream);
                    zip.AddFile("Document/PageList.xml", xmlStream, "text/xml");
                    xmlStream.Close();

                    // The zip is finished before the viewer files are written beside it.
                    zip.Close();
                }

                // xapをコピープログラムのlocationから
                string loc = Path.GetDirectoryName(Application.ResourceAssembly.Location);
                string resDir = Path.Combine(loc, "Resource");

                string locBook = Path.GetDirectoryName(bookFile);
                // Creates the ClientBin subfolder next to the book; CreateDirectory does nothing
                // when it already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(locBook, _xapFile)));
                // Overwrite is true, so rebuilding into the same folder replaces the old copies.
                File.Copy(Path.Combine(resDir, _xapFile), Path.Combine(locBook, _xapFile), true);
                File.Copy(Path.Combine(resDir, _jsFile), Path.Combine(locBook, _jsFile), true);

                // Reads the HTML template, which holds --width--, --height-- and --book--
                // placeholders.
                using (FileStream fstrm = new FileStream(Path.Combine(resDir, _htmlFile), FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader sr = new StreamReader(fstrm))
                    {
                        string htmlstr = sr.ReadToEnd();
                        sr.Dispose();
                        fstrm.Dispose();

                        // Appends the unit to each size. For example, 80 in percent mode gives
                        // "80%", and 640 in pixel mode gives "640px".
                        if (!_sizeModePixel)
                        {
                            htmlstr = htmlstr.Replace("--width--", sizeWidth.Value.ToString() + "%");
                            htmlstr = htmlstr.Replace("--height--", sizeHeight.Value.ToString() + "%");
                        }
                        else
                        {
                            htmlstr = htmlstr.Replace("--width--", sizeWidth.Value.ToString()+"px");
                            htmlstr = htmlstr.Replace("--height--", sizeHeight.Value.ToString()+"px");
                        }
                        // Only the file name is inserted, because the HTML is written into the
                        // same folder as the book.
                        htmlstr = htmlstr.Replace("--book--", Path.GetFileName(bookFile));

                        // The HTML is named after the book, so "mybook.book" gives "mybook.html".
                        // FileMode.Create truncates an existing file.
                        using (FileStream fstrmOut = new FileStream(
                            Path.Combine(locBook, Path.ChangeExtension(Path.GetFileNameWithoutExtension(bookFile), "html")),
                            FileMode.Create, FileAccess.ReadWrite))
                        {
                            using (StreamWriter sw = new StreamWriter(fstrmOut))
                            {
                                sw.Write(htmlstr);
                                sw.Close();
                                sw.Dispose();
                                fstrmOut.Dispose();

                                // The only place that reports 100; _worker_ProgressChanged treats
                                // this value as success.
                                worker.ReportProgress(100);
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Any failure in packing, copying or writing shows the full exception text.
                // Reporting -1 lets the progress handler re-enable the window.
                System.Windows.MessageBox.Show(err.ToString(), "Error");
                worker.ReportProgress(-1);
            }
        }

        // ステータス表示部分
        private void _worker_ProgressChanged(
            object sender,
            ProgressChangedEventArgs e)
        {
            // 100 means success and a negative value means failure. In both cases the window is
            // re-enabled and the bar is reset; other values only move the bar.
            statusProgress.Value = e.ProgressPercentage;
            if (e.ProgressPercentage == 100)
            {
                this.IsEnabled = true;
                System.Windows.MessageBox.Show("ブックの変換およびHTMLページの雛型を作成しました。", "Success");
                statusProgress.Value = 0;
            }
            else if(e.ProgressPercentage < 0)
            {
                this.IsEnabled = true;
                statusProgress.Value = 0;
            }
        }

        #endregion

        #region ページ対象、ボタンイベント

        /// <summary>
        /// ページ選択時の処理
        /// </summary>
        private void PageList_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            // 分割ボタン、起動
            if (PageList.SelectedIndex >= 0)
            {
                var record = PageList.SelectedItem as PageListItem;
                // Splitting is offered only for IMAGE and XPS pages.
                if (record.PageType == PageListItemType.IMAGE || record.PageType == PageListItemType.XPS)
                {
                    DivLR.IsEnabled = true;
                    DivTB.IsEnabled = true;
                }
                else
                {
                    DivLR.IsEnabled = false;
                    DivTB.IsEnabled = false;
                }
                // 移動・削除ボタン起動
                ButtonTop.IsEnabled = true;
                ButtonUp.IsEnabled = true;
                ButtonDown.IsEnabled = true;
                ButtonBottom.IsEnabled = true;
                ButtonDelete.IsEnabled = true;
                // ページ編集フォームに選択ページの設定を表示
                PageTitle.Text = record.PageTitle;
                CheckMokuji.IsChecked = record.OnMokuji;
                // Enum values become combo indexes here; SetSetting casts them back.
                HAlign.SelectedIndex = (int)record.HAlign;
                VAlign.SelectedIndex = (int)record.VAlign;
                PageBgColor.SelectedColor = record.BackColor;
                EditPageTab.Visibility = Visibility.Visible;
            }
            else
            {
                // 分割ボタン、停止
                DivLR.IsEnabled = false;
                DivTB.IsEnabled = false;
                // 移動・削除ボタン停止
                ButtonTop.IsEnabled = false;
                ButtonUp.IsEnabled = false;
                ButtonDown.IsEnabled = false;
                ButtonBottom.IsEnabled = false;
                ButtonDelete.IsEnabled = false;
                EditPageTab.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// ダブルクリックでプレビュー
        /// </summary>
        private void PageList_MouseDoubleClick(
            object sender,
            MouseButtonEventArgs e)
        {
            // Nothing happens when no page is selected.
            if (PageList.Items.Count > 0 && PageList.SelectedIndex != -1)
            {
                int index = PageList.SelectedIndex;
                PageListItem current = PageItemCollection[index];

                // IMAGE and XPS pages preview their decoded image, and MOVIE pages play from
                // FullPath on disk. Other page types have no preview.
                if (current.PageType == PageListItemType.IMAGE || current.PageType == PageListItemType.XPS)
                {
                    PreviewImage dlg = new PreviewImage(current.Image);
                    dlg.ShowDialog();
                }
                else if (current.PageType == PageListItemType.MOVIE)
                {
                    PreviewMovie dlg = new PreviewMovie(current.FullPath);
                    dlg.ShowDialog();
                }
            }
        }

        /// <summary>
        /// ページを先頭に移動
        /// </summary>
        private void ButtonTop_Click(
            object sender,
            RoutedEventArgs e)
        {
            // 先頭に移動
            if (PageList.Items.Count > 0 && PageList.SelectedIndex > 0)
            {
                // 現在の選択位置
                int pageNo = PageList.SelectedIndex;
                // The guard SelectedIndex > 0 skips the page already at the top.
                PageListItem item = PageItemCollection[pageNo];

                // 移動先
                PageItemCollection.RemovePage(item);
                // The page is removed first so the insert does not duplicate it. The selection is
                // then set to follow it.
                PageItemCollection.InsertPage(0, item);
                PageList.SelectedIndex = 0;
                PageList.ScrollIntoView(item);
                ResetPageNo();
            }
        }

        /// <summary>
        /// ページを1個上へ移動
        /// </summary>
        private void ButtonUp_Click(
            object sender,
            RoutedEventArgs e)
        {
            // 1個上へ移動
            if (PageList.Items.Count > 0 && PageList.SelectedIndex > 0)
            {
                // 現在の選択位置
                int pageNo = PageList.SelectedIndex;
                PageListItem item = PageItemCollection[pageNo];

                // 移動先
                PageItemCollection.RemovePage(item);
                // For example, selecting index 3 removes that page, inserts it at 2, and selects
                // 2.
                PageItemCollection.InsertPage(pageNo - 1, item);
                PageList.SelectedIndex = pageNo - 1;
                PageList.ScrollIntoView(item);
                ResetPageNo();
            }
        }

        /// <summary>
        /// ページを1個下へ移動
        /// </summary>
        private void ButtonDown_Click(
            object sender,
            RoutedEventArgs e)
        {
            // 1個下へ移動
            if (PageList.Items.Count > 0 && PageList.SelectedIndex != -1
                && PageList.SelectedIndex < PageList.Items.Count - 1)
            {
                // 現在の選択位置
                int pageNo = PageList.SelectedIndex;
                PageListItem item = PageItemCollection[pageNo];

                // 移動先
                PageItemCollection.RemovePage(item);
                // After the removal the list is one shorter, so pageNo + 1 lands just past the
                // former next page. For A, B, C with B selected: removing B gives A, C, and
                // inserting at 2 gives A, C, B.
                PageItemCollection.InsertPage(pageNo + 1, item);
                PageList.SelectedIndex = pageNo + 1;
                PageList.ScrollIntoView(item);
                ResetPageNo();
            }
        }

        /// <summary>
        /// ページを最後に移動
        /// </summary>
        private void ButtonBottom_Click(
            object sender,
            RoutedEventArgs e)
        {
            // 最後へ移動
            if (PageList.Items.Count > 0 && PageList.SelectedIndex != -1
                && PageList.SelectedIndex < PageList.Items.Count - 1)
            {
                // 現在の選択位置
                int pageNo = PageList.SelectedIndex;
                PageListItem item = PageItemCollection[pageNo];

                // 移動先
                PageItemCollection.RemovePage(item);
                // Appends to the end; the guard skips the page that is already last.
                PageItemCollection.AddPage(item);
                // The selection follows the moved page to the new last index.
                PageList.SelectedIndex = PageList.Items.Count - 1;
                PageList.ScrollIntoView(item);
                ResetPageNo();
            }
        }

        /// <summary>
        /// ページの削除
        /// </summary>
        private void ButtonDelete_Click(
            object sender,
            RoutedEventArgs e)
        {
            // ページを削除する
            if (PageList.Items.Count > 0 && PageList.SelectedIndex != -1)
            {
                // 現在の選択位置
                int pageNo = PageList.SelectedIndex;
                PageListItem item = PageItemCollection[pageNo];

                // Removes the page and renumbers the rest; the code sets no new selection.
                PageItemCollection.RemovePage(item);
                ResetPageNo();
            }
        }

        /// <summary>
        /// 新規表示
        /// </summary>
        private void ButtonNew_Click(object sender, RoutedEventArgs e)
        {
            // Returns the editor to the constructor's starting state: no pages, left binding, edit
            // tab hidden and a white background.
            PageItemCollection.Clear();
            radioButtonL.IsChecked = true;
            EditPageTab.Visibility = Visibility.Hidden;
            bookBgColor.SelectedColor = Colors.White;
        }

        /// <summary>
        /// ページリストのページ番号を再設定する
        /// </summary>
        private void ResetPageNo()
        {
            // Numbers the pages from 0 in collection order, so each PageNo equals the page's list
            // index.
            int no = 0;
            foreach (PageListItem rec in PageItemCollection)
            {
                rec.PageNo = no;
                no++;
            }
        }

        #endregion

        #endregion
    }
}
