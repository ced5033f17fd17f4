/*
 * Plain data record for one page of a book: identity and path, type, title and tag, background
 * color, image and sound, alignment and two flags. Only the color gets an explicit start value,
 * opaque white; the strings start null, the ints 0 and the flags false. As in BookSetting, the
 * color is read whole and written per channel.
 */
using System.Windows.Media;

namespace MyPageEditor
{
    public class BookPageInfo
    {
        private int _PageNo;                    //ページ番号
        private string _PagePath;               //ページIdパス
        private int _PageType;                  //ページタイプ
        private string _Title;                  //ページタイトル
        private string _Tag;                    //文字タグ
        /// <summary>
        /// The channel setters change this field's bytes in place, which works because it is a
        /// field and not a property returning a copy.
        /// </summary>
        private Color _BackColor;               //背景色
        private string _BackImage;              //背景イメージIdパス
        private string _BackSound;              //背景音Idパス
        private int _HAlign;                    //横方向の整列
        private int _VAlign;                    //縦方向の整列
        private bool _Repeat;                   //背景の繰り返し
        private bool _OnMokuji;                 //目次に入れる

        public BookPageInfo()
        {
            _BackColor = Color.FromArgb(255,255,255,255);
        }     
        
        public int PageNo
        {
            get {return _PageNo;}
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
        /// Read-only and returns a copy; change the color through the four channel properties.
        /// </summary>
        public Color BackColor
        {
            get { return _BackColor; }
        }

        public int BackColorA
        {
            get { return _BackColor.A; }
            // The byte cast does not clamp: in an unchecked context 256 is stored as 0.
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

        /// <summary>
        /// HAlign and VAlign are plain ints with no range check.
        /// </summary>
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

        public bool OnMokuji
        {
            get { return _OnMokuji; }
            set { _OnMokuji = value; }
        }
    }
}
