/*
 * Rename dialog for a file. The caller sets FileID, FileName and Suffix, calls InitPageContent,
 * and subscribes to SetFileName. Only the name without Suffix is edited; Suffix is appended back
 * on confirm. btnSure_Click does two local checks before raising SetFileName. The subscriber then
 * reports the server outcome through ShowErrorTips with an ErrorFlag value, or closes the window
 * with CloseWindowForm.
 */
using System.Windows;
using System.Windows.Input;

namespace PersonDiskApp
{
    #region 重命名文件

    /// <summary>
    /// UpdateFileWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateFileWindow : Window
    {
        #region 定义属性

        //文件ID
        public string FileID { get; set; }

        //文件名
        public string FileName { get; set; }

        //后缀名
        public string Suffix { get; set; }

        #endregion

        #region 初始化

        public UpdateFileWindow()
        {
            InitializeComponent();
        }

        //页面初始化
        public void InitPageContent()
        {
            // Must run after FileName is set, because the box is filled only here.
            this.tbFolderName.Text = FileName;
        }

        #endregion

        #region 窗体按钮事件

        //关闭
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.CloseWindowForm();
        }

        //确定
        private void btnSure_Click(object sender, RoutedEventArgs e)
        {
            // Runs before the empty check. If FileName is "" and the box is empty, the "not
            // changed" message is the one shown.
            if (this.tbFolderName.Text == FileName)
            {
                this.errorTips.Visibility = Visibility.Visible;
                this.tipsContent.Text = "文件名未做修改";
                return;
            }
            // Only an exact "" is rejected here; names made only of spaces go on to the handler.
            if (this.tbFolderName.Text == "")
            {
                this.errorTips.Visibility = Visibility.Visible;
                this.tipsContent.Text = "文件名不能为空";
                return;
            }

            // With no subscriber, confirm does nothing and the window stays open.
            if (this.SetFileName != null)
            {
                // The name sent is the text plus Suffix. For example, "report" with Suffix ".docx"
                // sends "report.docx".
                this.SetFileName(this.FileID, this.tbFolderName.Text + this.Suffix);
            }
        }
        //取消
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.CloseWindowForm();
        }

        #endregion

        #region 命令方法

        //显示保存结果标记
        public void ShowErrorTips(int flag)
        {
            this.errorTips.Visibility = Visibility.Visible;
            // Cleared every time, so the second line of the special-character message doesn't
            // remain under a later message.
            this.tipsContent1.Text = "";
            switch (flag)
            {
                case (int)ErrorFlag.exception:
                {
                    this.tipsContent.Text = "操作异常，请重新尝试";
                    break;
                }
                // The panel is still made visible here, showing whatever tipsContent already held.
                case (int)ErrorFlag.success:
                {
                    //Do Nothing
                    break;
                }
                case (int)ErrorFlag.canotUseParticular:
                    {
                        this.tipsContent.Text = "文件名不能包含下列任何";
                        this.tipsContent1.Text = "特殊字符：\\/:*?\"<>|";
                        break;
                    }
                case (int)ErrorFlag.canotEmpty:
                    {
                        this.tipsContent.Text = "文件名不能为空";
                        break;
                    }
                case (int)ErrorFlag.serviceErr:
                    {
                        this.tipsContent.Text = "待编辑文件已被删除";
                        break;
                    }
                case (int)ErrorFlag.newFolderRename:
                {
                    this.tipsContent.Text = "文件名重复，请重新输入";
                    break;
                }
                case (int)ErrorFlag.tokenExp:
                {
                    this.tipsContent.Text = "token异常，请重新尝试";
                    break;
                }
            }
        }

        //关闭窗体
        public void CloseWindowForm()
        {
            this.Close();
        }

        private void tbFolderName_KeyUp(object sender, KeyEventArgs e)
        {
            // Any key released in the name box hides the current error.
            this.errorTips.Visibility = Visibility.Hidden;
        }

        //窗体移动
        private void WinFormMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The move cursor shows only while the left button drags the window.
                this.Cursor = Cursors.SizeAll;
                this.DragMove();
            }
            else
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        //定义事件模型
        public event UpdateFileHandler SetFileName;

        #endregion
    }

    #endregion
}
