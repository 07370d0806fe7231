/*
 * Extends TextBlock with an IsPressed flag, which defaults to false as it is registered without
 * metadata, and an IsPressedImg brush property that has no wrapper, so code reaches it only
 * through GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UserControls
{
    class UserTextBlock : TextBlock
    {
        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        public static readonly DependencyProperty IsPressedProperty =
            DependencyProperty.Register("IsPressed", typeof(bool), typeof(UserTextBlock));


        public static readonly DependencyProperty IsPressedImgProperty =
            DependencyProperty.Register("IsPressedImg", typeof(ImageBrush), typeof(UserTextBlock));
    }
}
