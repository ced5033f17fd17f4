/*
 * Shows a window that plays a movie file in a MediaElement with a play/pause button and a seek
 * slider. A half-second Storyboard used as a repeating timer moves the slider to the playback
 * position, except while the user holds the slider (isSeek); releasing it seeks the media there.
 * The button's text doubles as the play state. Ending playback rewinds to the start, and closing
 * the window stops the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;


namespace MyPageEditor
{
	/// <summary>MediaElement</summary>
	public partial class PreviewMovie : Window
	{
        /// <summary>Storyboardでタイマーさせる</summary>
        private Storyboard timer;
        /// <summary>シーク用のフラグ</summary>
        private bool isSeek = false;

        /// <summary>コンストラクタ</summary>
        /// <param name="sourcePath">Sourceへのパス</param>
		public PreviewMovie(string sourcePath)
		{
			this.InitializeComponent();
			mediaElement.Source = new Uri(sourcePath);
            // The media starts paused; the play button is enabled only once MediaOpened fires.
            mediaElement.Pause();
		}

        /// <summary>再生/停止ボタンクリック時の挙動</summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
            if (((Button)sender).Content.Equals("Play"))
            {
                // NaturalDuration is known only after the media has opened, which the enabled
                // button ensures; the slider works in seconds.
                this.SeekSlider.Maximum = mediaElement.NaturalDuration.TimeSpan.TotalSeconds;
                timer = new Storyboard();
                timer.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                // The Storyboard has no animations, only a duration, so Completed fires every half
                // second and timer_Completed restarts it.
                timer.Completed += this.timer_Completed;
                timer.Begin();
                mediaElement.Play();
                ((Button)sender).Content = "Pause";
            }
            else
            {
                mediaElement.Pause();
                ((Button)sender).Content = "Play";
            }
		}

        /// <summary>動画を開いた際の挙動</summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>		
        private void mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            this.PlayButton.IsEnabled = true;
        }

        /// <summary>タイマーが一定時間で鳴った場合の処理</summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        void timer_Completed(object sender, EventArgs e)
        {
            if (!isSeek)
            {
                SeekSlider.Value = mediaElement.Position.TotalSeconds;
            }
            // Restarting here keeps the timer ticking, also while playback is paused.
            timer.Begin();
        }

        /// <summary>シーク開始の処理</summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void SeekSlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isSeek = true;
        }

        /// <summary>シーク終了に処理</summary>
        private void SeekSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isSeek)
            {
                mediaElement.Pause();
                // Slider seconds become milliseconds, e.g. 12.5 gives a position of 12500 ms.
                mediaElement.Position = new TimeSpan(0, 0, 0, 0, (int)(SeekSlider.Value * 1000.0));
                // Playback resumes only if the button shows Pause, meaning it was running before
                // the seek.
                if (!PlayButton.Content.Equals("Play"))
                {
                    mediaElement.Play();
                    timer.Begin();
                }
                isSeek = false;
            }
        }

        /// <summary>ウィンドウを閉じた際にタイマーを止める</summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (timer != null)
            {
                timer.Stop();
            }
        }

        /// <summary>動画の再生を終了した際の処理</summary>
        private void mediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            mediaElement.Pause();
            PlayButton.Content = "Play";
            mediaElement.Position = new TimeSpan(0);
            SeekSlider.Value = 0;
        }
	}
}
