// Stand-in for Silverlight's MediaElement: decodes nothing. Once the element is in a loaded tree
// and has a source, MediaOpened is raised through the dispatcher; the clip's length comes from the
// AVI header (avih: total frames x microseconds per frame); Position follows the dispatcher's clock
// while playing, and MediaEnded is raised when it passes the end.
using System.IO;
using System.Windows.Threading;

namespace System.Windows.Media
{
    public enum MediaElementState { Closed, Opening, Buffering, Playing, Paused, Stopped }
}

namespace System.Windows.Controls
{
    using System.Windows.Media;

    public class MediaElement : FrameworkElement
    {
        private Stream source;
        private int sourceVersion;
        private int openedVersion = -1;
        private TimeSpan position;
        private TimeSpan playStartClock;
        private Dispatcher.Timer ending;

        public MediaElement()
        {
            this.AutoPlay = true;
            this.Volume = 0.5;
            this.CurrentState = MediaElementState.Closed;
        }

        public event RoutedEventHandler MediaOpened;

        public event RoutedEventHandler MediaEnded;

        public bool AutoPlay { get; set; }

        /// <summary>
        /// Volume and IsMuted are only stored, since nothing is played.
        /// </summary>
        public double Volume { get; set; }

        public bool IsMuted { get; set; }

        public MediaElementState CurrentState { get; private set; }

        public Duration NaturalDuration { get; private set; }

        public TimeSpan Position
        {
            get
            {
                if (this.CurrentState != MediaElementState.Playing)
                {
                    return this.position;
                }
                TimeSpan now = this.position + (Dispatcher.Now - this.playStartClock);
                return now < this.NaturalDuration.TimeSpan ? now : this.NaturalDuration.TimeSpan;
            }
            set
            {
                bool playing = this.CurrentState == MediaElementState.Playing;
                this.Halt(MediaElementState.Paused);
                this.position = value < TimeSpan.Zero ? TimeSpan.Zero : value;
                if (playing)
                {
                    this.Play();
                }
            }
        }

        public void SetSource(Stream stream)
        {
            this.Halt(MediaElementState.Opening);
            this.source = stream;
            this.sourceVersion++;
            if (this.IsLoaded)
            {
                this.PostOpen();
            }
        }

        public void Play()
        {
            if (this.openedVersion != this.sourceVersion || this.CurrentState == MediaElementState.Playing)
            {
                return;
            }
            this.playStartClock = Dispatcher.Now;
            this.CurrentState = MediaElementState.Playing;
            TimeSpan left = this.NaturalDuration.TimeSpan - this.position;
            this.ending = Dispatcher.Current.Schedule(left > TimeSpan.Zero ? left : TimeSpan.Zero, this.End);
        }

        public void Pause()
        {
            if (this.CurrentState == MediaElementState.Playing)
            {
                this.Halt(MediaElementState.Paused);
            }
        }

        public void Stop()
        {
            if (this.openedVersion == this.sourceVersion)
            {
                this.Halt(MediaElementState.Stopped);
                this.position = TimeSpan.Zero;
            }
        }

        internal override void OnLoaded()
        {
            base.OnLoaded();
            if (this.source != null && this.openedVersion != this.sourceVersion)
            {
                this.PostOpen();
            }
        }

        private void Halt(MediaElementState state)
        {
            if (this.ending != null)
            {
                this.position = this.Position;
                Dispatcher.Current.Cancel(this.ending);
                this.ending = null;
            }
            this.CurrentState = state;
        }

        private void PostOpen()
        {
            int version = this.sourceVersion;
            Dispatcher.Current.BeginInvoke(delegate
            {
                if (version != this.sourceVersion || this.openedVersion == version)
                {
                    return;
                }
                this.openedVersion = version;
                // Without an avih chunk in the first 4096 bytes the length is zero, so Play
                // schedules the end with no delay and MediaEnded follows without any playback
                // time.
                this.NaturalDuration = new Duration(AviLength(this.source));
                this.position = TimeSpan.Zero;
                this.CurrentState = MediaElementState.Paused;
                if (this.MediaOpened != null)
                {
                    this.MediaOpened(this, new RoutedEventArgs());
                }
                if (this.AutoPlay)
                {
                    this.Play();
                }
            });
        }

        private void End()
        {
            this.ending = null;
            this.position = this.NaturalDuration.TimeSpan;
            this.CurrentState = MediaElementState.Paused;
            if (this.MediaEnded != null)
            {
                this.MediaEnded(this, new RoutedEventArgs());
            }
        }

        /// <summary>Total frames x microseconds per frame, from the avih chunk; zero when there is none.</summary>
        private static TimeSpan AviLength(Stream stream)
        {
            byte[] head = new byte[4096];
            stream.Seek(0, SeekOrigin.Begin);
            int read = stream.Read(head, 0, head.Length);
            stream.Seek(0, SeekOrigin.Begin);
            for (int i = 12; i + 32 <= read; i++)
            {
                if (head[i] == 'a' && head[i + 1] == 'v' && head[i + 2] == 'i' && head[i + 3] == 'h')
                {
                    long microSecPerFrame = BitConverter.ToUInt32(head, i + 8);
                    long totalFrames = BitConverter.ToUInt32(head, i + 24);
                    return TimeSpan.FromTicks(microSecPerFrame * totalFrames * 10);
                }
            }
            return TimeSpan.Zero;
        }
    }
}
