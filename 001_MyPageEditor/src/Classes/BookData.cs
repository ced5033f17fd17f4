/*
 * Defines the page list that the editor fills and writes with WriteXml. The constructor adds three
 * tables: PageListTable, BookSettings and SoundTable. Each table builds its columns through
 * AddColumn and overrides GetRowType and NewRowFromBuilder, so NewRow returns its typed row class,
 * whose properties read and write cells by column name. Callers get a row from the New...Row
 * method, set its properties, then add it with Add...Row. A row is not part of the table or of the
 * XML until it is added.
 */
using System;
using System.Data;

namespace MyPageEditor.Classes
{
    /// <summary>
    /// ブックのページリスト（Document/PageList.xml として書き出す型付き DataSet）。
    /// DataSetName は BookData、XML 名前空間なし: 読み手（BookToPage とビューア）は要素を名前だけで探す。
    /// WriteXml は DBNull の列を書かないため、ビューアが int/bool にキャストする列には既定値を持たせる。
    /// </summary>
    public class BookData : DataSet
    {
        /// <summary>
        /// The fields are the same instances that the constructor adds to Tables, so the typed
        /// properties and Tables see the same rows.
        /// </summary>
        private PageListTableDataTable _pageListTable;
        private BookSettingsDataTable _bookSettings;
        private SoundTableDataTable _soundTable;

        public BookData()
        {
            // This name becomes the root element of the WriteXml output, and EditorBookTests
            // checks for it.
            this.DataSetName = "BookData";
            this._pageListTable = new PageListTableDataTable();
            this._bookSettings = new BookSettingsDataTable();
            this._soundTable = new SoundTableDataTable();
            // Tables.Add fixes the order of the tables in Tables; each name is added once, since
            // table names must be unique within one DataSet.
            this.Tables.Add(this._pageListTable);
            this.Tables.Add(this._bookSettings);
            this.Tables.Add(this._soundTable);
        }

        public PageListTableDataTable PageListTable
        {
            get { return this._pageListTable; }
        }

        public BookSettingsDataTable BookSettings
        {
            get { return this._bookSettings; }
        }

        public SoundTableDataTable SoundTable
        {
            get { return this._soundTable; }
        }

        /// <summary>
        /// DefaultValue fills the cell of every new row before any setter runs. A default of
        /// DBNull.Value leaves the cell null, so WriteXml writes no element for it.
        /// </summary>
        private static void AddColumn(DataTable table, string name, Type type, object defaultValue)
        {
            DataColumn column = table.Columns.Add(name, type);
            column.DefaultValue = defaultValue;
        }

        /// <summary>ページ一覧</summary>
        public class PageListTableDataTable : DataTable
        {
            public PageListTableDataTable()
                : base("PageListTable")
            {
                // A row that is added untouched writes PageNo 0, PageType -1 (UNKNOWN), opaque
                // white (each channel 255), HAlign 0 (Inside) and VAlign 1.
                AddColumn(this, "PageNo", typeof(int), 0);
                // PagePath and Title start as DBNull, so a page that never gets a path (such as a
                // contents page with no data) has no PagePath element.
                AddColumn(this, "PagePath", typeof(string), DBNull.Value);
                AddColumn(this, "PageType", typeof(int), (int)PageListItemType.UNKNOWN);
                AddColumn(this, "Title", typeof(string), DBNull.Value);
                AddColumn(this, "BackColorA", typeof(byte), (byte)255);
                AddColumn(this, "BackColorR", typeof(byte), (byte)255);
                AddColumn(this, "BackColorG", typeof(byte), (byte)255);
                AddColumn(this, "BackColorB", typeof(byte), (byte)255);
                AddColumn(this, "HAlign", typeof(int), 0);
                AddColumn(this, "VAlign", typeof(int), 1);
                AddColumn(this, "OnMokuji", typeof(bool), false);
            }

            public PageListTableRow this[int index]
            {
                get { return (PageListTableRow)this.Rows[index]; }
            }

            public PageListTableRow NewPageListTableRow()
            {
                // NewRow builds the row through NewRowFromBuilder below, so this cast holds.
                return (PageListTableRow)this.NewRow();
            }

            public void AddPageListTableRow(PageListTableRow row)
            {
                this.Rows.Add(row);
            }

