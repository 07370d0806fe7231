/*
 * An image button, myButton2, with the same click logic and property set as GuideButton but
 * registered under its own type. Left-button preview events drive it: a press over the control
 * sets _isLBClick, and a release over it raises the tunnelling Click routed event and clears the
 * flag. Image, font-size and size settings are dependency properties registered without metadata,
 * so they default to null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DesktopAppWPF.Controls
{
    /// <summary>
    /// mybutton2.xaml 的交互逻辑
    /// </summary>
    public partial class myButton2 : UserControl
    {
        /// <summary>
        /// 鼠标单击事件
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(myButton2));
        public myButton2()
        {
            InitializeComponent();
            // Subscribing to the preview events means presses on inner elements are seen here
            // first, even if those elements mark the bubbling mouse events handled.
            PreviewMouseLeftButtonDown += myButton_PreviewMouseLeftButtonDown;
            PreviewMouseLeftButtonUp += myButton_PreviewMouseLeftButtonUp;
        }

        /// <summary>
        /// 鼠标单击事件
        /// </summary>
        public event RoutedEventHandler Click
        {
            // Click maps onto the routed ClickEvent, so handlers may be attached here or on any
            // ancestor in its route.
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }
        /// <summary>
        /// 按钮上面的图片，可根据这个属性改变按钮上的图片
        /// </summary>
        public string ImgString
        {
            get
            {
                return (string)GetValue(ImgStringProperty);
            }
            set { SetValue(ImgStringProperty, value); }
        }
        /// <summary>
        /// 按钮上文字的字号
        /// </summary>
        public string myfontsize
        {
            get
            {
                // Held as a string rather than a double, as are ImgWidth and ImgHeight.
                return (string)GetValue(myfontsizeProperty);
            }
            set { SetValue(myfontsizeProperty, value); }
        }
        /// <summary>
        /// 按钮上图片的宽度
        /// </summary>
        public string ImgWidth
        {
            get
            {
                return (string)GetValue(ImgWidthProperty);
            }
            set { SetValue(ImgWidthProperty, value); }
        }
        /// <summary>
        /// 按钮上图片的高度
        /// </summary>
        public string ImgHeight
        {
            get
            {
                return (string)GetValue(ImgHeightProperty);
            }
            set { SetValue(ImgHeightProperty, value); }
        }
        /// <summary>
        /// 按钮在未单击，未移动至其上面是的图片,可根据需要改变
        /// </summary>
        public ImageSource ImgIsNormal
        {
            get
            {
                return (ImageSource)GetValue(ImgIsNormalProperty);
            }
            set { SetValue(ImgIsNormalProperty, value); }
        }
        /// <summary>
        /// 按钮在移动至按钮上面时的图片,可根据需要改变
        /// </summary>
        public ImageSource ImgIsMouseOver
        {
            get
            {
                return (ImageSource)GetValue(ImgIsMouseOverProperty);
            }
            set { SetValue(ImgIsMouseOverProperty, value); }
        }
        /// <summary>
        /// 按钮被点击时的图片,可根据需要改变
        /// </summary>
        public ImageSource ImgIsPressed
        {
            get
            {
                return (ImageSource)GetValue(ImgIsPressedProperty);
            }
            set { SetValue(ImgIsPressedProperty, value); }
        }
        /// <summary>
        /// 按钮不可用时的图片,可根据需要改变
        /// </summary>
        public ImageSource ImgIsUnabled
        {
            get
            {
                return (ImageSource)GetValue(ImgIsUnabledProperty);
            }
            set { SetValue(ImgIsUnabledProperty, value); }
        }

        #region 按钮的弹起按下的事件处理
        /// <summary>
        /// Marks that a left press started on this control; a click is raised only when a later
        /// release finds it true.
        /// </summary>
        private bool _isLBClick;

        //鼠标按下
        private void myButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isLBClick = true;
        }

        //鼠标左键弹起
        private void myButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Coordinates are relative to this control. If Width or Height was never set it is
            // NaN, the comparison is false, and only the test below decides. With explicit sizes,
            // a release past the right or bottom edge returns here without clearing _isLBClick.
            var p = e.GetPosition(this);
            if (p.X > Width || p.Y > Height)
            {
                return;
            }

            //模拟单击事件
            if (IsMouseOver && _isLBClick)
            {
                // Raised only when the pointer is over the control and the press began here; a
                // release with no earlier press does nothing.
                OnClickEvent();
            }
            // Cleared after each release that passes the size check, so the next click needs a
            // fresh press.
            _isLBClick = false;
        }

        /// <summary>
        /// Virtual for derived controls. The Tunnel strategy sends the event from the tree root
        /// down to this control, so handlers on ancestors run before the control's own, and any of
        /// them can mark it handled to stop the rest.
        /// </summary>
        protected virtual void OnClickEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs
            {
                RoutedEvent = ClickEvent
            };
            RaiseEvent(args);
        }
        #endregion
        #region 已封装过的依赖属性

        //按钮上面的图片，可根据这个属性改变按钮上的图片
        public static readonly DependencyProperty ImgStringProperty =
            DependencyProperty.Register("ImgString", typeof(string), typeof(myButton2));

        //按钮上文字的字号
        public static readonly DependencyProperty myfontsizeProperty =
            DependencyProperty.Register("myfontsize", typeof(string), typeof(myButton2));

        //按钮上图片的宽度
        public static readonly DependencyProperty ImgWidthProperty =
            DependencyProperty.Register("ImgWidth", typeof(string), typeof(myButton2));

        //按钮上图片的高度
        public static readonly DependencyProperty ImgHeightProperty =
            DependencyProperty.Register("ImgHeight", typeof(string), typeof(myButton2));

        //按钮在未单击，未移动至其上面是的图片,可根据需要改变
        public static readonly DependencyProperty ImgIsNormalProperty =
            DependencyProperty.Register("ImgIsNormal", typeof(ImageSource), typeof(myButton2));

        //按钮在移动至按钮上面时的图片,可根据需要改变
        public static readonly DependencyProperty ImgIsMouseOverProperty =
            DependencyProperty.Register("ImgIsMouseOver", typeof(ImageSource), typeof(myButton2));

        //按钮被点击时的图片,可根据需要改变
        public static readonly DependencyProperty ImgIsPressedProperty =
            DependencyProperty.Register("ImgIsPressed", typeof(ImageSource), typeof(myButton2));

        //按钮不可用时的图片,可根据需要改变
        public static readonly DependencyProperty ImgIsUnabledProperty =
            DependencyProperty.Register("ImgIsUnabled", typeof(ImageSource), typeof(myButton2));
        #endregion
    }
}
