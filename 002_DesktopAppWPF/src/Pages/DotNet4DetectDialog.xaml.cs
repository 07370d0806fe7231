/*
 * Informational dialog about the .NET Framework 4 runtime. A link button opens the runtime
 * installer download through the shell, OK closes the window, and dragging the top strip moves it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// Interaction logic for DotNet4DetectDialog.xaml
    /// </summary>
    public partial class DotNet4DetectDialog : Window
    {
        private string dotNet4Uri = "http://download.microsoft.com/download/9/5/A/95A9616B-7A37-4AF6-BC36-D6EA96C8DAAE/dotNetFx40_Full_x86_x64.exe";
        public DotNet4DetectDialog()
        {
            InitializeComponent();
        }

        private void dtLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Process.Start hands the web address to the shell. Any failure, such as no
                // registered handler, is swallowed so the dialog stays open.
                System.Diagnostics.Process.Start(dotNet4Uri);
            }
            catch (Exception)
            {
                return;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MainWindow_MouseMove(object sender, MouseEventArgs e)
        {
            if(e.LeftButton == MouseButtonState.Pressed)
            {
                if(e.GetPosition(this).Y<50)
                {
                    DragMove();
                }
            }
        }
    }
}
