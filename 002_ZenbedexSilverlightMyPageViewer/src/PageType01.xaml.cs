/*
 * A video page. SetMovieSource buffers the stream into a MemoryStream and loads it paused at half
 * volume. After the media opens, a 0.5-second Storyboard keeps restarting itself to move the seek
 * bar to the playback position. MakeChild makes a muted copy with its own buffer. Play, pause,
 * seek, volume, end and deactivation on the original are repeated on the copy, and each tick moves
 * the copy back when the two positions differ by more than half a second.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO;

namespace Zenbedex.Silverlight.MyPageViewer
{
    public partial class PageType01 : UserControl,IBookPage
    {
        //動画ページ
        private Stream _source;
        /// <summary>
        /// A storyboard with no animations, used only as a repeating 0.5-second tick;
        /// movie_MediaOpened replaces it each time.
        /// </summary>
        private Storyboard timer;
        /// <summary>
        /// The latest copy from MakeChild; it is null until MakeChild runs, and each handler checks
        /// it before mirroring a change.
        /// </summary>
        PageType01 child;
        public bool MediaLoadComplete;
    
        public PageType01()
        {
            InitializeComponent();
            _source = null;
        }

        public void SetMovieSource(Stream source)
        {
            // A null source leaves the element and _source unchanged.
            if (source != null)
            {
                _source = CopyStream(source);

                movie.SetSource(_source);
                // AutoPlay is off, so playback waits for PlayButton.
                movie.AutoPlay = false;

                Volume_Slider.Value = 0.5;   //初期状態では動画は半分の音量で再生する
            }
        }

        /// <summary>
        /// 本体の再ロードによって動画のストリームが閉じられてしまうのを避けるために、
        /// ストリームのコピーを取り、そのコピーに対して操作を行う。
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private static MemoryStream CopyStream(Stream source)
        {
            // Copies in 4096-byte reads until Read returns 0. For example, a 10,000-byte stream is
            // read as 4096, 4096 and 1808 bytes.
            MemoryStream dest = new MemoryStream();
            byte[] buffer = new byte[4096];
            int readSize = 0;

            //なぜかストリームの最後にシークしている場合がある
            //（理由不明。バグ？）のでごまかし。
            //もちろん、理由が分かっているのであればこんな処理は
            //全く不要である。
            source.Seek(0, SeekOrigin.Begin);

            while ((readSize = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                dest.Write(buffer, 0, readSize);
            }
            // Rewinds the copy so the media element reads it from byte 0.
            dest.Seek(0, SeekOrigin.Begin);

            return dest;
        }
        /// <summary>
        /// Reads _source directly, so a movie source must have been set before the control loads.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // When the movie is not playing, it is reloaded from the start of the buffered copy,
            // and PlayButton stays disabled until movie_MediaOpened enables it again.
            if (movie.CurrentState != MediaElementState.Playing)
            {
                //動画が再生中でない（再ロードが行われた）の場合は、
                //動画ファイルを読み込み状態に戻して待機させる。
                //ここまでやるのは、再ロード直後だと、UIスレッドが占有されているためか、
                //Seek_SliderのDragCompleteが呼ばれなくなってしまうため。
                this._source.Seek(0, SeekOrigin.Begin);
                movie.SetSource(_source);
                PlayButton.IsEnabled = false;
                PlayButton.Content = "Play";
            }
        }

        private void movie_MediaOpened(object sender, RoutedEventArgs e)
        {
            this.PlayButton.IsEnabled = true;

            MediaElement target = (MediaElement)sender;
            Duration duration = target.NaturalDuration;
            // The slider range is in seconds: for example, a 90.4 s clip gives a Maximum of 90.4,
            // and Seek_Slider_SeekValueChanged turns slider values back into a Position.
            double maxSeekValue = duration.TimeSpan.TotalSeconds;
            Seek_Slider.Maximum = maxSeekValue;

            // A fresh storyboard is created on each open; each one restarts itself in
            // timer_Completed, so the one from the previous open is stopped first.
            if (timer != null)
            {
                timer.Stop();
            }
            timer = new Storyboard();
            timer.Duration = new Duration(TimeSpan.FromSeconds(0.5));   //0.5秒おきにシークバーを更新。
            timer.Completed += new EventHandler(timer_Completed);
            timer.Begin();

            // The copy's range is updated here only if the copy already exists when the media
            // opens.
            if (child != null)
            {
                child.Seek_Slider.Maximum = maxSeekValue;
            }
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            if (movie.CurrentState == MediaElementState.Playing)
            {
                movie.Pause();
                PlayButton.Content = "Play";
                if (child != null)
                {
                    child.movie.Pause();
                    // Pausing also moves the copy to the original's position, so both stop on the
                    // same frame.
                    child.movie.Position = movie.Position;
                    child.PlayButton.Content = "Play";

                }
            }
            else
            {
                movie.Play();
                PlayButton.Content = "Pause";
                if (child != null)
                {
                    // The copy is made silent each time before it plays, so only the original can
                    // be heard.
                    child.movie.Volume = 0;
                    child.movie.IsMuted = true;
                    child.movie.Play();
                    child.PlayButton.Content = "Pause";

                }
            }


        }

        /// <summary>
        /// シークバーの値が操作されたときの処理。
        /// シークバーは0〜動画の秒数の値をとり、再生している最中は一定時間毎に現在の再生時間に応じた値が代入される。
        /// 代入が行われた場合は、このメソッドは呼ばれない。
        /// このメソッドが呼ばれるのは、ユーザーがスライダーを動かしたときだけである。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Seek_Slider_SeekValueChanged(object sender, RoutedEventArgs e)
        {
            RoutedPropertyChangedEventArgs<double> args = (RoutedPropertyChangedEventArgs<double>)e;

            // Seconds become milliseconds, with the fraction cut off: for example, 12.3456 becomes
            // 12345 ms.
            movie.Position = new TimeSpan(0, 0, 0, 0, (int)(args.NewValue * 1000));

            if (child != null)
            {
                child.movie.Position = movie.Position;
            }

        }

        /// <summary>
        /// 一定間隔でシークバーを更新し続けるための方法。
        /// ユーザーが操作中の場合は更新を行わず、メディア要素の現在の
        /// Position値に応じて位置を更新する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer_Completed(object sender, EventArgs e)
        {
            // While the user drags, the thumb is not moved under them. After the checks, the same
            // storyboard is started again, so this tick repeats until movie_MediaOpened stops it.
            if (!Seek_Slider.IsDragging)
            {
                double seekSliderValue = movie.Position.TotalSeconds;
                Seek_Slider.Value = seekSliderValue;

                if (child != null)
                {
                    child.Seek_Slider.Value = seekSliderValue;
                }
            }

            //それぞれの再生位置が0.5秒以上離れていたら強制的に再生位置を補正する
            if (child != null)
            {
                TimeSpan parent = movie.Position;
                // Example: the original is at 10.0 s and the copy at 9.3 s, a gap of 0.7 > 0.5. A
                // playing copy is moved to 10.0; a copy that is not playing is only started, and a
                // later tick moves it if the gap is still there.
                if (Math.Abs(parent.TotalSeconds - child.movie.Position.TotalSeconds) > 0.5)
                {
                    if (child.movie.CurrentState == MediaElementState.Playing)
                    {
                        child.movie.Position = movie.Position;
                    }
                    else
                    {
                        child.movie.Play();
                    }
                }
            }

            ((Storyboard)sender).Begin();
        }

        private void Volume_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.movie != null)
            {
                // While the movie is muted, moving the slider changes neither the volume nor the
                // copy.
                if (this.movie.IsMuted == false)
                {
                    this.movie.Volume = e.NewValue;
                    if (child != null)
                    {
                        // Only the copy's slider value is set here; the copy's volume is not
                        // assigned directly.
                        child.Volume_Slider.Value = e.NewValue;
                    }
                }
            }
        }

        private void movie_MediaEnded(object sender, RoutedEventArgs e)
        {
            //再生が終了したら、最初の状態に戻しておく（手動で対応するしかなかった。。。）
            movie.Position = new TimeSpan();
            this.PlayButton.Content = "Play";

            if (child != null)
            {
                // The copy is reset to its start as well, so the two stay matched for the next
                // play.
                child.movie.Position = new TimeSpan();
                child.PlayButton.Content = "Play";
            }

        }

        //このページのコピーを作ります。
        //コピーは動作しません。コピー側の操作では動画も停止しません。
        //単にページをめくるときの効果のために利用します。
        public PageType01 MakeChild()
        {
            // Each call replaces child, so only the newest copy is kept in step.
            child = new PageType01();
            // CopyStream rewinds _source and reads it to the end, giving the copy its own
            // MemoryStream.
            child.SetMovieSource(this._source);
            child.movie.IsMuted = true;
            child.movie.HorizontalAlignment = this.movie.HorizontalAlignment;
            child.movie.VerticalAlignment = this.movie.VerticalAlignment;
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
            // Stop halts playback and returns the position to the start; the copy is stopped too,
            // so neither keeps playing off-screen.
            movie.Stop();
            PlayButton.Content = "Play";
            if (child != null)
            {
                child.movie.Stop();
                child.PlayButton.Content = "Play";
            }
        }
    }
}
