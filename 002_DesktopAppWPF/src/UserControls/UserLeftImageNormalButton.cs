/*
 * Extends Button with sixteen ImageSource dependency properties and no logic of its own. They are
 * the four ImgIs state images of UserLeftImageButton plus the twelve Left, Mid and Right images of
 * UserNormalButton, so this button can carry both sets at once. The class never reads any of them,
 * so they affect drawing only where a style or template binds to them by name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UserControls
{
    class UserLeftImageNormalButton : Button
    {
        /// <summary>
        /// Each wrapper only forwards to GetValue and SetValue, so bindings, styles and XAML that
        /// set the dependency property directly bypass it; any extra logic must go in property
        /// metadata, not here.
        /// </summary>
        public ImageSource ImgIsNormal
        {
            get { return (ImageSource)GetValue(ImgIsNormalProperty); }
            set { SetValue(ImgIsNormalProperty, value); }
        }

        /// <summary>
        /// Registered with this class as owner, so the same names can be registered by
        /// UserLeftImageButton without a duplicate-registration error; without metadata the default
        /// is null and nothing is notified on change.
        /// </summary>
        public static readonly DependencyProperty ImgIsNormalProperty =
            DependencyProperty.Register("ImgIsNormal", typeof(ImageSource), typeof(UserLeftImageNormalButton));

        //MouseOver按钮自定义属性

        public ImageSource ImgIsMouseOver
        {
            get { return (ImageSource)GetValue(ImgIsMouseOverProperty); }
            set { SetValue(ImgIsMouseOverProperty, value); }
        }

        public static readonly DependencyProperty ImgIsMouseOverProperty =
            DependencyProperty.Register("ImgIsMouseOver", typeof(ImageSource), typeof(UserLeftImageNormalButton));

        //Pressed按钮自定义属性

        public ImageSource ImgIsPressed
        {
            get { return (ImageSource)GetValue(ImgIsPressedProperty); }
            set { SetValue(ImgIsPressedProperty, value); }
        }

        public static readonly DependencyProperty ImgIsPressedProperty =
            DependencyProperty.Register("ImgIsPressed", typeof(ImageSource), typeof(UserLeftImageNormalButton));

        //Unable按钮自定义属性

        public ImageSource ImgIsUnabled
        {
            get { return (ImageSource)GetValue(ImgIsUnabledProperty); }
            set { SetValue(ImgIsUnabledProperty, value); }
        }

        public static readonly DependencyProperty ImgIsUnabledProperty =
            DependencyProperty.Register("ImgIsUnabled", typeof(ImageSource), typeof(UserLeftImageNormalButton));

        /// <summary>
        /// The Left, Mid and Right groups each have an N, O, P and D variant, twelve in all, with
        /// the same names as in UserNormalButton but registered separately.
        /// </summary>
        public ImageSource LeftImgN
        {
            get { return (ImageSource)GetValue(LeftImgNProperty); }
            set { SetValue(LeftImgNProperty, value); }
        }

        /// <summary>
        /// An unset image reads as null, so a template that binds an Image to it shows nothing
        /// rather than failing.
        /// </summary>
        public static readonly DependencyProperty LeftImgNProperty =
            DependencyProperty.Register("LeftImgN", typeof(ImageSource), typeof(UserLeftImageNormalButton));

        public ImageSource LeftImgO
        {
            get { return (ImageSource)GetValue(LeftImgOProperty); }
            set { SetValue(LeftImgOProperty, value); }
        }

        public static readonly DependencyProperty LeftImgOProperty =
            DependencyProperty.Register("LeftImgO", typeof(ImageSource), typeof(UserLeftImageNormalButton));

        public ImageSource LeftImgP
        {
            get { return (ImageSource)GetValue(LeftImgPProperty); }
            set { SetValue(LeftImgPProperty, value); }
        }

        public static readonly DependencyProperty LeftImgPProperty =
            DependencyProperty.Register("LeftImgP", typeof(ImageSource), typeof(UserLeftImageNormalButton));

        public ImageSource LeftImgD
        {
            get { return (ImageSource)GetValue(LeftImgDProperty); }
            set { SetValue(LeftImgDProperty, value); }
        }

        public static readonly DependencyProperty LeftImgDProperty =
            DependencyProperty.Register("LeftImgD", typeof(ImageSource), typeof(UserLeftImageNormalButton));

        /// <summary>
        /// The Mid group repeats the four-variant pattern; a template has to bind each name by its
        /// exact string, since it is registered under that string.
        /// </summary>
        public ImageSource MidImgN
        {
            get { return (ImageSource)GetValue(MidImgNProperty); }
            set { SetValue(MidImgNProperty, value); }
        }

        public static readonly DependencyProperty MidImgNProperty =
            DependencyProperty.Register("MidImgN", typeof(ImageSource), typeof(UserLeftImageNormalButton));

        public ImageSource MidImgO
        {
            get { return (ImageSource)GetValue(MidImgOProperty); }
            set { SetValue(MidImgOProperty, value); }
        }

        public static readonly DependencyProperty MidImgOProperty =
            DependencyProperty.Register("MidImgO", typeof(ImageSource), typeof(UserLeftImageNormalButton));

        public ImageSource MidImgP
        {
            get { return (ImageSource)GetValue(MidImgPProperty); }
            set { SetValue(MidImgPProperty, value); }
        }

        public static readonly DependencyProperty MidImgPProperty =
            DependencyProperty.Register("MidImgP", typeof(ImageSource), typeof(UserLeftImageNormalButton));

        public ImageSource MidImgD
        {
            get { return (ImageSource)GetValue(MidImgDProperty); }
            set { SetValue(MidImgDProperty, value); }
        }

        public static readonly DependencyProperty MidImgDProperty =
            DependencyProperty.Register("MidImgD", typeof(ImageSource), typeof(UserLeftImageNormalButton));

        /// <summary>
        /// The Right group completes the twelve; adding a variant takes both a wrapper and a
        /// registration whose name string matches the wrapper name.
        /// </summary>
        public ImageSource RightImgN
        {
            get { return (ImageSource)GetValue(RightImgNProperty); }
            set { SetValue(RightImgNProperty, value); }
        }
        /// <summary>
        /// Registered under "RightImgN" for this owner type only; renaming the string without the
        /// wrapper would break XAML that sets the property.
        /// </summary>
        public static readonly DependencyProperty RightImgNProperty =
            DependencyProperty.Register("RightImgN", typeof(ImageSource), typeof(UserLeftImageNormalButton));

        public ImageSource RightImgO
        {
            get { return (ImageSource)GetValue(RightImgOProperty); }
            set { SetValue(RightImgOProperty, value); }
        }

        public static readonly DependencyProperty RightImgOProperty =
            DependencyProperty.Register("RightImgO", typeof(ImageSource), typeof(UserLeftImageNormalButton));

        public ImageSource RightImgP
        {
            get { return (ImageSource)GetValue(RightImgPProperty); }
            set { SetValue(RightImgPProperty, value); }
        }

        public static readonly DependencyProperty RightImgPProperty =
            DependencyProperty.Register("RightImgP", typeof(ImageSource), typeof(UserLeftImageNormalButton));

        public ImageSource RightImgD
        {
            get { return (ImageSource)GetValue(RightImgDProperty); }
            set { SetValue(RightImgDProperty, value); }
        }

        /// <summary>
        /// As with the others, no default value, coercion or change callback is given, so all
        /// sixteen properties start as null.
        /// </summary>
        public static readonly DependencyProperty RightImgDProperty =
            DependencyProperty.Register("RightImgD", typeof(ImageSource), typeof(UserLeftImageNormalButton));
    }
}
