/*
 * Rename dialog for a folder, driven by the caller. The caller sets FolderID and FolderName, calls
 * InitPageContent, and subscribes to SetFolderName. On confirm the window rejects only an
 * unchanged name and passes anything else, empty text included, to SetFolderName. The subscriber
 * shows its outcome with ShowErrorTips using ErrorFlag values, or calls CloseWindowForm when it is
 * done.
 */
using System.Windows;
using System.Windows.Input;

namespace PersonDiskApp
{
    #region 重命名文件夹

    /// <summary>
    /// UpdateFolderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateFolderWindow : Window
    {
        #region 定义属性

        //文件夹ID
        public string FolderID { get; set; }

        //文件夹名称
        public string FolderName { get; set; }

        #endregion

        #region 初始化

        public UpdateFolderWindow()
        {
            InitializeComponent();
        }

        //页面初始化
        public void InitPageContent()
        {
            // Must run after FolderName is set, because the box is filled only here.
            this.tbFolderName.Text = FolderName;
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
            // This is the only local check. An empty name is sent on, and its message comes back
            // through the canotEmpty case of ShowErrorTips.
            if (this.tbFolderName.Text == this.FolderName)
            {
                this.errorTips.Visibility = Visibility.Visible;
                this.tipsContent.Text = "文件名未做修改";
                return;
            }
            // With no subscriber, confirm does nothing and the window stays open.
            if (this.SetFolderName != null)
            {
                // Unlike the file rename, nothing is appended; the text is sent exactly as typed.
                this.SetFolderName(this.FolderID, this.tbFolderName.Text);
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
            // Reset on every call so the special-character second line is shown only for that
            // case.
            this.tipsContent1.Text = "";
            switch (flag)
            {
                case (int)ErrorFlag.exception:
                    {
                        this.tipsContent.Text = "操作异常，请重新尝试";
                        break;
                    }
                // The panel is still made visible, keeping the previous tipsContent text.
                case (int)ErrorFlag.success:
                    {
                        //Do Nothing
                        break;
                    }
                case (int)ErrorFlag.canotUseParticular:
                    {
                        this.tipsContent.Text = "文件夹名不能包含下列任何";
                        this.tipsContent1.Text = "特殊字符：\\/:*?\"<>|";
                        break;
                    }
                case (int)ErrorFlag.canotEmpty:
                    {
                        this.tipsContent.Text = "文件夹名不能为空";
                        break;
                    }
                case (int)ErrorFlag.serviceErr:
                    {
                        this.tipsContent.Text = "待编辑文件夹已被删除";
                        break;
                    }
                case (int)ErrorFlag.newFolderRename:
                    {
                        this.tipsContent.Text = "文件夹名重复，请重新输入";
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
            // Any key released in the box hides the error shown by the last confirm or
            // ShowErrorTips call.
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
        public event UpdateFolderHandler SetFolderName;

        #endregion
    }

    #endregion
}
