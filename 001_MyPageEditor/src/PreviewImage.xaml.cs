/*
 * Shows the image source passed to the constructor in the window's Preview element, which exists
 * only after InitializeComponent runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MyPageEditor
{
    /// <summary>
    /// PreviewImage.xaml の相互作用ロジック
    /// </summary>
    public partial class PreviewImage : Window
    {
        public PreviewImage(ImageSource source)
        {
            
            InitializeComponent();
            this.Preview.Source = source;
        }
    }
}