            protected override Type GetRowType()
            {
                return typeof(PageListTableRow);
            }

            /// <summary>
            /// Together with GetRowType, this makes NewRow and the table's own row creation produce
            /// PageListTableRow instead of plain DataRow.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new PageListTableRow(builder);
            }
        }

        /// <summary>ページ一覧の一行</summary>
        public class PageListTableRow : DataRow
        {
            internal PageListTableRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public int PageNo
            {
                // The int, byte and bool getters cast the cell directly, so a DBNull cell throws
                // InvalidCastException; the column defaults keep new rows from holding DBNull.
                get { return (int)this["PageNo"]; }
                set { this["PageNo"] = value; }
            }

            public string PagePath
            {
                // The "as" cast turns a DBNull cell into null, so an unset path reads as null
                // instead of throwing.
                get { return this["PagePath"] as string; }
                set { this["PagePath"] = value; }
            }

            public int PageType
            {
                get { return (int)this["PageType"]; }
                set { this["PageType"] = value; }
            }

            public string Title
            {
                get { return this["Title"] as string; }
                set { this["Title"] = value; }
            }

            public byte BackColorA
            {
                get { return (byte)this["BackColorA"]; }
                set { this["BackColorA"] = value; }
            }

            public byte BackColorR
            {
                get { return (byte)this["BackColorR"]; }
                set { this["BackColorR"] = value; }
            }

            public byte BackColorG
            {
                get { return (byte)this["BackColorG"]; }
                set { this["BackColorG"] = value; }
            }

            public byte BackColorB
            {
                get { return (byte)this["BackColorB"]; }
                set { this["BackColorB"] = value; }
            }

            public int HAlign
            {
                get { return (int)this["HAlign"]; }
                set { this["HAlign"] = value; }
            }

            public int VAlign
            {
                get { return (int)this["VAlign"]; }
                set { this["VAlign"] = value; }
            }

            public bool OnMokuji
            {
                get { return (bool)this["OnMokuji"]; }
                set { this["OnMokuji"] = value; }
            }
        }

        /// <summary>ブック全体の設定（角度と背景色）</summary>
        public class BookSettingsDataTable : DataTable
        {
            public BookSettingsDataTable()
                : base("BookSettings")
            {
                // Angle defaults to 0; the tests write 180 for a book that opens from the right,
                // and the viewer then rotates both books by that angle.
                AddColumn(this, "Angle", typeof(int), 0);
                AddColumn(this, "BackColorA", typeof(byte), (byte)255);
                AddColumn(this, "BackColorR", typeof(byte), (byte)255);
                AddColumn(this, "BackColorG", typeof(byte), (byte)255);
                AddColumn(this, "BackColorB", typeof(byte), (byte)255);
            }

            public BookSettingsRow this[int index]
            {
                get { return (BookSettingsRow)this.Rows[index]; }
            }

            public BookSettingsRow NewBookSettingsRow()
            {
                return (BookSettingsRow)this.NewRow();
            }

            public void AddBookSettingsRow(BookSettingsRow row)
            {
                this.Rows.Add(row);
            }

            protected override Type GetRowType()
            {
                return typeof(BookSettingsRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new BookSettingsRow(builder);
            }
        }

        /// <summary>ブック設定の一行</summary>
        public class BookSettingsRow : DataRow
        {
            internal BookSettingsRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public int Angle
            {
                get { return (int)this["Angle"]; }
                set { this["Angle"] = value; }
            }

            public byte BackColorA
            {
                get { return (byte)this["BackColorA"]; }
                set { this["BackColorA"] = value; }
            }

            public byte BackColorR
            {
                get { return (byte)this["BackColorR"]; }
                set { this["BackColorR"] = value; }
            }

            public byte BackColorG
            {
                get { return (byte)this["BackColorG"]; }
                set { this["BackColorG"] = value; }
            }

            public byte BackColorB
            {
                get { return (byte)this["BackColorB"]; }
                set { this["BackColorB"] = value; }
            }
        }

        /// <summary>背景音（まだ行は書かれない）</summary>
        public class SoundTableDataTable : DataTable
        {
            /// <summary>
            /// No columns are added, so the table has no schema beyond its name.
            /// </summary>
            public SoundTableDataTable()
                : base("SoundTable")
            {
            }
        }
    }
}
