// Stand-in for Silverlight's element tree: no layout, no drawing, no input system. Elements know
// their parent and children; Loaded is raised when an element joins a loaded tree; plain public
// methods raise the mouse events that a user's pointer would.
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public enum HorizontalAlignment { Left, Center, Right, Stretch }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public struct Point
    {
        public Point(double x, double y)
            : this()
        {
            this.X = x;
            this.Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height)
            : this()
        {
            this.Width = width;
            this.Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double uniform)
            : this(uniform, uniform, uniform, uniform)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
            : this()
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }
    }

    public enum GridUnitType { Auto, Pixel, Star }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type)
            : this()
        {
            this.Value = value;
            this.GridUnitType = type;
        }

        public double Value { get; private set; }

        public GridUnitType GridUnitType { get; private set; }
    }

    public struct Duration
    {
        private readonly TimeSpan? timeSpan;

        public Duration(TimeSpan timeSpan)
        {
            this.timeSpan = timeSpan;
        }

        public bool HasTimeSpan
        {
            get { return this.timeSpan.HasValue; }
        }

        public TimeSpan TimeSpan
        {
            get { return this.timeSpan.Value; }
        }
    }

    public class DependencyProperty
    {
        private DependencyProperty(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }

        public static DependencyProperty Register(string name)
        {
            return new DependencyProperty(name);
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<string, object> attached = new Dictionary<string, object>();

        internal void SetAttached(string key, object value)
        {
            this.attached[key] = value;
        }

        internal object GetAttached(string key, object defaultValue)
        {
            object value;
            return this.attached.TryGetValue(key, out value) ? value : defaultValue;
        }

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.Current; }
        }

        /// <summary>Reads the CLR property of the same name.</summary>
        public object GetValue(DependencyProperty dp)
        {
            return this.GetType().GetProperty(dp.Name).GetValue(this, null);
        }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public SizeChangedEventArgs(Size newSize)
        {
            this.NewSize = newSize;
        }

        public Size NewSize { get; private set; }
    }

    public class UIElement : DependencyObject
    {
        private Visibility visibility;

        public UIElement()
        {
            this.Opacity = 1.0;
            this.IsHitTestVisible = true;
        }

        public event MouseButtonEventHandler MouseLeftButtonDown;

        public event MouseButtonEventHandler MouseLeftButtonUp;

        public event MouseEventHandler MouseMove;

        public event MouseEventHandler MouseEnter;

        public event MouseEventHandler MouseLeave;

        internal UIElement VisualParent { get; set; }

        internal bool IsLoaded { get; private set; }

        /// <summary>
        /// Only stored: the Raise methods below never check it, so a Collapsed element still gets
        /// mouse events, while Silverlight keeps collapsed elements out of layout and input.
        /// </summary>
        public Visibility Visibility
        {
            get { return this.visibility; }
            set { this.visibility = value; }
        }

        public double Opacity { get; set; }

        /// <summary>
        /// Stored but never read: the Raise methods ignore it, whereas Silverlight leaves an
        /// element with this set to false out of hit testing.
        /// </summary>
        public bool IsHitTestVisible { get; set; }

        public Transform RenderTransform { get; set; }

        public Point RenderTransformOrigin { get; set; }

        public Geometry Clip { get; set; }

        /// <summary>No layout: an element's size is its own Width/Height or, failing that, its parent's.</summary>
        public Size RenderSize
        {
            get { return new Size(this.SizeOf(true), this.SizeOf(false)); }
        }

        internal virtual double SizeOf(bool width)
        {
            if (this.VisualParent != null)
            {
                return this.VisualParent.SizeOf(width);
            }
            Interop.Content content = Application.Current.Host.Content;
            return width ? content.ActualWidth : content.ActualHeight;
        }

        internal virtual IEnumerable<UIElement> VisualChildren
        {
            get { return new UIElement[0]; }
        }

        /// <summary>
        /// Records no capture and always reports success; Silverlight routes later mouse events to
        /// the capturing element and can return false when capture is refused.
        /// </summary>
        public bool CaptureMouse()
        {
            return true;
        }

        /// <summary>
        /// Empty here; Silverlight raises LostMouseCapture when capture is released.
        /// </summary>
        public void ReleaseMouseCapture()
        {
        }

        /// <summary>A left press at a point: raised here and on each ancestor.</summary>
        public void RaiseMouseLeftButtonDown(Point position)
        {
            // The args carry no Handled flag, so every ancestor's handler runs; in Silverlight a
            // handler that sets Handled stops the bubbling.
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                if (e.MouseLeftButtonDown != null)
                {
                    e.MouseLeftButtonDown(e, new MouseButtonEventArgs(position));
                }
            }
        }

        /// <summary>A left release at a point: raised here and on each ancestor.</summary>
        public void RaiseMouseLeftButtonUp(Point position)
        {
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                if (e.MouseLeftButtonUp != null)
                {
                    e.MouseLeftButtonUp(e, new MouseButtonEventArgs(position));
                }
            }
        }

        /// <summary>The pointer moved to a point: raised here and on each ancestor.</summary>
        public void RaiseMouseMove(Point position)
        {
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                if (e.MouseMove != null)
                {
                    e.MouseMove(e, new MouseEventArgs(position));
                }
            }
        }

        /// <summary>The pointer entered (true) or left (false) this element.</summary>
        public void RaiseMouseEnterLeave(bool enter)
        {
            MouseEventHandler handler = enter ? this.MouseEnter : this.MouseLeave;
            if (handler != null)
            {
                // Enter and leave always report the point (0, 0), since GetPosition just returns
                // the stored point.
                handler(this, new MouseEventArgs(new Point()));
            }
        }

        internal void Attach(UIElement child)
        {
            if (child == null)
            {
                return;
            }
            child.VisualParent = this;
            if (this.IsLoaded)
            {
                child.RaiseLoaded();
            }
        }

        internal static void Detach(UIElement child)
        {
            if (child == null)
            {
                return;
            }
            child.VisualParent = null;
            child.SetUnloaded();
        }

        /// <summary>Marks this tree loaded, parent first, raising Loaded on each element (the host calls it for RootVisual).</summary>
        public void RaiseLoaded()
        {
            this.IsLoaded = true;
            this.OnLoaded();
            foreach (UIElement child in new List<UIElement>(this.VisualChildren))
            {
                if (child != null && child.VisualParent == this && !child.IsLoaded)
                {
                    child.RaiseLoaded();
                }
            }
        }

        internal virtual void OnLoaded()
        {
        }

        private void SetUnloaded()
        {
            this.IsLoaded = false;
            foreach (UIElement child in this.VisualChildren)
            {
                if (child != null)
                {
                    child.SetUnloaded();
                }
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty ActualWidthProperty = DependencyProperty.Register("ActualWidth");
        public static readonly DependencyProperty ActualHeightProperty = DependencyProperty.Register("ActualHeight");

        private readonly Dictionary<string, object> names = new Dictionary<string, object>();
        private double width = double.NaN;
        private double height = double.NaN;

        public FrameworkElement()
        {
            this.Resources = new ResourceDictionary();
        }

        public event RoutedEventHandler Loaded;

        public event SizeChangedEventHandler SizeChanged;

        public string Name { get; set; }

        public object Tag { get; set; }

        public ResourceDictionary Resources { get; set; }

        public Style Style { get; set; }

        public Thickness Margin { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }

        public DependencyObject Parent
        {
            // Returns the visual parent; Silverlight returns the logical parent, which need not be
            // the same element.
            get { return this.VisualParent; }
        }

        public double Width
        {
            get { return this.width; }
            set
            {
                this.width = value;
                // SizeChanged fires at once on every set, even when the value is unchanged;
                // Silverlight raises it after a layout pass, and only when the rendered size
                // changes.
                this.OnSizeChanged();
            }
        }

        public double Height
        {
            get { return this.height; }
            set
            {
                this.height = value;
                this.OnSizeChanged();
            }
        }

        public double ActualWidth
        {
            // Without layout, Margin and alignment are never applied: the result is Width itself
            // or the nearest ancestor's size, where Silverlight reports the arranged size and zero
            // before the first layout.
            get { return this.SizeOf(true); }
        }

        public double ActualHeight
        {
            get { return this.SizeOf(false); }
        }

        internal override double SizeOf(bool width)
        {
            double own = width ? this.width : this.height;
            return double.IsNaN(own) ? base.SizeOf(width) : own;
        }

        private void OnSizeChanged()
        {
            if (this.SizeChanged != null)
            {
                this.SizeChanged(this, new SizeChangedEventArgs(this.RenderSize));
            }
        }

        /// <summary>Finds an element or resource named by x:Name in this element's XAML.</summary>
        public object FindName(string name)
        {
            object found;
            return this.names.TryGetValue(name, out found) ? found : null;
        }

        internal void RegisterName(string name, object element)
        {
            this.names[name] = element;
        }

        internal override void OnLoaded()
        {
            if (this.Loaded != null)
            {
                this.Loaded(this, new RoutedEventArgs());
            }
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class Setter
    {
        public string Property { get; set; }

        public object Value { get; set; }
    }

    [ContentProperty("Setters")]
    public class Style
    {
        public Style()
        {
            this.Setters = new List<Setter>();
        }

        public Type TargetType { get; set; }

        public List<Setter> Setters { get; private set; }
    }

    [ContentProperty("Storyboard")]
    public class VisualState : DependencyObject
    {
        public string Name { get; set; }

        public Media.Animation.Storyboard Storyboard { get; set; }
    }

    [ContentProperty("States")]
    public class VisualStateGroup : DependencyObject
    {
        public VisualStateGroup()
        {
            this.States = new List<VisualState>();
        }

        public string Name { get; set; }

        public IList States { get; private set; }
    }

    public class VisualStateManager
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<FrameworkElement, List<VisualStateGroup>> groups =
            new System.Runtime.CompilerServices.ConditionalWeakTable<FrameworkElement, List<VisualStateGroup>>();

        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            return groups.GetValue(obj, key => new List<VisualStateGroup>());
        }

        /// <summary>Begins the named state's storyboard, from the groups on the control's root element.</summary>
        public static bool GoToState(Controls.Control control, string stateName, bool useTransitions)
        {
            // useTransitions is ignored, and nothing stops the storyboard of the group's previous
            // state; Silverlight stops that storyboard and can run the group's transitions.
            FrameworkElement root = control.TemplateRoot;
            if (root == null)
            {
                return false;
            }
            foreach (VisualStateGroup group in GetVisualStateGroups(root))
            {
                foreach (VisualState state in group.States)
                {
                    if (state.Name == stateName)
                    {
                        if (state.Storyboard != null)
                        {
                            state.Storyboard.Begin();
                        }
                        return true;
                    }
                }
            }
            return false;
        }
    }
}

namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
        private readonly Point position;

        public MouseEventArgs(Point position)
        {
            this.position = position;
        }

        /// <summary>No layout: every element's origin is the root's.</summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return this.position;
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public MouseButtonEventArgs(Point position)
            : base(position)
        {
        }
    }
}

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            UIElement e = reference as UIElement;
            return e == null ? 0 : new List<UIElement>(e.VisualChildren).FindAll(c => c != null).Count;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return new List<UIElement>(((UIElement)reference).VisualChildren).FindAll(c => c != null)[childIndex];
        }
    }
}
