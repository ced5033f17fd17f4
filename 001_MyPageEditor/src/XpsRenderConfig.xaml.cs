/*
 * Dialog that lets the user pick an XPS rendering mode with three radio buttons and returns true
 * when OK is pressed.
 */
using System.Windows;

namespace MyPageEditor
{
	/// <summary>XPSドキュメントをImage化するときのレンダリングモードを指定するダイアログ</summary>
	public partial class XpsRenderConfig : Window
	{
		public XpsRenderConfig()
		{
			this.InitializeComponent();
		}

		/// <summary>OKボタンの処理</summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
			this.Close();
		}

		/// <summary>レンダリングモードを操作するプロパティ</summary>
		public int RenderMode
		{
			get
			{
				// Rough maps to 0, Fine to 2, and Normal or nothing checked to 1; the setter maps
				// back, with any other value checking Normal.
				int value = 1;
				if (Fine.IsChecked == true)
				{
					value = 2;
				}
				else if (Rough.IsChecked == true)
				{
					value = 0;
				}
				return value;
			}
			set
			{
				if (value == 0)
				{
					this.Rough.IsChecked = true;
				}
				else if (value == 2)
				{
					this.Fine.IsChecked = true;
				}
				else
				{
					this.Normal.IsChecked = true;
				}
			}
		}
	}
}
