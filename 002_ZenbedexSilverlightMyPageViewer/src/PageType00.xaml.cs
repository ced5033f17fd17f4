/*
 * A static page that shows its Target element's Source. MakeChild copies the source, alignment and
 * both backgrounds into a new instance for the page-turn visuals. OnActive and OnNotActive do
 * nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

    namespace Zenbedex.Silverlight.MyPageViewer
{
    public partial class PageType00 : UserControl,IBookPage
    {
        public PageType00()
        {
            InitializeComponent();
        }

        //このページのコピーを作ります。
        //単にページをめくるときの効果のために利用します。
        public PageType00 MakeChild()
        {
            // Unlike MokujiType01, this creates a new copy on every call instead of reusing one.
            PageType00 child = new PageType00();
            child.Target.Source = this.Target.Source;
            child.Target.HorizontalAlignment = this.Target.HorizontalAlignment;
            child.Target.VerticalAlignment = this.Target.VerticalAlignment;
            child.Background = base.Background;
            child.LayoutRoot.Background = this.LayoutRoot.Background;

            return child;

        }

        //ページが表示される直前
        public void OnActive()
        {
        }

        //ページが見えなくなってそのまま前、もしくは後方へ行ってしまう場合
        public void OnNotActive()
        {
        }
    }
}
