/*
 * Spin box for a decimal value kept between a minimum and a maximum. The up and down buttons and
 * the arrow keys step the value by 1. Typed characters are checked one at a time against the text
 * they would produce, and other keys are blocked. The Value setter pushes the number into the text
 * box, while typed input and TextChanged write _value directly, so the text stays as the user
 * typed it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MyPageEditor
{
    /// <summary>
    /// numberbox.xaml の相互作用ロジック
    /// </summary>
    public partial class NumberBox : UserControl
    {
        private decimal _value;
        private decimal _max;
        private decimal _min;

        /// <summary>
        /// 現在値
        /// </summary>
        [System.ComponentModel.Category( "Original" )]
        public decimal Value
        {
            get { return _value; }
            set 
            {
                _value = value;
                this.numText.Text = _value.ToString();
            }
        }

        /// <summary>
        /// 最大値
        /// </summary>
        [System.ComponentModel.Category( "Original" )]
        public decimal MaxValue
        {
            get { return _max; }
            set
            {
                // A new maximum is accepted only if it is above the current minimum and is
                // otherwise ignored; with minimum 5, setting MaxValue to 5 or 3 changes nothing.
                // The value is then clamped through Value so the text updates.
                if ( _min < value )
                {
                    _max = value;
                }
                if ( this.Value > _max )
                {
                    this.Value = _max;
                }
            }
        }

        /// <summary>
        /// 最小値
        /// </summary>
        [System.ComponentModel.Category( "Original" )]
        public decimal MinValue
        {
            get { return _min; }
            set
            {
                if ( value < _max )
                {
                    _min = value;
                }
                if ( this.Value < _min )
                {
                    this.Value = _min;
                }
            }
        }

        /// <summary>
        /// Valueを１つ増やして返す。
        /// </summary>
        /// <returns>増えたValue</returns>
        public decimal Inc()
        {
            if ( Value < MaxValue )
                Value++;
            return Value;
        }

        /// <summary>
        /// Valueを１つ減らして返す。
        /// </summary>
        /// <returns>減ったValue</returns>
        public decimal Dec()
        {
            if ( Value > MinValue )
                Value--;
            return Value;
        }

        public NumberBox()
        {
            InitializeComponent();
            this.Value = 0;
            // Widest bounds, so any value is allowed until the owner narrows them.
            this.MaxValue = decimal.MaxValue;
            this.MinValue = decimal.MinValue;
        }

        private void UserControl_Loaded( object sender, RoutedEventArgs e )
        {
            InputMethod.SetPreferredImeState( numText,InputMethodState.On );
            InputMethod.SetPreferredImeConversionMode( numText,ImeConversionModeValues.NoConversion );
        }

        private void numText_GotFocus( object sender, RoutedEventArgs e )
        {
        }

        private void up_Click( object sender, RoutedEventArgs e )
        {
            Inc();
            // Returns focus to the text box so the arrow keys keep stepping after a button click.
            numText.Focus();
        }

        private void down_Click( object sender, RoutedEventArgs e )
        {
            Dec();
            numText.Focus();
        }

        private void numText_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Handled starts true, so every early return rejects the character; only the last line
            // lets it into the box.
            e.Handled = true;

            //入力が数値であるか判定
            if ( e.Text.Length == 1 )
            {
                char val = Convert.ToChar( e.Text );
                // '-' and '.' fail IsNumber, so only non-negative whole numbers can be typed.
                if ( !Char.IsNumber( val ) )
                    return;
            }
            else
            {
                return;
            }

            string nowText = numText.Text;
            nowText = nowText.Remove( numText.SelectionStart ,numText.SelectionLength );
            // Builds the text the box would hold: with "125", "2" selected and "9" typed, this
            // gives "195".
            nowText = nowText.Insert( numText.SelectionStart,e.Text );

            decimal nowValue;
            if ( !decimal.TryParse( nowText, out nowValue ) )
                return;

            // With MaxValue 100, typing "0" after "10" is allowed, but a further "0" making 1000
            // is rejected.
            if ( nowValue < MinValue || nowValue > MaxValue )
            {
                return;
            }

            // Setting _value rather than Value keeps the setter from rewriting Text while the box
            // inserts the character.
            _value = nowValue;

            e.Handled = false;
        }

        private void numText_TextChanged( object sender, TextChangedEventArgs e )
        {
            // Backspace and Delete change the text without text input, so the value follows the
            // text here; an empty box reads as 0.
            decimal.TryParse( numText.Text, out _value );
        }

        private void numText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down are also outside the allowed keys below, so after stepping they are
            // marked handled and don't move the caret.
            if ( e.Key == Key.Up )
            {
                Inc();
            }
            else if ( e.Key == Key.Down )
            {
                Dec();
            }

            // Keys that pass here still reach PreviewTextInput, which rejects non-digit characters
            // that a digit key produces with a modifier.
            if ( ( e.Key < Key.D0 || e.Key > Key.D9 ) &&
                 ( e.Key < Key.NumPad0 || e.Key > Key.NumPad9 ) &&
                 ( e.Key != Key.Back ) &&
                 ( e.Key != Key.Delete ) &&
                 ( e.Key != Key.Left ) &&
                 ( e.Key != Key.Right ) )
            {
                e.Handled = true;
            }
        }    
    }
}
