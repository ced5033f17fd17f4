/*
 * A Slider that reports a seek only when the user finishes dragging its horizontal thumb.
 * DragStarted saves the value, and DragCompleted raises SeekValueChanged with the old and new
 * values. Setting Value in code or clicking the track never raises SeekValueChanged. IsDragging
 * lets callers avoid overwriting Value during a drag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Zenbedex.Silverlight.MyPageViewer
{
    public class SeekSlider : System.Windows.Controls.Slider
    {
        private Thumb hThumb;
        private double dragStartValue;
        public event RoutedPropertyChangedEventHandler<double> SeekValueChanged;

        public SeekSlider()
        {
            // Themeを利用するために DefaultStyleKey を上書き。
            // 右を出力したものを見ると、Style TargetType で指定されているのがSliderなので
            // 上記のようになっている。
            this.DefaultStyleKey = typeof(Slider);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // TemplatePart
            this.hThumb = this.GetTemplateChild("HorizontalThumb") as Thumb;

            hThumb.DragStarted += new DragStartedEventHandler(DragStarted);
            hThumb.DragCompleted += new DragCompletedEventHandler(DragCompleted);
        }

        void DragStarted(object sender, DragStartedEventArgs e)
        {
            // Saved so that SeekValueChanged can report where the drag started as the old value.
            this.dragStartValue = this.Value;
        }

        void DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Raised only when there are subscribers, with the value at drag start and the final
            // value: for example, 0 to 42.5.
            if (this.SeekValueChanged != null)
                this.SeekValueChanged(this, new RoutedPropertyChangedEventArgs<double>(dragStartValue, this.Value));
        }

        /// <summary>
        /// Only valid after OnApplyTemplate has set hThumb.
        /// </summary>
        public bool IsDragging {
            get { return hThumb.IsDragging; }
        }
    }
}
