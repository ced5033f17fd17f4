/*
 * Takes one frame of a video as a System.Drawing.Bitmap. It opens the file in the shared, muted
 * MediaPlayer, pumps the dispatcher until the video size is known, draws the player into a
 * RenderTargetBitmap, and passes the result through a BMP encoder into a memory stream. Dispose
 * closes the player.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace MyPageEditor
{
    /// <summary>
    /// 動画ファイルの一コマを MediaPlayer で取り出し、サムネイルの Bitmap にする
    /// </summary>
    class ThumbnailCreator : IDisposable
    {
        private MediaPlayer _player = new MediaPlayer();

        public System.Drawing.Bitmap GetThumbnail(string path)
        {
            // ScrubbingEnabled lets the player render a frame while it is paused.
            _player.ScrubbingEnabled = true;
            _player.IsMuted = true;
            _player.Open(new Uri(path));
            _player.Pause();

            // Open は非同期なので、動画の大きさが分かるまで（最長5秒）ディスパッチャを回す
            DateTime limit = DateTime.Now.AddSeconds(5);
            while (_player.NaturalVideoWidth == 0 && DateTime.Now < limit)
            {
                // An empty Invoke at Background priority returns only after work of higher
                // priority has run, which gives the player's open events a chance to set
                // NaturalVideoWidth.
                Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
            }
            // Max with 1 keeps the size positive, as RenderTargetBitmap requires, when the size
            // never arrives within the five seconds; the result is then a 1 x 1 image.
            int width = Math.Max(_player.NaturalVideoWidth, 1);
            int height = Math.Max(_player.NaturalVideoHeight, 1);

            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawVideo(_player, new Rect(0, 0, width, height));
            }
            // At 96 DPI one device-independent unit is one pixel, so the bitmap matches the
            // rectangle drawn above.
            RenderTargetBitmap image = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            image.Render(visual);

            var encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            // Bitmap は読み込んだストリームを使い続けるので閉じない
            var stream = new MemoryStream();
            encoder.Save(stream);
            return new System.Drawing.Bitmap(stream);
        }

        public void Dispose()
        {
            _player.Close();
        }
    }
}
