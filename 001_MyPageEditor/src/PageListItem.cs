/*
 * Wraps each page of a book as a PageListItem. The item keeps its settings in a typed DataTable
 * row, a private in-memory copy of its data and a decoded BitmapFrame for display. Items are
 * gathered in an observable collection that also owns the book's DataSet and its temporary files.
 * Pages come in through AddNewPage: a single file becomes one item, an XPS file is rendered page
 * by page to PNG images, and a packaged book is unzipped, its PageList.xml read and each entry
 * rebuilt as an item. Each item's PageNo is set to the collection's count just before it is added,
 * so pages are numbered in the order they arrive. Disposing the collection releases the DataSet
 * and deletes the temporary files and directories made for movie pages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PageListTableRow = MyPageEditor.Classes.BookData.PageListTableRow;
using PageListTableDataTable = MyPageEditor.Classes.BookData.PageListTableDataTable;

namespace MyPageEditor
{
	/// <summary>
	/// Pageデータ一行を表すクラス
	/// </summary>
	class PageListItem : INotifyPropertyChanged, IDisposable
    {
        /// <summary>DataTableRow</summary>
        private PageListTableRow row;
        /// <summary>データファイルのパス</summary>
        private string _dataPath;
		/// <summary>縮小したソースのキャッシュ</summary>
		private BitmapFrame _image;
        /// <summary>背景カラー</summary>
        private System.Windows.Media.Brush _bgBrush;
        /// <summary>データストリーム</summary>
        private MemoryStream _ms;

        /// <summary>新規ファイルから追加</summary>
        /// <param name="newRow">新規DataTableRow</param>
        /// <param name="type">ファイル形式</param>
        /// <param name="path">ファイルパス</param>
        public PageListItem(PageListTableRow newRow, PageListItemType type, string path)
        {
            // Initialize must run first: it blanks the title and path, which the following lines
            // then fill in.
            Initialize(newRow, type);

            _dataPath = path;
            // Path.GetFileName gives "" for an empty path, so an item built from "" starts with no
            // title.
            row.Title = Path.GetFileName(path);
            if (!string.IsNullOrEmpty(path))
            {
                // The whole file is copied into memory, so the item no longer depends on the file
                // once this block closes it.
                using (var fs = File.OpenRead(_dataPath))
                {
                    _ms = CopyStream(fs);
                }
            }

            if (PageType == PageListItemType.IMAGE)
            {                
                // _ms is handed to the frame as is and stays open until Dispose.
                _image = BitmapFrame.Create(_ms);
            }
            else if (PageType == PageListItemType.MOVIE)
            {
                using(var tc = new ThumbnailCreator())
                {
                    // Movies get a still image from ThumbnailCreator, which works from the file
                    // path, so movie items need a real file on disk.
                    System.Drawing.Bitmap img = tc.GetThumbnail(path);
                    using (MemoryStream thumbnail = new MemoryStream())
                    {
                        // The bitmap is encoded as BMP and copied; the copy is not disposed here,
                        // so the frame's source outlives the using block.
                        img.Save(thumbnail, System.Drawing.Imaging.ImageFormat.Bmp);
                        _image = BitmapFrame.Create(CopyStream(thumbnail));
                    }
                }
            }
            else if (PageType == PageListItemType.MOKUJI)
            {
                // The contents page has no file of its own, so a fixed title replaces the file
                // name.
                row.Title = "目次";
            }
        }

        /// <summary>
        /// Builds an item from data already in memory, such as a file read out of a book package;
        /// filename only names the item and is never opened. The stream is copied, so the caller
        /// may dispose it afterwards.
        /// </summary>
        public PageListItem(PageListTableRow newRow, PageListItemType type, Stream data, string filename)
        {
            Initialize(newRow, type);

            _dataPath = filename;
            row.Title = Path.GetFileName(filename);
            _ms = CopyStream(data);

            // XPS pages arrive here as PNG images, so they decode like images; movie data does not
            // take this path.
            if (PageType == PageListItemType.IMAGE || PageType == PageListItemType.XPS)
            {
                _image = BitmapFrame.Create(_ms);
            }
            else if (PageType == PageListItemType.MOKUJI)
            {
                row.Title = "目次";
            }
        }

        ~PageListItem()
        {
            // Releases the data copy if the owner never called Dispose.
            this.Dispose();
        }

        /// <summary>各データの初期化</summary>
        /// <param name="newRow">新規DataTableRow</param>
        /// <param name="type">ファイル形式</param>
        private void Initialize(PageListTableRow newRow, PageListItemType type)
        {
            this.row = newRow;

            // The type picks a background brush from the application resources; a missing or
            // non-brush resource leaves _bgBrush null.
            switch (type)
            {
                case PageListItemType.XPS:                    
                    _bgBrush = Application.Current.Resources["XpsItemBrush"] as Brush;
                    break;
                case PageListItemType.IMAGE:
                    _bgBrush = Application.Current.Resources["ImageItemBrush"] as Brush;
                    break;
                case PageListItemType.MOVIE:
                    _bgBrush = Application.Current.Resources["MovieItemBrush"] as Brush;
                    break;
                case PageListItemType.MOKUJI:
                    _bgBrush = Application.Current.Resources["MokujiItemBrush"] as Brush;
                    break;
                default:
                    // Any other type, such as UNKNOWN or BOOK, returns here and leaves the row's
                    // type and defaults unwritten.
                    return;
            }

            // Defaults: no page number yet (-1 until a collection sets it), HAlign 0, vertical
            // centring and an opaque white background.
            this.row.PageType = (int)type;
            _dataPath = "";
            row.Title = "";
            row.PageNo = -1;
            row.HAlign = 0;
            row.VAlign = (int)VerticalAlignment.Center;
            row.BackColorA = 255;
            row.BackColorR = 255;
            row.BackColorG = 255;
            row.BackColorB = 255;
        }

        /// <summary>保存用のDataRow</summary>
        public PageListTableRow PageListTableRow
        {
            get
            {
                // Returns a new row, not the item's own: NewPageListTableRow creates a detached
                // row of the same table and each column is copied, so the caller can add it to a
                // table for saving without tying it to this item.
                var table = row.Table as PageListTableDataTable;
                var newRow = table.NewPageListTableRow();
                foreach (DataColumn column in table.Columns)
                {
                    newRow[column] = row[column];
                }
                return newRow;
            }
        }

        /// <summary>背景ブラシ</summary>
        public System.Windows.Media.Brush BgBrush
        {
            get
            {
                return this._bgBrush;
            }
        }

        /// <summary>ファイル形式 XPS or IMAGE</summary>
        public PageListItemType PageType
        {
            get
            {
                // The type is stored in the row as an int, written by Initialize from the
                // constructor's type.
                return (PageListItemType)this.row.PageType;
            }
        }

        /// <summary>ページデータのファイル名</summary>
        public string FileName
        {
            get
            {
                return System.IO.Path.GetFileName(_dataPath);
            }
        }

        /// <summary>ページデータのパス</summary>
        public string FullPath
        {
            get
            {
                return _dataPath;
            }
        }

        /// <summary>ページタイトル</summary>
        public string PageTitle
        {
            get
            {
                // An empty title falls back to the file name, e.g. a title of "" with path
                // pics\a.png shows "a.png".
                if (String.IsNullOrEmpty(this.row.Title))
                {
                    return Path.GetFileName(_dataPath);
                }
                return this.row.Title;
            }
            set
            {
                this.row.Title = value;
                // Only PageTitle and PageNo raise PropertyChanged; the alignment, colour and
                // OnMokuji setters change the row without notifying.
                this.OnPropertyChanged("PageTitle");
            }
        }

        public int  PageNo
        {
            get
            {
                return this.row.PageNo;
            }
            set
            {
                this.row.PageNo = value;
                this.OnPropertyChanged("PageNo");
            }
        }

        /// <summary>全体表示時の横方向のAlign</summary>
        public PageHorizontalAlignment HAlign
        {
            get
            {
                return (PageHorizontalAlignment)this.row.HAlign;
            }
            set
            {
                this.row.HAlign = (int)value;
            }
        }

        /// <summary>全体表示時の縦方向のAlign</summary>
        public System.Windows.VerticalAlignment VAlign
        {
            get
            {
                return (System.Windows.VerticalAlignment)this.row.VAlign;
            }
            set
            {
                this.row.VAlign = (int)value;
            }
        }

        /// <summary>このページの背景色</summary>
        public System.Windows.Media.Color BackColor
        {
            get
            {
                // The row stores each channel separately; FromArgb joins them in A, R, G, B order.
                return System.Windows.Media.Color.FromArgb(this.row.BackColorA, this.row.BackColorR, this.row.BackColorG, this.row.BackColorB);
            }
            set
            {
                this.row.BackColorA = value.A;
                this.row.BackColorR = value.R;
                this.row.BackColorG = value.G;
                this.row.BackColorB = value.B;
            }
        }

        /// <summary>ソースイメージを返す</summary>
        public BitmapFrame Image
        {
            get
            {
                return _image;
            }
        }

        /// <summary>サムネイルのBitmapSourceを返す</summary>
		public BitmapSource Thumbnail
		{
			get
			{
                // Uses the thumbnail embedded in the decoded file when there is one, otherwise the
                // full frame.
                if(_image.Thumbnail == null)
                {
                    return _image;
                }
				return _image.Thumbnail;
			}
		}

        /// <summary>目次に掲載するか</summary>
        public bool OnMokuji
        {
            get
            {
                return this.row.OnMokuji;
            }
            set
            {
                this.row.OnMokuji = value;
            }
        }
        
        /// <summary>データストリームを返す</summary>
        public Stream RawData
        {
            get
            {
                // Returns the item's own copy itself, not a new stream, so its position is shared
                // with every other reader; it is null for items built from an empty path.
                return _ms;
            }
        }
                
        /// <summary>表示用の文字列を返す</summary>
        /// ListのItemSourceとして使うと表示される
        /// <returns>表示用の文字列</returns>
        public override string ToString()
        {
            return this.PageTitle;
		}

        private static MemoryStream CopyStream(Stream source)
        {
            // Copies in 4 KB chunks from the source's start, whatever its current position, so the
            // source must support seeking; the result is rewound so it can be read at once.
            var mem = new MemoryStream();

            byte[] buf = new Byte[4096];
            int len = 0;

            source.Seek(0, SeekOrigin.Begin);
            while ((len = source.Read(buf, 0, buf.Length)) > 0)
            {
                mem.Write(buf, 0, len);
            }
            mem.Seek(0, SeekOrigin.Begin);

            return mem;
        }

        /// <summary>PropertyChangedイベント</summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>PropertyChangedイベント</summary>
        /// <param name="name">プロパティ名</param>
        protected virtual void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>IDisposeの実装</summary>
        public void Dispose()
        {
            // Only the data copy is released; disposing a MemoryStream a second time does nothing,
            // so repeated calls are harmless.
            if (_ms != null)
            {
                _ms.Dispose();
            }
        }
    }

    /// <summary>ページリストのコレクションを表すクラス</summary>
    class PageListItemCollection : ObservableCollection<PageListItem>, IDisposable
    {
		/// <summary>データを保持するDataSet</summary>
		private MyPageEditor.Classes.BookData _book;
        /// <summary>作業領域ファイル一覧</summary>
        private List<FileInfo> tempFiles;
        /// <summary>作業領域ディレクトリ一覧</summary>
        private List<DirectoryInfo> tempDirs;
        /// <summary>Xpsの変換サイズ</summary> 
        private int nXpsSize;

		/// <summary>コンストラクタ</summary>
		public PageListItemCollection()
            : base()
		{
			// The DataSet must exist before InitDataSet, which clears its tables and inserts the
			// single BookSettings row the book properties rely on.
			_book = new MyPageEditor.Classes.BookData();
            InitDataSet();
            tempFiles = new List<FileInfo>();
            tempDirs = new List<DirectoryInfo>();
            // Mode 1 renders XPS pages at their own size.
            nXpsSize = 1;
		}

        /// <summary>デストラクタ</summary>
        ~PageListItemCollection()
        {
            // The finalizer runs Dispose, deleting the temporary files if the owner never disposed
            // the collection.
            this.Dispose();
        }

        /// <summary>DataSet</summary>
		public MyPageEditor.Classes.BookData BookData
		{
			get
			{
				return _book;
			}
		}

        /// <summary>PageListTableを返す</summary>
		public MyPageEditor.Classes.BookData.PageListTableDataTable PageListTable
		{
			get
			{
				return _book.PageListTable;
			}
		}

        /// <summary>BookSettingsを返す</summary>
		public MyPageEditor.Classes.BookData.BookSettingsDataTable BookSettings
		{
			get
			{
				return _book.BookSettings;
			}
		}

        /// <summary>SoundTableを返す</summary>
		public MyPageEditor.Classes.BookData.SoundTableDataTable SoundTable
		{
			get
			{
				return _book.SoundTable;
			}
		}

        /// <summary>
        /// DataSetの初期化
        /// </summary>
        private void InitDataSet()
        {
            PageListTable.Rows.Clear();
            BookSettings.Rows.Clear();
            SoundTable.Rows.Clear();

            // 最低でも1つのデータが入っている
            var bsr = BookSettings.NewBookSettingsRow();
            // BookAngle and BookBG read and write BookSettings[0], so this row must be present
            // from construction on.
            BookSettings.AddBookSettingsRow(bsr);
        }

        /// <summary>本の角度の取得/設定</summary>
        public int BookAngle
        {
            get
            {
                return this.BookSettings[0].Angle;
            }
            set
            {
                this.BookSettings[0].Angle = value;
            }
        }

        /// <summary>本の背景色の取得/設定</summary>
        public System.Windows.Media.Color BookBG
        {
            get
            {
                var bsRow = this.BookSettings[0];
                return System.Windows.Media.Color.FromArgb(bsRow.BackColorA, bsRow.BackColorR, bsRow.BackColorG, bsRow.BackColorB);
            }
            set
            {
                var bsRow = this.BookSettings[0];
                bsRow.BackColorA = value.A;
                bsRow.BackColorR = value.R;
                bsRow.BackColorG = value.G;
                bsRow.BackColorB = value.B;
            }
        }

        /// <summary>ページの追加</summary>
        /// <param name="type">ページの形式</param>
        /// <param name="path">ファイルへのパス</param>
		public void AddNewPage(PageListItemType type, string path)
		{
            // The type decides the route: BOOK and XPS files may yield many pages, anything else
            // yields one item.
            if (type == PageListItemType.BOOK)
            {
                this.BookToPage(path);            
            }
            else if (type == PageListItemType.XPS)
            {
                this.XpsPageToImagePage(path, nXpsSize);
            }
            else
            {
                PageListTableRow newRow = PageListTable.NewPageListTableRow();
                var plItem = new PageListItem(newRow, type, path);
                // PageNo is the count before Add, i.e. the new item's zero-based position at the
                // end: with 3 pages the new one gets 3.
                plItem.PageNo = this.Count;
                this.Add(plItem);
            }
            // IsDataIn is computed from Count, and ObservableCollection does not announce it, so
            // each method that changes the list raises it by hand.
            this.OnPropertyChanged("IsDataIn");
		}

        /// <summary>ページの追加</summary>
        /// <param name="item">追加するPageListItem</param>
        public void AddPage(PageListItem item)
        {
            // The item keeps whatever PageNo it already has; other items are not renumbered.
            this.Add(item);
            this.OnPropertyChanged("IsDataIn");
        }

        /// <summary>ページの削除</summary>
        /// <param name="item">削除するPageListItem</param>
        public void RemovePage(PageListItem item)
        {
            this.Remove(item);
            this.OnPropertyChanged("IsDataIn");
        }

        /// <summary>ページの削除</summary>
        /// <param name="index">Indexで指定</param>
        public void RemovePage(int index)
        {
            this.RemoveAt(index);
            this.OnPropertyChanged("IsDataIn");
        }

        /// <summary>ページリストへの挿入</summary>
        /// <param name="index">Indexで指定</param>
        /// <param name="item">ページリストの挿入するデータ</param>
        public void InsertPage(int index, PageListItem item)
        {
            this.Insert(index, item);
            this.OnPropertyChanged("IsDataIn");
        }


        /// <summary>ブックからページに変換かつ追加する</summary>
        /// <param name="bookFileName">ファイルへのパス</param>
		private void BookToPage(string bookFileName)
		{
            // The package is opened before the temp directory is made and is disposed by the using
            // below, together with the page list reader.
            ZipPackager getFromZip = new ZipPackager();
            getFromZip.Open(bookFileName);
            // Makes a fresh subdirectory for this book, which MakeTempFile then uses for its movie
            // pages.
            MakeTempDir(bookFileName);

            using (getFromZip)
            using (StreamReader pagelistReader = new StreamReader(getFromZip.GetFile(@"/Document/PageList.xml")))
            {
                var doc = System.Xml.Linq.XDocument.Parse(pagelistReader.ReadToEnd());
                // Pages are sorted by their stored PageNo, with a missing PageNo counting as 0;
                // CheckNull gives each missing element a default so the casts succeed.
                var pagedocs = doc.Descendants("PageListTable").OrderBy(
                                                            page => (int)CheckNull(page.Element("PageNo"), "PageNo", 0)
                                                  ).Select(
                                                            page =>
                                                                new BookPageInfo()
                                                                {
                                                                    PageNo = (int)CheckNull(page.Element("PageNo"), "PageNo", 0),
                                                                    PagePath = (string)CheckNull(page.Element("PagePath"), "PagePath", ""),
                                                                    PageType = (int)CheckNull(page.Element("PageType"), "PageType", (int)PageListItemType.UNKNOWN),
                                                                    Title = (string)CheckNull(page.Element("Title"), "Title", ""),
                                                                    BackColorA = (int)CheckNull(page.Element("BackColorA"), "BackColorA", 255),
                                                                    BackColorR = (int)CheckNull(page.Element("BackColorR"), "BackColorR", 255),
                                                                    BackColorG = (int)CheckNull(page.Element("BackColorG"), "BackColorG", 255),
                                                                    BackColorB = (int)CheckNull(page.Element("BackColorB"), "BackColorB", 255),
                                                                    HAlign = (int)CheckNull(page.Element("HAlign"), "HAlign", 0),
                                                                    VAlign = (int)CheckNull(page.Element("VAlign"), "VAlign", (int)VerticalAlignment.Center),
                                                                    Tag = (string)CheckNull(page.Element("Tag"), "Tag", ""),
                                                                    OnMokuji = (bool)CheckNull(page.Element("OnMokuji"), "OnMokuji", false)
                                                                }
                  );
                  // pagedocs is a lazy query, so Count() and the loop below each evaluate the
                  // elements again. A book with no pages returns here, before its BookSettings are
                  // read.
                  if (pagedocs.Count() == 0)
                  {
                      return;
                  }

                  foreach (BookPageInfo info in pagedocs)
                  {
                    string path = info.PagePath;
                    var type = (PageListItemType)info.PageType;
                    Stream stream = null;

                    // The contents page and unknown types have no data file in the package, so no
                    // lookup is made for them.
                    if (type != PageListItemType.MOKUJI && type != PageListItemType.UNKNOWN)
                    {
                        // Stored paths are taken from the package root, e.g. "Pages/p1.png" is
                        // looked up as "/Pages/p1.png".
                        stream = getFromZip.GetFile(@"/" + path);
                    }
                    PageListTableRow newRow = PageListTable.NewPageListTableRow();
                    PageListItem item;
                    if (stream == null)
                    {
                        // Without data the item is built from an empty path, so no file is opened
                        // and its title comes from the stored one below.
                        item = new PageListItem(newRow, type, "");
                    }
                    else if (type != PageListItemType.MOVIE)
                    {
                        item = new PageListItem(newRow, type, stream, path);
                    }
                    else
                    {
                        // Movies go through a file because their thumbnail is made from a path;
                        // the item then points at the temp copy, not the package.
                        path = MakeTempFile(path, stream);
                        item = new PageListItem(newRow, type, path);
                    }
                    item.PageTitle = info.Title;
                    // The stored PageNo only sets the order; items are renumbered from the current
                    // end of the list, so a book appended after two pages starts at 2.
                    item.PageNo = this.Count;

                    // Every page, the contents page included, keeps its stored alignment, colour
                    // and OnMokuji values.
                    item.HAlign = (PageHorizontalAlignment)info.HAlign;
                    item.VAlign = (VerticalAlignment)info.VAlign;
                    item.BackColor = info.BackColor;
                    item.OnMokuji = info.OnMokuji;
                    this.Add(item);
                }

                // Unlike pages, settings elements get no defaults: all five values are cast
                // directly from their elements.
                var books = doc.Descendants("BookSettings").Select(
                                                                setting => new BookSetting()
                                                                {
                                                                    BackColorA = (int)setting.Element("BackColorA"),
                                                                    BackColorR = (int)setting.Element("BackColorR"),
                                                                    BackColorG = (int)setting.Element("BackColorG"),
                                                                    BackColorB = (int)setting.Element("BackColorB"),
                                                                    Angle = (int)setting.Element("Angle")
                                                                }
                );
                // Only the first settings element is used, and it overwrites the existing book
                // settings row.
                if (books.Count() > 0)
                {
                    BookSetting book = books.First();
                    this.BookSettings[0].Angle = book.Angle;
                    // Colour channels are stored as bytes in the row, so the int values read are
                    // narrowed here.
                    this.BookSettings[0].BackColorA = (byte)book.BackColorA;
                    this.BookSettings[0].BackColorR = (byte)book.BackColorR;
                    this.BookSettings[0].BackColorG = (byte)book.BackColorG;
                    this.BookSettings[0].BackColorB = (byte)book.BackColorB;
                }
            }
		}

        private System.Xml.Linq.XElement CheckNull(System.Xml.Linq.XElement obj, string tag, object defValue)
        {
			// Example: a page without <OnMokuji> gets <OnMokuji>false</OnMokuji>, which casts to
			// false; an element that is present is returned unchanged.
			if (obj == null) 
            {
				return new System.Xml.Linq.XElement(tag, defValue);
			}
			return obj;
		}

        /// <summary>XPSをページにして追加する</summary>
        /// <param name="xpsFileName">ファイルへのパス</param>
        /// <param name="nSizeMode">Xpsをレンダリングする際の倍率モード(0,1,2) : (0.75倍,1倍,1.5倍)</param>
        private void XpsPageToImagePage(string xpsFileName, int nSizeMode)
        {
            System.Windows.Xps.Packaging.XpsDocument xps = new System.Windows.Xps.Packaging.XpsDocument(xpsFileName, FileAccess.Read);
            System.Windows.Documents.FixedDocumentSequence docs = xps.GetFixedDocumentSequence();
            // The page count comes from the first document in the sequence, while pages are
            // fetched from the paginator of the whole sequence.
            var pc = docs.References[0].GetDocument(false).Pages.Count;
            for (int i=0; i<pc; i++ )
            {
                System.Windows.Documents.DocumentPage docpage = docs.DocumentPaginator.GetPage(i);
                RenderTargetBitmap image;
                // Size is in 1/96-inch units, and each mode pairs its scale with a matching DPI so
                // the page fills the bitmap: an 816x1056 page becomes 612x792 pixels at 72 DPI in
                // mode 0 and 1224x1584 at 144 DPI in mode 2.
                switch (nSizeMode)
                {
                    case 0:
                        image = new RenderTargetBitmap((int)(docpage.Size.Width * 0.75), (int)(docpage.Size.Height * 0.75), 72, 72, PixelFormats.Pbgra32);
                        break;
                    case 2:
                        image = new RenderTargetBitmap((int)(docpage.Size.Width * 1.5), (int)(docpage.Size.Height * 1.5), 144, 144, PixelFormats.Pbgra32);
                        break;
                    case 1:
                    // Mode 1 and any other value render at the page's own size and 96 DPI.
                    default:
                        image = new RenderTargetBitmap((int)docpage.Size.Width, (int)docpage.Size.Height, 96, 96, PixelFormats.Pbgra32);
                        break;
                }
                image.Render(docpage.Visual);
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                // Names are the page index plus the XPS file name, e.g. page 0 of "doc.xps" is
                // "0_doc.xps.png"; this becomes the item's title and file name.
                string path = string.Format("{0}_{1}.png", i, Path.GetFileName(xpsFileName));
                
                // 画像を6MByte近く確保して、、、動的とはいえ、重すぎるので、
                // 画像をPNGで随時エンコードするように
                
                var memStream = new MemoryStream();
                try
                {
                    var newRow = PageListTable.NewPageListTableRow();
                   // After Save the stream sits at its end; the item constructor copies it from
                   // the start, so this stream can be closed afterwards.
                   encoder.Save(memStream);
                    var plItem = new PageListItem(newRow, PageListItemType.XPS, memStream, path);
                    plItem.PageNo = this.Count;
                    this.Add(plItem);
                    memStream.Close();
                }
                finally
                {
                    if (memStream != null)
                    {
                        memStream.Dispose();
                    }
                }
            }
            // The XPS document is kept open until every page has been rendered.
            xps.Close();
        }

        /// <summary>作業ディレクトリの作成</summary>
        /// <param name="bookPath">作業ディレクトリ作成に使うファイル名</param>
        private void MakeTempDir(string bookPath)
        {
            string tempPath;
            // The first call creates a root directory with a unique name: GetTempFileName creates
            // an empty file, which is deleted so a directory can take its path.
            if (tempDirs.Count == 0)
            {
                tempPath = Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetTempFileName());
                File.Delete(tempPath);
                var newTempDir = new DirectoryInfo(tempPath);
                newTempDir.Create();
                tempDirs.Add(newTempDir);
            }
            // Each book gets a subdirectory named after its file inside the root; on a clash a
            // counter is appended, so a second "a.zip" gets "a.zip_1" and a third "a.zip_2".
            string path = System.IO.Path.Combine(tempDirs[0].FullName, System.IO.Path.GetFileName(bookPath));
            tempPath = path;
            int i = 0;
            while (System.IO.Directory.Exists(tempPath))
            {
                i++;
                tempPath = path + "_" + i.ToString();
            }            
            var dir = new DirectoryInfo(tempPath);
            dir.Create();
            tempDirs.Add(dir);
        }

        /// <summary>作業ファイルの作成</summary>
        /// <param name="filename">ファイル名</param>
        /// <param name="source">ストリーム</param>
        /// <returns>作成したファイル名</returns>        
        private string MakeTempFile(string filename, Stream source)
        {
            // Uses the last directory made, i.e. the current book's, so MakeTempDir must have run
            // first.
            var dir = tempDirs[tempDirs.Count - 1];
            var name = System.IO.Path.GetFileNameWithoutExtension(filename);
            string fext = System.IO.Path.GetExtension(filename);
            var path = System.IO.Path.Combine(dir.FullName, name);
            var fullpath = path + fext;
            int i = 0;
            // Clashes add a counter before the extension: "clip.mp4" becomes "clip_1.mp4", then
            // "clip_2.mp4".
            while (System.IO.File.Exists(fullpath))
            {
                i++;
                fullpath = path + "_" + i.ToString() + fext;
            }
            var fileInfo = new FileInfo(fullpath);
            using (var fs = fileInfo.Create())
            {
                byte[] buf = new Byte[4096];
                int len = 0;

                source.Seek(0, SeekOrigin.Begin);
                while ((len = source.Read(buf, 0, buf.Length)) > 0)
                {
                    fs.Write(buf, 0, len);
                }
                // The source is rewound afterwards as well as before, leaving it ready for the
                // next reader.
                source.Seek(0, SeekOrigin.Begin);
                fs.Close();
                // Recorded so that Dispose deletes it.
                this.tempFiles.Add(fileInfo);
            }
            return fileInfo.FullName;
        }

        /// <summary>ページリストにデータが入っているか</summary>
        public bool IsDataIn
        {
            get
            {
                return this.Count > 0;
            }
        }

        /// <summary>XPSデータのレンダリングモード</summary>
        public int XpsRenderMode
        {
            get
            {
                return this.nXpsSize;
            }
            set
            {
                // Values outside 0 to 2 are ignored and the previous mode stays.
                if (value >= 0 && value <= 2)
                {
                    this.nXpsSize = value;
                }
            }
        }

        /// <summary>PropertyChangedイベント</summary>
        /// <param name="name">プロパティ名</param>
        protected virtual void OnPropertyChanged(string name)
		{
			base.OnPropertyChanged(new PropertyChangedEventArgs(name));
		}

        /// <summary>IDisposeの実装</summary>
        public void Dispose()
        {
            // Files go first, then directories from newest to oldest, since non-recursive
            // DirectoryInfo.Delete needs an empty directory and every book subdirectory was made
            // after the root.
            _book.Dispose();
            // 作業ファイル、作業ディレクトリ（作成の逆順）を削除
            foreach (var file in tempFiles)
            {
                file.Delete();
            }
            for (int i = tempDirs.Count - 1; i >= 0; i--)
            {
                tempDirs[i].Delete();
            }
            // Clearing the lists means a later Dispose, e.g. from the finalizer, finds no files or
            // directories left to delete.
            tempFiles.Clear();
            tempDirs.Clear();
        }
    }
}
