/*
 * Modal dialog for renaming a group: the constructor preloads the current name, and the caller
 * reads editedName only after a true DialogResult.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using DesktopAppWPF.Languages;

namespace DesktopAppWPF.Pages
{
	/// <summary>
	/// Interaction logic for EditGroup.xaml
	/// </summary>
	public partial class EditGroup : Window
	{
        /// <summary>
        /// Set only on a successful confirm and holds the trimmed name; otherwise it stays null.
        /// </summary>
        public string editedName;
        public EditGroup(string str)
		{
			this.InitializeComponent();
            EditGroupName.Text = str;
		}
        /// <summary>
        /// A name equal to the fixed reserved string closes with false. A blank or whitespace-only
        /// name shows a prompt and keeps the dialog open. Any other name is stored and returns
        /// true.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            string rname = EditGroupName.Text.Trim();
            if (rname == "Starred in Android")
            {
                this.DialogResult = false;
                this.Close();
            }
            else
            {
                if (string.IsNullOrEmpty(rname))
                {
                    MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.PleaseInputGroupName, true);
                }
                else
                {
                    this.DialogResult = true;
                    editedName = rname;
                    this.Close();
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)//right top corner close picture clicked,close the form
        {
            this.Close();
        }

        /// <summary>
        /// DragMove needs the left button held down, hence the check; the 40-unit limit keeps
        /// dragging to the top strip.
        /// </summary>
        private void Window_MouseMove(object sender, MouseEventArgs e)//drag,move the stack
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if ((e.GetPosition(this)).Y < 40)
                {
                    this.DragMove();
                }

            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
	}
}
