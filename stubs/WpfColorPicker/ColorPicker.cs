// Replacement for the maker's WPF colour picker (assembly WpfColorPicker), which no registry
// serves. Written from the editor's callers only: SelectedColor (setting it raises ColorChanged)
// and ColorChanged with ColorChangeEventArgs.NewColor. The colour is picked by typing it into the
// box (#AARRGGBB, #RRGGBB or a colour name) and pressing Enter or leaving the box.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenbedex.Calvolor.WPF.UI
{
    public class ColorChangeEventArgs : EventArgs
    {
        public ColorChangeEventArgs(Color newColor)
        {
            this.NewColor = newColor;
        }

        public Color NewColor { get; private set; }
    }

    public class ColorPicker : UserControl
    {
        private readonly TextBox text = new TextBox();
        private readonly Border sample = new Border();
        private Color selectedColor = Colors.White;

        public event EventHandler<ColorChangeEventArgs> ColorChanged;

        public ColorPicker()
        {
            this.sample.Width = 20;
            this.sample.BorderBrush = Brushes.Gray;
            this.sample.BorderThickness = new Thickness(1);
            DockPanel.SetDock(this.sample, Dock.Left);
            this.text.LostFocus += (s, e) => this.ApplyText();
            this.text.KeyDown += (s, e) => { if (e.Key == Key.Enter) this.ApplyText(); };
            DockPanel panel = new DockPanel();
            panel.Children.Add(this.sample);
            panel.Children.Add(this.text);
            this.Content = panel;
            this.Show();
        }

        public Color SelectedColor
        {
            get { return this.selectedColor; }
            set
            {
                this.selectedColor = value;
                this.Show();
                if (this.ColorChanged != null)
                {
                    this.ColorChanged(this, new ColorChangeEventArgs(value));
                }
            }
        }

        private void Show()
        {
            this.text.Text = this.selectedColor.ToString();
            this.sample.Background = new SolidColorBrush(this.selectedColor);
        }

        private void ApplyText()
        {
            try
            {
                this.SelectedColor = (Color)ColorConverter.ConvertFromString(this.text.Text);
            }
            catch (FormatException)
            {
                this.Show();
            }
        }
    }
}
