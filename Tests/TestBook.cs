/*
 * Writes book files for the tests with the editor's own ZipPackager and BookData. It also provides
 * a fresh temp path for each call, a 1 x 1 PNG and a minimal AVI header. Page describes one list
 * entry; Missing leaves the entry's part out of the zip while the page list still names it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MyPageEditor;
using MyPageEditor.Classes;

namespace Tests
{
    /// <summary>Writes books as the editor's make-book does, with its own ZipPackager and BookData.</summary>
    public static class TestBook
    {
        /// <summary>A 1 x 1 PNG.</summary>
        public static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");

        /// <summary>
        /// The bytes are in A, R, G, B order, as Write stores them in BookSettings; ViewerTests
        /// compares the viewer's background with this array.
        /// </summary>
        public static readonly byte[] Background = { 255, 10, 20, 30 };

        public class Page
        {
            /// <summary>
            /// Only type, title and data are required; a page is by default not in the contents
            /// list, has its part present and uses HAlign 0 (Inside).
            /// </summary>
            public Page(PageListItemType type, string title, byte[] data, bool onMokuji = false, bool missing = false, int hAlign = 0)
            {
                this.HAlign = hAlign;
                this.Type = type;
                this.Title = title;
                this.Data = data;
                this.OnMokuji = onMokuji;
                this.Missing = missing;
            }

            public PageListItemType Type;
            public string Title;
            public byte[] Data;
            public bool OnMokuji;
            public bool Missing;
            public int HAlign;
        }

        public static string TempFile(string extension)
        {
            // A new GUID directory on each call keeps each book, and anything written beside it,
            // apart from every other test; the file name is always "book" plus the extension.
            string dir = Path.Combine(Path.GetTempPath(), "mypage-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "book" + extension);
        }

        /// <summary>An AVI header: total frames x microseconds per frame is the clip's length.</summary>
        public static byte[] Avi(int frames, int microSecPerFrame)
        {
            // The avih chunk is fourteen ints in BitConverter's byte order; the first is
            // microseconds per frame and the fifth is total frames, so Avi(30, 100000) gives 30 x
            // 0.1 s = 3 s, the seek maximum that ViewerTests expects.
            List<byte> avih = new List<byte>();
            foreach (int v in new[] { microSecPerFrame, 0, 0, 0, frames, 0, 1, 0, 2, 2, 0, 0, 0, 0 })
            {
                avih.AddRange(BitConverter.GetBytes(v));
            }
            // The result nests as RIFF(size) "AVI " LIST(size) hdrl avih(size) data; the hdrl list
            // type itself has no size of its own.
            byte[] hdrl = Chunk("hdrl", Chunk("avih", avih.ToArray(), true), false);
            byte[] body = Ascii("AVI ").Concat(Chunk("LIST", hdrl, true)).ToArray();
            return Chunk("RIFF", body, true);
        }

        /// <summary>The pages in list order, each part as Resource\PageN.ext, then Document/PageList.xml.</summary>
        public static void Write(string path, int angle, params Page[] pages)
        {
            BookData book = new BookData();
            BookData.BookSettingsRow settings = book.BookSettings.NewBookSettingsRow();
            settings.Angle = angle;
            settings.BackColorA = Background[0];
            settings.BackColorR = Background[1];
            settings.BackColorG = Background[2];
            settings.BackColorB = Background[3];
            book.BookSettings.AddBookSettingsRow(settings);
            using (ZipPackager zip = new ZipPackager(path))
            {
                for (int i = 0; i < pages.Length; i++)
                {
                    BookData.PageListTableRow row = book.PageListTable.NewPageListTableRow();
                    // PageNo is the zero-based position in the list.
                    row.PageNo = i;
                    row.PageType = (int)pages[i].Type;
                    row.Title = pages[i].Title;
                    row.OnMokuji = pages[i].OnMokuji;
                    row.HAlign = pages[i].HAlign;
                    // A page with null data (such as the contents page) gets no part and no
                    // PagePath.
                    if (pages[i].Data != null)
                    {
                        string ext = pages[i].Type == PageListItemType.MOVIE ? ".avi" : ".png";
                        // Part names count from one: the page at index 2 becomes
                        // Resource\Page3.png, and a MOVIE page gets ".avi" instead.
                        string resource = @"Resource\Page" + (i + 1) + ext;
                        // A Missing page still gets its PagePath below, so the list names a part
                        // that is not in the zip.
                        if (!pages[i].Missing)
                        {
                            zip.AddFile(resource, new MemoryStream(pages[i].Data), "image/jpeg");
                        }
                        row.PagePath = resource.Replace(@"\", "/");
                    }
                    book.PageListTable.AddPageListTableRow(row);
                }
                MemoryStream xml = new MemoryStream();
                book.WriteXml(xml);
                zip.AddFile("Document/PageList.xml", xml, "text/xml");
            }
        }

        private static byte[] Chunk(string id, byte[] data, bool sized)
        {
            // A sized chunk is the id, the 4-byte length of the data, then the data; an unsized
            // chunk is the id followed directly by the data.
            return sized ? Ascii(id).Concat(BitConverter.GetBytes(data.Length)).Concat(data).ToArray() : Ascii(id).Concat(data).ToArray();
        }

        private static byte[] Ascii(string text)
        {
            return System.Text.Encoding.ASCII.GetBytes(text);
        }
    }
}
