/*
 * Shows a configurable prompt whose behaviour comes entirely from public properties. The caller
 * sets winWidth, tipsIconUrl, tipsContent, tipsType, evType and, for deletes, fileIDs. It must
 * then call InitFormContent before showing the window, which applies the sizes, icon and text and
 * picks which button panel is visible. On confirm, evType decides which event fires: "logout"
 * raises HandleLogout and "delete" raises HandleMethod with fileIDs. After that the window closes.
 * The close and cancel buttons only close and raise nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace PersonDiskApp
{
    /// <summary>
    /// 提示框类型：1确定和取消，2仅确定
    /// </summary>
    public enum MessageBoxType
    {
        /// <summary>
        /// This is the only defined value, so any other tipsType, such as the 2 named in the
        /// summary, takes the else branch in InitFormContent.
        /// </summary>
        SureAndCancel = 1
    }
    /// <summary>
    /// MessageBoxWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MessageBoxWindow : Window
    {
        /// <summary>
        /// 提示框类型属性
        /// </summary>
        public int tipsType { get; set; }
        /// <summary>
        /// 事件类型属性
        /// </summary>
        public string evType { get; set; }
        /// <summary>
        /// 提示框图标URL
        /// </summary>
        public string tipsIconUrl { get; set; }
        /// <summary>
        /// 提示框要显示的文本
        /// </summary>
        public string tipsContent { get; set; }
        /// <summary>
        /// 待删除的文件/文件夹ID
        /// </summary>
        public string fileIDs { get; set; }
        /// <summary>
        /// 窗体自身宽度
        /// </summary>
        public double winWidth { get; set; }
        /// <summary>
        /// 删除完成事件
        /// </summary>
        public event DeleteHandler HandleMethod;
        /// <summary>
        /// 注销处理回调
        /// </summary>
        public event LogoutHandler HandleLogout;
        public MessageBoxWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// tipsIconUrl must hold an absolute URI string, because constructing a Uri from null or
        /// relative text throws before any content is shown.
        /// </summary>
        public void InitFormContent()
        {
            this.Width = this.winWidth;
            // The header border and canvas are 20 units narrower than the window; for example, a
            // winWidth of 400 gives them a width of 380.
            this.bdHead.Width = winWidth - 20;
            this.canvasHead.Width = winWidth - 20;
            this.tipsIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.tipsIconUrl));
            this.tbTipsContent.Text = this.tipsContent;
            // A value of 1 shows the second panel and hides the first, and every other value does
            // the reverse.
            if (this.tipsType == (int)MessageBoxType.SureAndCancel)
            {
                bdTypeOne.Visibility = System.Windows.Visibility.Hidden;
                bdTypeTwo.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                bdTypeOne.Visibility = System.Windows.Visibility.Visible;
                bdTypeTwo.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// 关闭按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseWindowForm();
        }
        /// <summary>
        /// 弱提示框：确定按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSure_Click(object sender, RoutedEventArgs e)
        {
            // ToLower makes the match case-insensitive, so "Delete" also raises HandleMethod.
            // evType must be set before confirming, and an unlisted value raises nothing and just
            // closes.
            switch (this.evType.ToLower())
            {
                case "logout":
                    this.HandleLogout();
                    break;
                case "delete":
                    this.HandleMethod(this.fileIDs);
                    break;
            }
            // The close happens after the handler returns, so the handler runs while this dialog
            // is still open.
            this.Close();
        }
        /// <summary>
        /// 弱提示框：取消按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseWindowForm();
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        public void CloseWindowForm()
        {
            this.Close();
        }
        /// <summary>
        /// Left-button drag moves the window, as DragMove requires the button to be held.
        /// </summary>
        private void WinFormMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.Cursor = Cursors.SizeAll;
                DragMove();
            }
            else
            {
                this.Cursor = Cursors.Arrow;
            }
        }
    }
}
