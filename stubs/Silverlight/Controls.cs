// Stand-in for Silverlight's controls (and the toolkit's DockPanel): properties and events only,
// with plain public methods (PerformClick, DragThumbTo) for what a user's click or drag would do.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public enum Dock { Left, Top, Right, Bottom }

    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    public class Control : FrameworkElement
    {
        private bool templateApplied;

        public Control()
        {
            this.IsEnabled = true;
        }

        public Brush Background { get; set; }

        /// <summary>
        /// A plain flag in this stub: a control inside a disabled parent stays enabled and no
        /// IsEnabledChanged event is raised, whereas in Silverlight disabling a parent also
        /// disables the controls inside it.
        /// </summary>
        public bool IsEnabled { get; set; }

        protected object DefaultStyleKey { get; set; }

        internal virtual FrameworkElement TemplateRoot
        {
            get { return null; }
        }

        /// <summary>Applies the template once (done when the control is loaded).</summary>
        public bool ApplyTemplate()
        {
            if (this.templateApplied)
            {
                return false;
            }
            this.templateApplied = true;
            this.OnApplyTemplate();
            return true;
        }

        public virtual void OnApplyTemplate()
        {
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            return this.FindTemplateChild(childName);
        }

        /// <summary>
        /// Gives null for every name unless a subclass overrides it, as Slider does, so
        /// GetTemplateChild finds no template parts here; Silverlight looks the name up in the
        /// applied template.
        /// </summary>
        internal virtual DependencyObject FindTemplateChild(string childName)
        {
            return null;
        }

        internal override void OnLoaded()
        {
            this.ApplyTemplate();
            base.OnLoaded();
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return this.content; }
            set
            {
                UIElement.Detach(this.content as UIElement);
                this.content = value;
                this.Attach(value as UIElement);
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return new UIElement[] { this.content as UIElement }; }
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        private UIElement content;

        public UIElement Content
        {
            get { return this.content; }
            set
            {
                UIElement.Detach(this.content);
                this.content = value;
                this.Attach(value);
            }
        }

        internal override FrameworkElement TemplateRoot
        {
            get { return this.content as FrameworkElement; }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return new UIElement[] { this.content }; }
        }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement owner;

        internal UIElementCollection(UIElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            this.owner.Attach(item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            UIElement.Detach(this[index]);
            base.SetItem(index, item);
            this.owner.Attach(item);
        }

        protected override void RemoveItem(int index)
        {
            UIElement.Detach(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (UIElement item in this)
            {
                UIElement.Detach(item);
            }
            base.ClearItems();
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel()
        {
            this.Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        public Brush Background { get; set; }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return this.Children; }
        }
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    public class Grid : Panel
    {
        public Grid()
        {
            this.RowDefinitions = new List<RowDefinition>();
            this.ColumnDefinitions = new List<ColumnDefinition>();
        }

        public List<RowDefinition> RowDefinitions { get; private set; }

        public List<ColumnDefinition> ColumnDefinitions { get; private set; }

        public static void SetRow(UIElement element, int value)
        {
            element.SetAttached("Grid.Row", value);
        }

        public static void SetColumn(UIElement element, int value)
        {
            element.SetAttached("Grid.Column", value);
        }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class DockPanel : Panel
    {
        public DockPanel()
        {
            this.LastChildFill = true;
        }

        public bool LastChildFill { get; set; }

        public static void SetDock(UIElement element, Dock dock)
        {
            element.SetAttached("DockPanel.Dock", dock);
        }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement child;

        public Brush Background { get; set; }

        public UIElement Child
        {
            get { return this.child; }
            set
            {
                UIElement.Detach(this.child);
                this.child = value;
                this.Attach(value);
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return new UIElement[] { this.child }; }
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    [ContentProperty("Text")]
    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }

        public Brush Foreground { get; set; }
    }

    public class ScrollViewer : ContentControl
    {
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
    }

    public class Button : ButtonBase
    {
    }

    public class ProgressBar : RangeBase
    {
    }

    public class Slider : RangeBase
    {
        private readonly Thumb horizontalThumb = new Thumb();
        private bool templateApplied;

        public override void OnApplyTemplate()
        {
            this.templateApplied = true;
            base.OnApplyTemplate();
        }

        internal override DependencyObject FindTemplateChild(string childName)
        {
            return childName == "HorizontalThumb" ? this.horizontalThumb : null;
        }

        /// <summary>The user drags the thumb to a value (before the template is applied, the value is just set).</summary>
        public void DragThumbTo(double value)
        {
            if (!this.IsEnabled)
            {
                return;
            }
            if (!this.templateApplied)
            {
                this.Value = value;
                return;
            }
            this.horizontalThumb.RaiseDragStarted();
            this.Value = value;
            this.horizontalThumb.RaiseDragCompleted();
        }
    }

    /// <summary>No dialog is shown: Choose (set by the host or a test) answers with a file's path, or null to cancel.</summary>
    public class OpenFileDialog
    {
        public static Func<OpenFileDialog, string> Choose;

        public string Filter { get; set; }

        public bool Multiselect { get; set; }

        public FileInfo File { get; private set; }

        public bool? ShowDialog()
        {
            string path = Choose == null ? null : Choose(this);
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            this.File = new FileInfo(path);
            return true;
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>The user clicks the button: nothing happens while it is disabled.</summary>
        public void PerformClick()
        {
            if (this.IsEnabled)
            {
                this.OnClick();
            }
        }

        internal virtual void OnClick()
        {
            if (this.Click != null)
            {
                this.Click(this, new RoutedEventArgs());
            }
        }
    }

    public class ToggleButton : ButtonBase
    {
        private bool? isChecked = false;

        public event RoutedEventHandler Checked;

        public event RoutedEventHandler Unchecked;

        public bool? IsChecked
        {
            get { return this.isChecked; }
            set
            {
                if (this.isChecked == value)
                {
                    return;
                }
                this.isChecked = value;
                // Setting null raises Unchecked in this stub, whereas Silverlight raises its
                // Indeterminate event, which this stub does not define.
                RoutedEventHandler handler = value == true ? this.Checked : this.Unchecked;
                if (handler != null)
                {
                    handler(this, new RoutedEventArgs());
                }
            }
        }

        internal override void OnClick()
        {
            this.IsChecked = this.IsChecked != true;
            base.OnClick();
        }
    }

    public class RangeBase : Control
    {
        private double value;

        public RangeBase()
        {
            this.Maximum = 1;
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        public double Minimum { get; set; }

        /// <summary>
        /// Changing Minimum or Maximum does not clamp Value again or raise ValueChanged here,
        /// whereas Silverlight's RangeBase coerces Value when either bound changes.
        /// </summary>
        public double Maximum { get; set; }

        /// <summary>Kept within Minimum and Maximum; ValueChanged is raised on a change.</summary>
        public double Value
        {
            get { return this.value; }
            set
            {
                double old = this.value;
                this.value = Math.Max(this.Minimum, Math.Min(this.Maximum, value));
                if (old != this.value && this.ValueChanged != null)
                {
                    this.ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(old, this.value));
                }
            }
        }
    }

    public delegate void DragStartedEventHandler(object sender, DragStartedEventArgs e);

    public delegate void DragCompletedEventHandler(object sender, DragCompletedEventArgs e);

    public class DragStartedEventArgs : RoutedEventArgs
    {
    }

    public class DragCompletedEventArgs : RoutedEventArgs
    {
    }

    public class Thumb : Control
    {
        public event DragStartedEventHandler DragStarted;

        public event DragCompletedEventHandler DragCompleted;

        public bool IsDragging { get; private set; }

        internal void RaiseDragStarted()
        {
            this.IsDragging = true;
            if (this.DragStarted != null)
            {
                this.DragStarted(this, new DragStartedEventArgs());
            }
        }

        internal void RaiseDragCompleted()
        {
            this.IsDragging = false;
            if (this.DragCompleted != null)
            {
                this.DragCompleted(this, new DragCompletedEventArgs());
            }
        }
    }
}
