/*
 * Provides a dialog where the user types a folder name. Pressing confirm raises SetFolderName with
 * the text box content. The window neither validates the name nor closes itself at that point. The
 * subscriber can then call ShowErrorTips with an ErrorFlag code to show a message in the dialog,
 * or CloseWindowForm to dismiss it. Releasing any key in the name box hides the message again, and
 * the window can be dragged by holding the left button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PersonDiskApp
{
    /// <summary>
    /// 文件夹操作返回标记
    /// </summary>
    public enum ErrorFlag
    {
        exception = -1,
        serviceErr = 0,
        success = 1,
        newFolderRename = 2,
        tokenExp = 3,
        /// <summary>
        /// Codes 11 and 12 sit apart from the 0–3 range but are matched in ShowErrorTips like the
        /// rest, after that method casts each member back to int.
        /// </summary>
        canotUseParticular = 11,
        canotEmpty = 12
    }
    /// <summary>
    /// CreateFolderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CreateFolderWindow : Window
    {
        /// <summary>
        /// 文件夹名成功赋值事件
        /// </summary>
        public event CreateFolderHandler SetFolderName;
        public CreateFolderWindow()
        {
            InitializeComponent();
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
        /// 确定按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSure_Click(object sender, RoutedEventArgs e)
        {
            // Only the raw, untrimmed text is forwarded and the dialog stays open. If nothing is
            // subscribed, the click has no effect.
            if (this.SetFolderName != null)
            {
                this.SetFolderName(this.tbFolderName.Text);
            }
        }
        /// <summary>
        /// 取消按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseWindowForm();
        }
        /// <summary>
        /// 错误提示
        /// </summary>
        /// <param name="flag"></param>
        public void ShowErrorTips(int flag)
        {
            this.errorTips.Visibility = System.Windows.Visibility.Visible;
            // The second tip line is cleared first because only the special-character case fills
            // it. Otherwise its text from an earlier call would stay on screen beside a different
            // message.
            tipsContent1.Text = "";
            switch (flag)
            {
                case (int)ErrorFlag.canotUseParticular:
                    tipsContent.Text = "文件夹名不能包含下列任何";
                    tipsContent1.Text = "特殊字符：\\/:*?\"<>|";
                    break;
                case (int)ErrorFlag.canotEmpty:
                    tipsContent.Text = "文件夹名不能为空";
                    break;
                case (int)ErrorFlag.newFolderRename:
                    tipsContent.Text = "文件夹名重复，请重新输入";
                    break;
                case (int)ErrorFlag.tokenExp:
                    tipsContent.Text = "token异常，请重新尝试";
                    break;
                case (int)ErrorFlag.exception:
                    tipsContent.Text = "操作异常，请重新尝试";
                    break;
                case (int)ErrorFlag.success:

                    break;
                case (int)ErrorFlag.serviceErr:

                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        public void CloseWindowForm()
        {
            this.Close();
        }

        private void tbFolderName_KeyUp(object sender, KeyEventArgs e)
        {
            // Any key release in the name box hides the tip, so an error stays visible only until
            // the user starts editing.
            this.errorTips.Visibility = System.Windows.Visibility.Hidden;
        }
        private void WinFormMouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is valid only while the left mouse button is down, which is why it is
            // checked here. The cursor shows a move shape during the drag and returns to an arrow
            // once the button is up.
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
