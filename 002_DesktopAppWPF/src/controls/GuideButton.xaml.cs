/*
 * An image button built as a user control that raises its own Click routed event instead of using
 * Button's. A preview left-button press sets _isLBClick. The matching release, if the pointer is
 * still over the control, raises Click through OnClickEvent and clears the flag. The image, size
 * and font settings are plain dependency properties registered with no metadata, so each starts as
 * null until set from XAML or code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DesktopAppWPF.controls
{
    /// <summary>
    /// GuideButton.xaml 的交互逻辑
    /// </summary>
    public partial class GuideButton : UserControl
    {
        /// <summary>
        /// 鼠标单击事件
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(GuideButton));
        /// <summary>
        /// Preview (tunnelling) mouse events reach this control before its inner elements, so a
        /// press on any child still counts even if that child handles the bubbling event.
        /// </summary>
        public GuideButton()
        {
            InitializeComponent();
            PreviewMouseLeftButtonDown += GuideButton_PreviewMouseLeftButtonDown;
            PreviewMouseLeftButtonUp += GuideButton_PreviewMouseLeftButtonUp;
        }

        /// <summary>
        /// 鼠标单击事件
        /// </summary>
        public event RoutedEventHandler Click
        {
            // Handlers attach to the routed ClickEvent, so Click can also be handled on ancestors
            // along its route.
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
                // Stored as a string, not a double; the same holds for ImgWidth and ImgHeight.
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
        #region 按钮的单击事件
        /// <summary>
        /// True between a left press on this control and the next release it handles, so a click
        /// needs both the press and the release here.
        /// </summary>
        private bool _isLBClick;

        //鼠标按下
        private void GuideButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isLBClick = true;
        }

        //鼠标左键弹起
        private void GuideButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The position is relative to the control's top-left corner. Width and Height are the
            // explicitly set sizes; when left unset they are NaN, every comparison with NaN is
            // false, and this check never returns.
            var p = e.GetPosition(this);
            if (p.X > Width || p.Y > Height)
            {
                // Returning here skips the reset below, leaving _isLBClick as it was.
                return;
            }

            //模拟单击事件
            if (IsMouseOver && _isLBClick)
            {
                // A release with the flag false, for example when the press began on another
                // element, raises nothing.
                OnClickEvent();
            }
            _isLBClick = false;
        }

        /// <summary>
        /// Virtual so a derived control can change how the click is raised. With the Tunnel
        /// strategy the event travels from the root of the tree down to this control, so ancestor
        /// handlers run before handlers attached to the control itself.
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
            DependencyProperty.Register("ImgString", typeof(string), typeof(GuideButton));

        //按钮上文字的字号
        public static readonly DependencyProperty myfontsizeProperty =
            DependencyProperty.Register("myfontsize", typeof(string), typeof(GuideButton));

        //按钮上图片的宽度
        public static readonly DependencyProperty ImgWidthProperty =
            DependencyProperty.Register("ImgWidth", typeof(string), typeof(GuideButton));

        //按钮上图片的高度
        public static readonly DependencyProperty ImgHeightProperty =
            DependencyProperty.Register("ImgHeight", typeof(string), typeof(GuideButton));

        //按钮在未单击，未移动至其上面是的图片,可根据需要改变
        public static readonly DependencyProperty ImgIsNormalProperty =
            DependencyProperty.Register("ImgIsNormal", typeof(ImageSource), typeof(GuideButton));

        //按钮在移动至按钮上面时的图片,可根据需要改变
        public static readonly DependencyProperty ImgIsMouseOverProperty =
            DependencyProperty.Register("ImgIsMouseOver", typeof(ImageSource), typeof(GuideButton));

        //按钮被点击时的图片,可根据需要改变
        public static readonly DependencyProperty ImgIsPressedProperty =
            DependencyProperty.Register("ImgIsPressed", typeof(ImageSource), typeof(GuideButton));

        //按钮不可用时的图片,可根据需要改变
        public static readonly DependencyProperty ImgIsUnabledProperty =
            DependencyProperty.Register("ImgIsUnabled", typeof(ImageSource), typeof(GuideButton));
        #endregion
    }
}
