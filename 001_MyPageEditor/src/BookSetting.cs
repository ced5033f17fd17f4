/*
 * Holds book-wide settings: a background color that starts as opaque white and an integer angle
 * that starts at 0. The color is read whole through BackColor and written one channel at a time
 * through the A, R, G and B properties.
 */
using System.Windows.Media;

namespace MyPageEditor
{
    public class BookSetting
    {
        private Color _BackColor;               //背景色
        private int _Angle;

        public BookSetting()
        {
            _BackColor = Color.FromArgb(255,255,255,255);
            _Angle = 0;
        }     

        public Color BackColor
        {
            get { return _BackColor; }
        }

        public int BackColorA
        {
            get { return _BackColor.A; }
            // Writes the byte into the struct field in place. The cast does not clamp, so in an
            // unchecked context 300 is stored as 44.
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

        public int Angle
        {
            get { return _Angle; }
            set { _Angle = value; }
        }
    }
}
