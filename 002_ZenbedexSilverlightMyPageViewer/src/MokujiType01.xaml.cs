/*
 * A contents page. AddContents adds one styled Button per entry to the Target panel and stores the
 * entry's page number in the button's Tag. A click raises PageSelected with that number, so the
 * listener can navigate. MakeChild builds a second instance once and reuses it, refilling it with
 * button copies, alignment and backgrounds for the page-turn visuals. The copied buttons have no
 * Click handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

    namespace Zenbedex.Silverlight.MyPageViewer
{
    //もくじページ
    public partial class MokujiType01 : UserControl,IBookPage
    {
        public delegate void PageSelectedEventHandler(object sender,PageSelectedEventArgs e);
        public event PageSelectedEventHandler PageSelected;

        /// <summary>
        /// The cached copy that MakeChild creates on its first call and reuses afterwards, so there
        /// is at most one copy per page.
        /// </summary>
        private MokujiType01 child;

        public MokujiType01()
        {
            InitializeComponent();
            // XAMLに定義されていたテストデータをクリアする
            Target.Children.Clear();

        }

        //このページのコピーを作ります。
        //単にページをめくるときの効果のために利用します。
        public MokujiType01 MakeChild()
        {
            //実行用のインスタンスを作る
            if (this.child == null)
            {
                child = new MokujiType01();
            }

            //残っていたらとりあえずクリアする
            if (child.Target.Children.Count > 0)
            {
                // Earlier copies of the list are removed, so repeated calls do not duplicate the
                // entries.
                child.Target.Children.Clear();
            }


            //リスト作成
            foreach (var item in Target.Children)
            {
                // This cast expects every child to be a Button: the constructor clears the XAML
                // children, and AddContents adds only Buttons.
                Button sourceButton = (Button)item;
                // The clone has no Click handler, so clicks on the copy never raise PageSelected.
                Button newButton = ButtonClone(sourceButton);

                child.Target.Children.Add(newButton);
            }

            //パネルのアラインメント
            child.Target.HorizontalAlignment = this.Target.HorizontalAlignment;
            child.Target.VerticalAlignment = this.Target.VerticalAlignment;

            //パネルの背景色
            child.Background = base.Background;
            // Both the control background and the LayoutRoot background are copied, so the copy
            // looks the same during the turn.
            child.LayoutRoot.Background = this.LayoutRoot.Background;

            return child;


        }

        //ボタンのコピーを作る「シャローコピー」ってやつ
        private Button ButtonClone(Button button)
        {
            Button newButton = new Button();
            newButton.Content = button.Content;
            // The Tag carries the page number, so the copy holds the same numbers as the original.
            newButton.Tag = button.Tag;
            newButton.HorizontalAlignment = button.HorizontalAlignment;
            newButton.Style = button.Style;

            return newButton;
        }

        /// <summary>
        /// Changes only the panel. Buttons that are already added keep the HorizontalAlignment they
        /// copied from the panel when AddContents ran.
        /// </summary>
        public void SetAlignment(HorizontalAlignment hAlign,VerticalAlignment vAlign)
        {
            if (this.Target != null)
            {
                this.Target.HorizontalAlignment = hAlign;
                this.Target.VerticalAlignment = vAlign;
            }
        }

        //リストに項目を追加する
        public void AddContents(string title, int pageNo)
        {
            // サブ項目クラスのインスタンスを生成する
            Button mokuji = new Button();
            // サブ項目クラスのプロパティに値を設定する

            //ボタンにテキストを入れる
            mokuji.Content = title;

            //ボタンにTagとしてページ番号を入れておく
            mokuji.Tag = pageNo;

            //ボタンのスタイルを指定
            mokuji.Style = (Style)this.Resources["MokujiButtonStyle"];
            //ボタンの水平アラインメントを指定
            mokuji.HorizontalAlignment = this.Target.HorizontalAlignment;

            //クリックイベントハンドラ
            mokuji.Click += new RoutedEventHandler(mokuji_Click);

            // 親要素のXAMLタグに、今生成した項目を追加
            this.Target.Children.Add(mokuji);

        }

        //クリックイベントハンドラ
        //押されたボタンの番号をイベントとして発行
        //親側に処理をまかせる。
        private void mokuji_Click(object sender, RoutedEventArgs e)
        {
            Button clickedButton = sender as Button;
            if (clickedButton != null)
            {
                // Raised only when a listener is attached. The unboxing cast expects the Tag to
                // hold the int from AddContents: for example, AddContents("Intro", 3) gives PageNo
                // 3.
                if (PageSelected != null)
                {
                    //ボタンのタグにはリスト処理時にページ番号が入れてあるのでそれを引き抜く
                    PageSelected(this,new PageSelectedEventArgs((int)clickedButton.Tag));
                }
            }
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
