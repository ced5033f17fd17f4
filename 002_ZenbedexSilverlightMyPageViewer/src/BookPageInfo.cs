/*
 * Holds the settings for one page as plain get/set properties: number, path, type, title, tag,
 * background colour, image and sound, alignment codes, and the Repeat and OnMokuji flags. None of
 * the setters checks its value.
 */
namespace Zenbedex.Silverlight.MyPageViewer
{
    //.bookファイルのデータ
    public class BookPageInfo
    {
        private int _PageNo;
        private string _PagePath;
        /// <summary>
        /// Stored as a plain int with no range check when set.
        /// </summary>
        private int _PageType;
        private string _Title;
        private string _Tag;//ページ単位の独自情報
        /// <summary>
        /// Set to opaque white in the constructor; every other field keeps its default (0, null or
        /// false) until it is assigned.
        /// </summary>
        private System.Windows.Media.Color _BackColor;
        private string _BackImage;
        private string _BackSound;
        /// <summary>
        /// HAlign and VAlign are raw ints; this class does not convert them into layout alignments.
        /// </summary>
        private int _HAlign;
        private int _VAlign;
        private bool _Repeat;
        private bool _OnMokuji;

        public BookPageInfo()
        {
            _BackColor = System.Windows.Media.Color.FromArgb(255, 255, 255, 255);
        }

        public int PageNo
        {
            get { return _PageNo; }
            set { _PageNo = value; }
        }
        public string PagePath
        {
            get { return _PagePath; }
            set { _PagePath = value; }
        }
        public int PageType
        {
            get { return _PageType; }
            set { _PageType = value; }
        }
        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }
        public string Tag
        {
            get { return _Tag; }
            set { _Tag = value; }
        }
        /// <summary>
        /// Color is a struct, so this returns a copy; editing that copy leaves the page unchanged.
        /// Use the channel setters below instead.
        /// </summary>
        public System.Windows.Media.Color BackColor
        {
            get { return _BackColor; }
        }
        public int BackColorA
        {
            get { return _BackColor.A; }
            // Each channel setter casts to byte, which in an unchecked context wraps values
            // outside 0–255: for example, 300 is stored as 44.
            set { _BackColor.A = (byte)value; }
        }
        public int BackColorR
        {
            get { return _BackColor.R; }
            set { _BackColor.R = (byte)value; }
        }
        public int BackColorG
        {
            get { return _BackColor.G; }
            set { _BackColor.G = (byte)value; }
        }
        public int BackColorB
        {
            get { return _BackColor.B; }
            set { _BackColor.B = (byte)value; }
        }
        public string BackImage
        {
            get { return _BackImage; }
            set { _BackImage = value; }
        }
        public string BackSound
        {
            get { return _BackSound; }
            set { _BackSound = value; }
        }
        public int HAlign
        {
            get { return _HAlign; }
            set { _HAlign = value; }
        }
        public int VAlign
        {
            get { return _VAlign; }
            set { _VAlign = value; }
        }
        public bool Repeat
        {
            get { return _Repeat; }
            set { _Repeat = value; }
        }
        /// <summary>
        /// A plain flag; this class attaches no behaviour to it.
        /// </summary>
        public bool OnMokuji
        {
            get { return _OnMokuji; }
            set { _OnMokuji = value; }
        }
    }
}
