// Stand-in for Silverlight's media types: colours, brushes, transforms, geometries and shapes hold
// their values and draw nothing; a Storyboard sets each animation's To value when it begins and
// raises Completed through the dispatcher after its duration (never when it repeats forever).
using System.Collections.Generic;
using System.IO;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows
{
    public class PropertyPath
    {
        public PropertyPath(string path)
        {
            this.Path = path;
        }

        public string Path { get; private set; }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            this.Color = color;
        }

        public Color Color { get; set; }
    }

    public class ImageSource : DependencyObject
    {
    }

    public class DoubleCollection : List<double>
    {
    }

    public class Transform : DependencyObject
    {
    }

    public class RotateTransform : Transform
    {
        public double Angle { get; set; }
    }

    public class ScaleTransform : Transform
    {
        public ScaleTransform()
        {
            this.ScaleX = 1;
            this.ScaleY = 1;
        }

        public double ScaleX { get; set; }

        public double ScaleY { get; set; }

        public double CenterX { get; set; }

        public double CenterY { get; set; }
    }

    public class Geometry : DependencyObject
    {
    }

    public class EllipseGeometry : Geometry
    {
        public Point Center { get; set; }

        public double RadiusX { get; set; }

        public double RadiusY { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>Keeps the image's bytes; decodes nothing.</summary>
    public class BitmapImage : ImageSource
    {
        public byte[] Data { get; private set; }

        public void SetSource(Stream streamSource)
        {
            MemoryStream copy = new MemoryStream();
            streamSource.CopyTo(copy);
            this.Data = copy.ToArray();
        }
    }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    public class Shape : FrameworkElement
    {
        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }

        public DoubleCollection StrokeDashArray { get; set; }
    }

    public class Ellipse : Shape
    {
    }

    public class Path : Shape
    {
        public Geometry Data { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public struct RepeatBehavior
    {
        public static RepeatBehavior Forever
        {
            get { return new RepeatBehavior { IsForever = true }; }
        }

        public bool IsForever { get; private set; }
    }

    public class Timeline : DependencyObject
    {
        public event EventHandler Completed;

        public TimeSpan? BeginTime { get; set; }

        public Duration Duration { get; set; }

        public RepeatBehavior RepeatBehavior { get; set; }

        internal void RaiseCompleted()
        {
            if (this.Completed != null)
            {
                this.Completed(this, EventArgs.Empty);
            }
        }

        /// <summary>How long one run lasts: its Duration, or (for a storyboard without one) its longest child.</summary>
        internal virtual TimeSpan Length
        {
            get
            {
                TimeSpan begin = this.BeginTime ?? TimeSpan.Zero;
                // A timeline without a Duration counts as zero long here; Silverlight gives an
                // animation with an automatic duration one second.
                return begin + (this.Duration.HasTimeSpan ? this.Duration.TimeSpan : TimeSpan.Zero);
            }
        }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }

        public double? To { get; set; }
    }

    [ContentProperty("Children")]
    public class Storyboard : Timeline
    {
        private Dispatcher.Timer pending;

        public Storyboard()
        {
            this.Children = new List<Timeline>();
        }

        public List<Timeline> Children { get; private set; }

        /// <summary>The XAML element whose names TargetName refers to.</summary>
        internal FrameworkElement NameScope { get; set; }

        public static void SetTargetName(Timeline element, string name)
        {
            element.SetAttached("Storyboard.TargetName", name);
        }

        public static string GetTargetName(Timeline element)
        {
            return (string)element.GetAttached("Storyboard.TargetName", null);
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            element.SetAttached("Storyboard.TargetProperty", path);
        }

        public static PropertyPath GetTargetProperty(Timeline element)
        {
            return (PropertyPath)element.GetAttached("Storyboard.TargetProperty", null);
        }

        internal override TimeSpan Length
        {
            get
            {
                if (this.Duration.HasTimeSpan)
                {
                    return base.Length;
                }
                TimeSpan longest = TimeSpan.Zero;
                foreach (Timeline child in this.Children)
                {
                    if (child.Length > longest)
                    {
                        longest = child.Length;
                    }
                }
                return longest;
            }
        }

        public void Begin()
        {
            this.Stop();
            foreach (Timeline child in this.Children)
            {
                DoubleAnimation animation = child as DoubleAnimation;
                if (animation != null && animation.To.HasValue && this.NameScope != null)
                {
                    object target = this.NameScope.FindName(GetTargetName(animation));
                    // The To value is set at once and From is ignored; Silverlight changes the
                    // value gradually over the duration.
                    SetPath(target, GetTargetProperty(animation).Path, animation.To.Value);
                }
            }
            if (!this.RepeatBehavior.IsForever)
            {
                this.pending = Dispatcher.Current.Schedule(this.Length, delegate
                {
                    this.pending = null;
                    // Only the storyboard raises Completed; its child timelines never do, unlike
                    // in Silverlight.
                    this.RaiseCompleted();
                });
            }
        }

        public void Stop()
        {
            // Stop cancels only the pending Completed and leaves animated values as they were set;
            // Silverlight's Stop returns them to their base values.
            if (this.pending != null)
            {
                Dispatcher.Current.Cancel(this.pending);
                this.pending = null;
            }
        }

        /// <summary>Sets the value at a path such as "Opacity" or "(UIElement.RenderTransform).(RotateTransform.Angle)".</summary>
        private static void SetPath(object target, string path, double value)
        {
            string[] steps = path.Split(new[] { ")." }, StringSplitOptions.None);
            for (int i = 0; i < steps.Length; i++)
            {
                string step = steps[i].Trim('(', ')');
                string name = step.Substring(step.LastIndexOf('.') + 1);
                Reflection.PropertyInfo property = target.GetType().GetProperty(name);
                if (i == steps.Length - 1)
                {
                    property.SetValue(target, value, null);
                }
                else
                {
                    target = property.GetValue(target, null);
                }
            }
        }
    }
}
