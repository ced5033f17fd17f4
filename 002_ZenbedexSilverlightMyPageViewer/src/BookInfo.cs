/*
 * Holds book-wide display settings: a background colour that starts as opaque white, plus an angle
 * that starts at 0. The colour is exposed both as a whole Color and as four int channel
 * properties.
 */
namespace Zenbedex.Silverlight.MyPageViewer
{
    public class BookInfo
    {
        private System.Windows.Media.Color _BackColor;
        private int _Angle;
        public BookInfo()
        {
            _BackColor = System.Windows.Media.Color.FromArgb(255, 255, 255, 255);
            _Angle = 0;
        }

        /// <summary>
        /// Color is a struct, so this returns a copy; change channels through the BackColorA/R/G/B
        /// setters, which write into the field.
        /// </summary>
        public System.Windows.Media.Color BackColor
        {
            get { return _BackColor; }
        }
        public int BackColorA
        {
            get { return _BackColor.A; }
            // The byte cast keeps only the low 8 bits in the default unchecked context, so 256
            // stores 0 and -1 stores 255.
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
