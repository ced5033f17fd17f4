/*
 * A window with no behavior of its own beyond loading its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace MyPageEditor 
{
    /// <summary>
    /// waitwindow.xaml の相互作用ロジック
    /// </summary>
    public partial class WaitWindow : Window
    {

        public WaitWindow()
        {
            InitializeComponent();
        }
    }
}
