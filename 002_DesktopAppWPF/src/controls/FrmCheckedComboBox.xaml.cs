/*
 * A user control that forwards its ItemsSource to an inner combo box named CheckableCombo and
 * keeps a Text property that holds either a string form of that source or DefaultText. SetText
 * recomputes Text whenever the source changes or a check box is clicked. The control also opens an
 * add-group dialog and, when the dialog is confirmed, sends a group-add command with the dialog's
 * new item through TcpSendThread.
 */
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Pages;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace DesktopAppWPF.controls
{
    /// <summary>
    /// 分组多选ComboBox，指定名称为：FrmCheckedComboBox
    /// 调用时需注册 添加路径：xmlns:uc="clr-namespace:DesktopAppWPF.controls"
    /// 引用：<uc:FrmCheckedComboBox  DefaultText="请选择分组" ItemsSource="{Binding GroupNames}" x:Name="cmbOwner" />
    /// 共两个参数，绑定的数据源：ItemsSource  初始化提示内容：DefaultText
    /// </summary>
    public partial class FrmCheckedComboBox : UserControl
    {
        public FrmCheckedComboBox()
        {
            this.InitializeComponent();
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(object),
                typeof(FrmCheckedComboBox), new UIPropertyMetadata(null, OnItemsSourceChanged));

        /// <summary>
        /// Bindings and XAML set ItemsSource through SetValue, which runs only this callback and
        /// not the CLR setter, so this is where the inner combo box is kept in step.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (FrmCheckedComboBox)d;
            // A value that is not an IEnumerable becomes null here rather than throwing.
            control.CheckableCombo.ItemsSource = e.NewValue as System.Collections.IEnumerable;
            control.SetText();
        }

        public static readonly DependencyProperty TextProperty =
                DependencyProperty.Register("Text", typeof(string), typeof(FrmCheckedComboBox),
                new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty DefaultTextProperty =
        DependencyProperty.Register("DefaultText", typeof(string), typeof(FrmCheckedComboBox),
                new UIPropertyMetadata(string.Empty));

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set
            {
                // Unlike the callback, this explicit cast throws for a non-enumerable value.
                // SetValue then triggers the callback when the value changes, so the inner source
                // and Text are each set twice.
                CheckableCombo.ItemsSource = (System.Collections.IEnumerable)value;
                SetValue(ItemsSourceProperty, value);
                SetText();
            }
        }


        public string Text
        {
            get { return ((string)GetValue(TextProperty)); }
            set { SetValue(TextProperty, value); }
        }

        public string DefaultText
        {
            get { return ((string)GetValue(DefaultTextProperty)); }
            set { SetValue(DefaultTextProperty, value); }
        }
        /// <summary>
        /// 分组选择框文字呈现
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            SetText();
        }
        public ContactAccount contactAcc = new ContactAccount();
        public List<GroupInfo> Groups = new List<GroupInfo>();
        /// <summary>
        /// The dialog is modal and centred on the main window. The command is sent only when
        /// DialogResult is true, so cancelling sends nothing.
        /// </summary>
        private void AddGroup(object sender, RoutedEventArgs e)
        {
            var pageRef = new AddGroup(contactAcc, Groups);
            pageRef.Owner = System.Windows.Application.Current.MainWindow;
            pageRef.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            pageRef.ShowDialog();
            //add group
            if (pageRef.DialogResult == true)
            {
                TcpSendThread.SendCommand(new CommonContract()
                {
                    Cmd = DeviceCmd.ContactGroup,
                    CmdParam = CommandParams.Add
                }, false, null, pageRef.newGroupItem, true);
            }
        }

        /// <summary>
        /// 文字样式
        /// </summary>
        private void SetText()
        {
            // Example: a null ItemsSource gives DefaultText, and a source whose ToString returns
            // an empty string also falls back to DefaultText.
            Text = ItemsSource != null ? ItemsSource.ToString() : DefaultText;
            if (string.IsNullOrEmpty(Text))
            {
                Text = DefaultText;
            }
        }
    }
}
