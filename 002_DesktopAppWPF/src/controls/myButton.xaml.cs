/*
 * A menu-style user control, menuButton, that raises its own tunnelling Click routed event. A
 * preview left press sets _isLBClick, and a release handled while the pointer is over the control
 * raises Click and clears the flag. It has fewer image properties than GuideButton and adds
 * SetBtStatus, which sets the checked state of the inner oneButton element from code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DesktopAppWPF.Controls
{
    /// <summary>
    /// menuButton.xaml 的交互逻辑
    /// </summary>
    public partial class menuButton : UserControl
    {
        #region 按钮的单击事件
        /// <summary>
        /// Set on each left press and cleared after a handled release, so Click needs both to
        /// happen on this control.
        /// </summary>
        private bool _isLBClick;

        public menuButton()
        {
            InitializeComponent();
            PreviewMouseLeftButtonDown += myButton_PreviewMouseLeftButtonDown;
            PreviewMouseLeftButtonUp += myButton_PreviewMouseLeftButtonUp;
        }

        //鼠标单击事件
        public event RoutedEventHandler Click
        {
            // ClickEvent is declared further down. Static fields are initialised when the type is
            // first used, before any instance exists, so it is set by the time a handler is added.
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }


        //按钮上面的图片，可根据这个属性改变按钮上的图片
        public string ImgString
        {
            get
            {
                return (string)GetValue(ImgStringProperty);
            }
            set { SetValue(ImgStringProperty, value); }
        }

        //按钮在未单击，未移动至其上面是的图片,可根据需要改变
        public ImageSource ImgIsNormal
        {
            get
            {
                return (ImageSource)GetValue(ImgIsNormalProperty);
            }
            set { SetValue(ImgIsNormalProperty, value); }
        }


        //按钮被点击时的图片,可根据需要改变
        public ImageSource ImgIsPressed
        {
            get
            {
                return (ImageSource)GetValue(ImgIsPressedProperty);
            }
            set { SetValue(ImgIsPressedProperty, value); }
        }


        //按钮不可用时的图片,可根据需要改变
        public ImageSource ImgIsUnabled
        {
            get
            {
                return (ImageSource)GetValue(ImgIsUnabledProperty);
            }
            set { SetValue(ImgIsUnabledProperty, value); }
        }

        /// <summary>
        /// Writes oneButton.IsChecked directly from true or false, without raising Click.
        /// </summary>
        public void SetBtStatus(bool bStatus)
        {
            this.oneButton.IsChecked = bStatus;
        }

        #endregion

        #region 已封装过的依赖属性


        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(menuButton));


        //按钮上面的图片，可根据这个属性改变按钮上的图片
        public static readonly DependencyProperty ImgStringProperty =
            DependencyProperty.Register("ImgString", typeof(string), typeof(menuButton));


        //按钮在未单击，未移动至其上面是的图片,可根据需要改变
        public static readonly DependencyProperty ImgIsNormalProperty =
            DependencyProperty.Register("ImgIsNormal", typeof(ImageSource), typeof(menuButton));

        //按钮被点击时的图片,可根据需要改变
        public static readonly DependencyProperty ImgIsPressedProperty =
            DependencyProperty.Register("ImgIsPressed", typeof(ImageSource), typeof(menuButton));

        //按钮不可用时的图片,可根据需要改变
        public static readonly DependencyProperty ImgIsUnabledProperty =
            DependencyProperty.Register("ImgIsUnabled", typeof(ImageSource), typeof(menuButton));
        #endregion

        #region 按钮的弹起按下的事件处理
        //鼠标按下
        private void myButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isLBClick = true;
        }

        //鼠标左键弹起
        private void myButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var p = e.GetPosition(this);
            // Width and Height are NaN unless set explicitly, and comparisons with NaN are false,
            // so without set sizes this check never stops the click. When it does return,
            // _isLBClick keeps its value.
            if (p.X > Width || p.Y > Height)
            {
                return;
            }

            //模拟单击事件
            if (IsMouseOver && _isLBClick)
            {
                OnClickEvent();
            }
            _isLBClick = false;
        }

        /// <summary>
        /// With the Tunnel strategy the event starts at the tree root and ends at this control, so
        /// ancestor handlers see Click first.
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

    }
}
