/*
 * Extends Button with four ImageSource dependency properties, one each for the normal, mouse-over,
 * pressed and disabled looks. The class has no logic of its own and never reads them, so they
 * change nothing on screen unless a style or template binds to them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UserControls
{
    class UserLeftImageButton : Button
    {
        //Normal按钮自定义属性
        public ImageSource ImgIsNormal
        {
            get { return (ImageSource)GetValue(ImgIsNormalProperty); }
            set { SetValue(ImgIsNormalProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so the default is null and a change runs no callback; the
        /// registration is keyed by this owner type, so the same names may be registered by other
        /// classes.
        /// </summary>
        public static readonly DependencyProperty ImgIsNormalProperty =
            DependencyProperty.Register("ImgIsNormal", typeof(ImageSource), typeof(UserLeftImageButton));

        //MouseOver按钮自定义属性
        public ImageSource ImgIsMouseOver
        {
            get { return (ImageSource)GetValue(ImgIsMouseOverProperty); }
            set { SetValue(ImgIsMouseOverProperty, value); }
        }

        public static readonly DependencyProperty ImgIsMouseOverProperty =
            DependencyProperty.Register("ImgIsMouseOver", typeof(ImageSource), typeof(UserLeftImageButton));

        //Pressed按钮自定义属性
        public ImageSource ImgIsPressed
        {
            get { return (ImageSource)GetValue(ImgIsPressedProperty); }
            set { SetValue(ImgIsPressedProperty, value); }
        }

        public static readonly DependencyProperty ImgIsPressedProperty =
            DependencyProperty.Register("ImgIsPressed", typeof(ImageSource), typeof(UserLeftImageButton));

        //Unable按钮自定义属性
        public ImageSource ImgIsUnabled
        {
            get { return (ImageSource)GetValue(ImgIsUnabledProperty); }
            set { SetValue(ImgIsUnabledProperty, value); }
        }

        /// <summary>
        /// The name is registered exactly as spelled here, so XAML and bindings have to use
        /// "ImgIsUnabled".
        /// </summary>
        public static readonly DependencyProperty ImgIsUnabledProperty =
            DependencyProperty.Register("ImgIsUnabled", typeof(ImageSource), typeof(UserLeftImageButton));
    }
}
