/*
 * Code-behind for a user control that plays its openAnimation storyboard resource whenever the
 * control becomes enabled, and stops it when the control becomes disabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MyPageEditor
{
    /// <summary>
    /// LtoR.xaml の相互作用ロジック
    /// </summary>
    public partial class LtoR : UserControl
    {
        public LtoR()
        {
            InitializeComponent();
        }

        private void userControl_IsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            Storyboard sb = this.Resources[ "openAnimation" ] as Storyboard;

            // NewValue arrives boxed as object, so Equals compares the bool values, where == would
            // compare references.
            if ( e.NewValue.Equals( true ) )
            {
                sb.Begin();
            }
            else
            {
                sb.Stop();
            }
        }

    }
}
