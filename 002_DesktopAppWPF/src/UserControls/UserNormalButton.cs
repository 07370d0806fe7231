/*
 * Extends Button with twelve ImageSource dependency properties in Left, Mid and Right groups, each
 * with N, O, P and D variants. The class holds no logic and never reads them; they matter only to
 * a style or template that binds to them by name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UserControls
{
    class UserNormalButton : Button
    {
        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue, so values set from XAML or by
        /// binding bypass it and any extra logic here would not run for them.
        /// </summary>
        public ImageSource LeftImgN
        {
            get { return (ImageSource)GetValue(LeftImgNProperty); }
            set { SetValue(LeftImgNProperty, value); }
        }

        /// <summary>
        /// Registered with UserNormalButton as owner, so these names don't clash with the same
        /// names in UserLeftImageNormalButton; without metadata the default is null and a change
        /// runs no callback.
        /// </summary>
        public static readonly DependencyProperty LeftImgNProperty =
            DependencyProperty.Register("LeftImgN", typeof(ImageSource), typeof(UserNormalButton));

        public ImageSource LeftImgO
        {
            get { return (ImageSource)GetValue(LeftImgOProperty); }
            set { SetValue(LeftImgOProperty, value); }
        }

        public static readonly DependencyProperty LeftImgOProperty =
            DependencyProperty.Register("LeftImgO", typeof(ImageSource), typeof(UserNormalButton));

        public ImageSource LeftImgP
        {
            get { return (ImageSource)GetValue(LeftImgPProperty); }
            set { SetValue(LeftImgPProperty, value); }
        }

        public static readonly DependencyProperty LeftImgPProperty =
            DependencyProperty.Register("LeftImgP", typeof(ImageSource), typeof(UserNormalButton));

        public ImageSource LeftImgD
        {
            get { return (ImageSource)GetValue(LeftImgDProperty); }
            set { SetValue(LeftImgDProperty, value); }
        }

        public static readonly DependencyProperty LeftImgDProperty =
            DependencyProperty.Register("LeftImgD", typeof(ImageSource), typeof(UserNormalButton));

        /// <summary>
        /// The Mid group follows the same pattern; a template must use the exact registered name
        /// string.
        /// </summary>
        public ImageSource MidImgN
        {
            get { return (ImageSource)GetValue(MidImgNProperty); }
            set { SetValue(MidImgNProperty, value); }
        }

        public static readonly DependencyProperty MidImgNProperty =
            DependencyProperty.Register("MidImgN", typeof(ImageSource), typeof(UserNormalButton));

        public ImageSource MidImgO
        {
            get { return (ImageSource)GetValue(MidImgOProperty); }
            set { SetValue(MidImgOProperty, value); }
        }

        public static readonly DependencyProperty MidImgOProperty =
            DependencyProperty.Register("MidImgO", typeof(ImageSource), typeof(UserNormalButton));

        public ImageSource MidImgP
        {
            get { return (ImageSource)GetValue(MidImgPProperty); }
            set { SetValue(MidImgPProperty, value); }
        }

        public static readonly DependencyProperty MidImgPProperty =
            DependencyProperty.Register("MidImgP", typeof(ImageSource), typeof(UserNormalButton));

        public ImageSource MidImgD
        {
            get { return (ImageSource)GetValue(MidImgDProperty); }
            set { SetValue(MidImgDProperty, value); }
        }

        /// <summary>
        /// Like every property here, it starts as null until XAML, a style or code sets it.
        /// </summary>
        public static readonly DependencyProperty MidImgDProperty =
            DependencyProperty.Register("MidImgD", typeof(ImageSource), typeof(UserNormalButton));

        /// <summary>
        /// The Right group completes the twelve; adding a variant takes a wrapper plus a
        /// registration whose name string matches it.
        /// </summary>
        public ImageSource RightImgN
        {
            get { return (ImageSource)GetValue(RightImgNProperty); }
            set { SetValue(RightImgNProperty, value); }
        }
        public static readonly DependencyProperty RightImgNProperty =
            DependencyProperty.Register("RightImgN", typeof(ImageSource), typeof(UserNormalButton));

        public ImageSource RightImgO
        {
            get { return (ImageSource)GetValue(RightImgOProperty); }
            set { SetValue(RightImgOProperty, value); }
        }

        public static readonly DependencyProperty RightImgOProperty =
            DependencyProperty.Register("RightImgO", typeof(ImageSource), typeof(UserNormalButton));

        public ImageSource RightImgP
        {
            get { return (ImageSource)GetValue(RightImgPProperty); }
            set { SetValue(RightImgPProperty, value); }
        }

        public static readonly DependencyProperty RightImgPProperty =
            DependencyProperty.Register("RightImgP", typeof(ImageSource), typeof(UserNormalButton));

        public ImageSource RightImgD
        {
            get { return (ImageSource)GetValue(RightImgDProperty); }
            set { SetValue(RightImgDProperty, value); }
        }

        /// <summary>
        /// No default value, coercion or callback is supplied, so a value changes nothing beyond
        /// what a binding to it shows.
        /// </summary>
        public static readonly DependencyProperty RightImgDProperty =
            DependencyProperty.Register("RightImgD", typeof(ImageSource), typeof(UserNormalButton));
    }
}
