/*
 * Shows a step-by-step connection guide in two variants: a two-step USB guide and a four-step
 * Wi-Fi guide. setUsbView and setWifiView rebuild the shared StepImages and Messages arrays,
 * highlight the matching mode button and return to the first step. Each navigation handler then
 * sets index and calls setArrow, resetStepIndexImages and setMessage to redraw the arrows, step
 * buttons, picture and caption. index must stay below the length of the current arrays. The arrow
 * handlers check this bound. The step buttons rely on StepThree and StepFour being collapsed in
 * the USB view.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DesktopAppWPF.Languages;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// GuideWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GuideWindow : Window
    {

        /// <summary>
        /// Holds the picture for each step of the current guide. Its length, 2 for USB or 4 for
        /// Wi-Fi, sets the last valid index.
        /// </summary>
        private BitmapImage[] StepImages;
        /// <summary>
        /// Holds the step captions. Both view setters give it the same length as StepImages, so
        /// setMessage can use the same index.
        /// </summary>
        private String[] Messages;
        private int index;

        /// <summary>
        /// Chooses the starting guide. TcpSendThread.IsConnected() decides which parameter counts:
        /// when it returns true, type picks USB (true) or Wi-Fi (false). Otherwise typString "0"
        /// picks Wi-Fi, and any other value, including null or empty, picks USB.
        /// </summary>
        public GuideWindow(bool type,string typString)
        {
            InitializeComponent();
            bool isConnect = TcpSendThread.IsConnected();
            if (isConnect)
            {
                if (type)
                {
                    setUsbView();

                }
                else
                {
                    setWifiView();
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(typString))
                {
                    if (typString.Equals("0"))
                    {
                        setWifiView();
                    }
                    else
                    {
                        setUsbView();
                    }
                }
                else
                {
                    setUsbView();
                }
            }

            
        }

        /// <summary>
        /// A left-button drag moves the window only while the pointer is within 72 pixels of the
        /// window's top edge.
        /// </summary>
        private void GuideWindow_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (e.GetPosition(this).Y < 72)
                {
                    this.DragMove();
                }
            }
        }


        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// This minimizes the application's main window, not this guide window.
        /// </summary>
        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Clears the background of the panel the pointer leaves. The hard cast means sender must
        /// be a StackPanel, so the null check only covers a null sender.
        /// </summary>
        private void Btn_MouseLeave(object sender, MouseEventArgs e)
        {
            StackPanel panel = (StackPanel)sender;
            if (panel != null)
            {
                panel.Background = null;
                    
            }
        }

        /// <summary>
        /// A panel named "USB" switches to the USB guide, and a panel with any other name switches
        /// to Wi-Fi.
        /// </summary>
        private void Btn_MouseDown(object sender, MouseButtonEventArgs e)
        {
           
            StackPanel panel = (StackPanel)sender;
            if (panel != null)
            {
                if (panel.Name.Equals("USB"))
                {
                    setUsbView();
                }
                else
                {
                    setWifiView();
                }
            }
        }

        public void GuidePageClose()
        {
            this.Close();
        }


        /// <summary>
        /// setUsbView already resets to step one. The lines after it set the same button images,
        /// index and redraw again.
        /// </summary>
        private void UsbButton_Click(object sender, RoutedEventArgs e)
        {
            
            setUsbView();
            WifiButton.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_btn_n.png"));
            UsbButton.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_btn_p.png"));
            index = 0;
            setArrow();
            resetStepIndexImages();
            setMessage();
        }

        private void WifiButton_Click(object sender, RoutedEventArgs e)
        {
            setWifiView();
            WifiButton.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_btn_p.png"));
            UsbButton.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_btn_n.png"));
            index = 0;
            setArrow();
            resetStepIndexImages();
            setMessage();
        }

        /// <summary>
        /// Step buttons set index directly, without a bounds check. Indexes 2 and 3 are reachable
        /// only in the Wi-Fi view, where those buttons are visible and the arrays hold four
        /// entries.
        /// </summary>
        private void StepOne_Click(object sender, RoutedEventArgs e)
        {
            index = 0;
            setArrow();
            resetStepIndexImages();
            setMessage();
        }

        private void StepTwo_Click(object sender, RoutedEventArgs e)
        {
            index = 1;
            setArrow();
            resetStepIndexImages();
            setMessage();
        }

        private void StepThree_Click(object sender, RoutedEventArgs e)
        {
            index = 2;
            setArrow();
            resetStepIndexImages();
            setMessage();
        }

        private void StepFour_Click(object sender, RoutedEventArgs e)
        {
            index = 3;
            setArrow();
            resetStepIndexImages();
            setMessage();
        }

        /// <summary>
        /// Stops at the first step, so index never goes below zero.
        /// </summary>
        private void LeftArror_Click(object sender, RoutedEventArgs e)
        {
            if (index > 0)
            {
                index--;
                setArrow();
                resetStepIndexImages();
                setMessage();
            }
            
        }

        /// <summary>
        /// Stops at the last step of the current guide: index 3 in the Wi-Fi guide and index 1 in
        /// the USB guide.
        /// </summary>
        private void RightArror_Click(object sender, RoutedEventArgs e)
        {
            if (index < StepImages.Count() - 1)
            {
                index++;
                setArrow();
                resetStepIndexImages();
                setMessage();
            }
            
        }

        /// <summary>
        /// Gives the button for the current step the image ending in _p and the other step buttons
        /// the image ending in _n, then shows that step's picture. An index outside 0 to 3 matches
        /// no case and leaves everything unchanged.
        /// </summary>
        private void resetStepIndexImages()
        {
            switch (index)
            {
                case 0:
                    StepOne.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_1_p.png"));
                    StepTwo.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_2_n.png"));
                    StepThree.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_3_n.png"));
                    StepFour.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_4_n.png"));
                    StepImage.Source = StepImages[0];
                    break;
                case 1:
                    StepOne.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_1_n.png"));
                    StepTwo.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_2_p.png"));
                    StepThree.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_3_n.png"));
                    StepFour.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_4_n.png"));
                    StepImage.Source = StepImages[1];

                    break;
                case 2:
                    StepOne.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_1_n.png"));
                    StepTwo.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_2_n.png"));
                    StepThree.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_3_p.png"));
                    StepFour.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_4_n.png"));
                    StepImage.Source = StepImages[2];

                    break;
                case 3:
                    StepOne.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_1_n.png"));
                    StepTwo.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_2_n.png"));
                    StepThree.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_3_n.png"));
                    StepFour.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_4_p.png"));
                    StepImage.Source = StepImages[3];

                    break;

            }
        }
        /// <summary>
        /// Builds the two-step guide. It hides the third and fourth step buttons, loads two
        /// pictures and captions, marks the USB mode button and returns to step one.
        /// </summary>
        private void setUsbView()
        {
            StepThree.Visibility = Visibility.Collapsed;
            StepFour.Visibility = Visibility.Collapsed;
            StepImages = new BitmapImage[2];
            StepImages[0] = new BitmapImage(new Uri("pack://application:,,,/resources/Usb_step_1_en_US.png"));
            StepImages[1] = new BitmapImage(new Uri("pack://application:,,,/resources/Usb_step_2_en_US.png"));
            Messages = new String[2];
            Messages[0] = DesktopAppWPF.Languages.Resources.PressSetting;
            Messages[1] = DesktopAppWPF.Languages.Resources.PressDeveloper;
            WifiButton.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_btn_n.png"));
            UsbButton.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_btn_p.png"));
            // index must be reset before the redraw calls, because the old index may exceed the
            // new, shorter arrays. For example, leaving Wi-Fi index 3 for USB would otherwise read
            // past the two entries.
            index = 0;
            setArrow();
            resetStepIndexImages();
            setMessage();
        }

        /// <summary>
        /// Builds the four-step guide. It shows all step buttons, loads four pictures and captions,
        /// marks the Wi-Fi mode button and returns to step one.
        /// </summary>
        private void setWifiView()
        {
            StepThree.Visibility = Visibility.Visible;
            StepFour.Visibility = Visibility.Visible;
            StepImages = new BitmapImage[4];
            StepImages[0] = new BitmapImage(new Uri("pack://application:,,,/resources/Wifi_step_1_en_US.png"));
            StepImages[1] = new BitmapImage(new Uri("pack://application:,,,/resources/Wifi_step_2_en_US.png"));
            StepImages[2] = new BitmapImage(new Uri("pack://application:,,,/resources/Wifi_step_3_en_US.png"));
            StepImages[3] = new BitmapImage(new Uri("pack://application:,,,/resources/Wifi_step_4_en_US.png"));
            Messages = new String[4];
            Messages[0] = DesktopAppWPF.Languages.Resources.Openwifi;
            Messages[1] = DesktopAppWPF.Languages.Resources.Selectwifi;
            Messages[2] = DesktopAppWPF.Languages.Resources.OpenMelriTecs;
            Messages[3] = DesktopAppWPF.Languages.Resources.Selectyourdevice;
            WifiButton.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_btn_p.png"));
            UsbButton.ImgIsNormal = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_windows_pop_btn_n.png"));
            index = 0;
            setArrow();
            resetStepIndexImages();
            setMessage();
        }
        /// <summary>
        /// Reads Messages[index], so it must run only after index lies within the current arrays.
        /// </summary>
        private void setMessage()
        {
            Message.Text = Messages[index];
        }
        /// <summary>
        /// Hides the left arrow on the first step and the right arrow on the last. With the two USB
        /// steps, index 0 shows only the right arrow and index 1 only the left.
        /// </summary>
        private void setArrow()
        {
            if (index == 0)
            {
                LeftArrorBtn.Visibility = Visibility.Collapsed;
            }
            else {
                LeftArrorBtn.Visibility = Visibility.Visible;
            }

            if (index == StepImages.Count() - 1)
            {
                RightArrorBtn.Visibility = Visibility.Collapsed;
            }
            else
            {
                RightArrorBtn.Visibility = Visibility.Visible;
            }
        }
    }
}
