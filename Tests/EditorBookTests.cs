/*
 * Checks the book file from both sides. A book written through ZipPackager and BookData is read
 * back through ZipPackager and through ZipFile, which is how the viewer reads it. The tests also
 * cover ZipPackager's rules for opening, and the XML that a page row with no values set produces.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using MyPageEditor;
using MyPageEditor.Classes;
using Xunit;

namespace Tests
{
    /// <summary>The book container and page list as make-book writes them and load-book and the viewer read them.</summary>
    public class EditorBookTests
    {
        [Fact]
        public void MadeBookReadsBackAtThePartNamesItsReadersUse()
        {
            string path = TestBook.TempFile(".book");
            byte[] png = TestBook.Png;
            BookData book = new BookData();
            // The settings row is added first, as TestBook.Write does.
            book.BookSettings.AddBookSettingsRow(book.BookSettings.NewBookSettingsRow());
            using (ZipPackager zip = new ZipPackager(path))
            {
                BookData.PageListTableRow row = book.PageListTable.NewPageListTableRow();
                string resource = @"Resource\Page1.png";
                zip.AddFile(resource, new MemoryStream(png), "image/jpeg");
                // The part is added under a backslash name while the row stores forward slashes;
                // the checks below show that "/" plus this stored path finds the part through
                // GetFile, and that the zip entry itself is named with "/".
                row.PagePath = resource.Replace(@"\", "/");
                row.PageType = (int)PageListItemType.IMAGE;
                book.PageListTable.AddPageListTableRow(row);
                MemoryStream xml = new MemoryStream();
                book.WriteXml(xml);
                zip.AddFile("Document/PageList.xml", xml, "text/xml");
            }

            ZipPackager reader = new ZipPackager();
            reader.Open(path);
            try
            {
                // GetFile takes part names that begin with "/".
                XDocument list = XDocument.Load(reader.GetFile("/Document/PageList.xml"));
                // Single() also asserts that exactly one page row was written.
                string pagePath = (string)list.Descendants("PageListTable").Single().Element("PagePath");
                Assert.Equal("Resource/Page1.png", pagePath);
                MemoryStream page = new MemoryStream();
                reader.GetFile("/" + pagePath).CopyTo(page);
                Assert.Equal(png, page.ToArray());
            }
            finally
            {
                reader.Close();
            }
            // the viewer reads the parts straight from the zip by these names
            using (ZipArchive zip = ZipFile.OpenRead(path))
            {
                Assert.NotNull(zip.GetEntry("Resource/Page1.png"));
                Assert.NotNull(zip.GetEntry("Document/PageList.xml"));
            }
        }

        [Fact]
        public void OpenRefusesAMissingFileAndASecondOpen()
        {
            string path = TestBook.TempFile(".book");
            TestBook.Write(path, 0, new TestBook.Page(PageListItemType.IMAGE, "a", TestBook.Png));
            ZipPackager first = new ZipPackager();
            // Before any Open, GetFile returns null instead of throwing.
            Assert.Null(first.GetFile("/Document/PageList.xml"));
            // A missing file throws IOException, and the same packager can still open the real
            // book afterwards.
            Assert.Throws<IOException>(() => first.Open(path + ".missing"));
            first.Open(path);
            try
            {
                // While first holds the book open, another packager throws IOException both when
                // it opens the same book and when it creates a new file at a different path.
                Assert.Throws<IOException>(() => new ZipPackager().Open(path));
                Assert.Throws<IOException>(() => new ZipPackager(TestBook.TempFile(".book")));
            }
            finally
            {
                first.Close();
            }
            // After Close, GetFile returns null again.
            Assert.Null(first.GetFile("/Document/PageList.xml"));
        }

        [Fact]
        public void NewPageRowCarriesEveryColumnTheViewerCastsAndNoNamespace()
        {
            // Only the constructors' defaults fill this row, so every element asserted below comes
            // from AddColumn.
            BookData book = new BookData();
            book.BookSettings.AddBookSettingsRow(book.BookSettings.NewBookSettingsRow());
            book.PageListTable.AddPageListTableRow(book.PageListTable.NewPageListTableRow());
            MemoryStream xml = new MemoryStream();
            book.WriteXml(xml);
            xml.Position = 0;
            XDocument doc = XDocument.Load(xml);

            Assert.Equal("BookData", doc.Root.Name.LocalName);
            // No element carries a namespace, so readers can find elements by name alone.
            Assert.True(doc.Descendants().All(e => e.Name.Namespace == XNamespace.None));
            XElement row = doc.Descendants("PageListTable").Single();
            Assert.Equal((int)PageListItemType.UNKNOWN, (int)row.Element("PageType"));
            Assert.Equal(0, (int)row.Element("PageNo"));
            Assert.Equal(255, (int)row.Element("BackColorA"));
            Assert.Equal(255, (int)row.Element("BackColorR"));
            Assert.Equal(255, (int)row.Element("BackColorG"));
            Assert.Equal(255, (int)row.Element("BackColorB"));
            Assert.Equal(0, (int)row.Element("HAlign"));
            Assert.Equal(1, (int)row.Element("VAlign"));
            Assert.False((bool)row.Element("OnMokuji"));
            XElement settings = doc.Descendants("BookSettings").Single();
            Assert.Equal(0, (int)settings.Element("Angle"));
            Assert.Equal(255, (int)settings.Element("BackColorA"));
        }
    }
}
