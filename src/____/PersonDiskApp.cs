using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using Newtonsoft.Json;

namespace PersonDiskApp
{
    #region 设置

    /// <summary>
    /// SettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWindow : Window
    {
        string iniFilePath = PublicClass.xmlStorePath + "//Setting.ini";

        DispatcherTimer btnTimer = new DispatcherTimer();
        public SettingWindow()
        {
            InitializeComponent();
        }

        //窗体移动
        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            //关闭
            try
            {
                btnTimer.Stop();
            }
            catch
            {
            }
            PublicClass.isSetting = false;
            Close();
        }

        //确定按钮点击事件
        private void btnSure_Click(object sender, RoutedEventArgs e)
        {
            string strAddr = tbAddr.Text.Trim();
            //地址验证
            if (string.IsNullOrEmpty(strAddr))
            {
                txtWelcome.Text = "服务器地址不能为空，请重新输入！";
                txtWelcome.Visibility = Visibility.Visible;
                tbAddr.Focus();
                return;
            }

            //设置成功跳转首页，否则提示错误
            try
            {
                //地址修正
                strAddr = strAddr.TrimEnd('/') + "/";
                if (File.Exists(iniFilePath) && strAddr == File.ReadAllText(iniFilePath))
                {
                    //如果与上次输入地址相同
                    PublicClass.isSetting = false;
                    this.Close();
                    return;
                }
                //设置地址无误
                //页面控件暂时不可用
                btnSure.IsEnabled = false;
                tbAddr.IsEnabled = false;
                txtWelcome.Text = "请稍候，正在初始化数据...";
                txtWelcome.Visibility = Visibility.Visible;
                btnTimer.Tick -= btnTimer_Tick;
                btnTimer.Tick += btnTimer_Tick;
                btnTimer.Interval = new TimeSpan(5000);
                btnTimer.Start();
            }
            catch
            {
                txtWelcome.Text = "服务器地址设置不正确，请重新输入！";
                txtWelcome.Visibility = Visibility.Visible;
                tbAddr.Focus();
            }
        }

        private void btnTimer_Tick(object sender, EventArgs e)
        {
            btnTimer.Stop();
            //设置地址无误
            try
            {
                //地址修正
                string strAddr = tbAddr.Text.Trim().TrimEnd('/') + "/";
                PublicClass.SetServerAddr(strAddr);
                if (File.Exists(iniFilePath))
                {
                    File.Delete(iniFilePath);
                }
                File.AppendAllText(iniFilePath, strAddr);
                //不进入设置页面，直接进入主页面
                PublicClass.boolIsInit = false;
                PublicClass.isSetting = false;
                this.Hide();
                MainWindow mw = new MainWindow();
                mw.Show();
                this.Close();
            }
            catch
            {
                txtWelcome.Text = "服务器地址设置不正确，请重新输入！";
                txtWelcome.Visibility = Visibility.Visible;
                tbAddr.Focus();
                tbAddr.IsEnabled = true;
                btnSure.IsEnabled = true;
            }
        }

        //取消按钮点击事件
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //关闭
            try
            {
                btnTimer.Stop();
            }
            catch
            {
            }
            PublicClass.isSetting = false;
            this.Close();
        }

        //窗体加载事件
        private void Setting_Loaded(object sender, RoutedEventArgs e)
        {
            //首先获取本地保存的服务器地址，默认为http://
            try
            {
                string strAddr = "";
                if (File.Exists(iniFilePath))
                {
                    strAddr = File.ReadAllText(iniFilePath);
                }
                if (string.IsNullOrEmpty(strAddr))
                {
                    //没有访问过基础平台
                    txtWelcome.Text = "^_^ 欢迎使用个人网盘，请先设置基础平台服务器地址。";
                    txtWelcome.Visibility = Visibility.Visible;
                }
                else
                {
                    if (PublicClass.boolIsInit == false)
                        txtWelcome.Visibility = Visibility.Hidden;
                }
                tbAddr.Text = string.IsNullOrEmpty(strAddr) ? "http://" : strAddr;
                PublicClass.isSetting = true;
            }
            catch
            {
                this.Close();
            }
        }

        //地址输入框输入事件
        private void tbAddr_KeyUp(object sender, KeyEventArgs e)
        {
            if (string.IsNullOrEmpty(tbAddr.Text.Trim()))
            {
                txtWelcome.Text = "服务器地址不能为空，请重新输入！";
                txtWelcome.Visibility = Visibility.Visible;
                return;
            }
            if (PublicClass.boolIsInit == false)
            {
                if (txtWelcome.Visibility == Visibility.Visible)
                {
                    txtWelcome.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (txtWelcome.Text != "^_^ 欢迎使用个人网盘，请先设置基础平台服务器地址。")
                {
                    txtWelcome.Text = "^_^ 欢迎使用个人网盘，请先设置基础平台服务器地址。";
                    txtWelcome.Visibility = Visibility.Visible;
                }
            }
        }
    }

    #endregion

    #region 文件转移

    //文件夹树形控件节点
    public class Node
    {
        public string NodeID { get; set; }
        public string NodeName { get; set; }
        public List<Node> Nodes { get; set; }
    }

    /// <summary>
    /// TransferWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TransferWindow : Window
    {
        public string fileIDs { get; set; }
        //全部文件夹
        public DetailFolderInfo[] array_folder { get; set; }
        public TransferWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //传入根节点，将自动创建树形结构
            Node root = new Node();
            root.NodeID = "root";
            root.NodeName = "全部文件";

            //查询全部文件夹
            string parameters = "method=GetAllFolderInfoForCS&token=" + PublicClass.userInfo.Token + "&params=";
            IList<MainFolderInfo> folderResult = DataHandle.CommonRequest<MainFolderInfo>(parameters);
            array_folder = folderResult[0].Data;
            root.Nodes = GetNodeList("", array_folder);

            List<Node> lstNodes = new List<Node>();
            lstNodes.Add(root);
            folderTree.ItemsSource = lstNodes;
            ExpandTree();
        }

        private List<Node> GetNodeList(string folderID, DetailFolderInfo[] folderInfos)
        {
            List<Node> lstNodes = new List<Node>();
            for (int i = 0; i < folderInfos.Length; i++)
            {
                if (folderInfos[i].PID == folderID)
                {
                    lstNodes.Add(new Node()
                    {
                        NodeID = folderInfos[i].FileID,
                        NodeName = Uri.UnescapeDataString(folderInfos[i].FileName),
                        Nodes = GetNodeList(folderInfos[i].FileID, folderInfos)
                    });
                }
            }
            return lstNodes;
        }

        //树形结构全部展开
        private void ExpandTree()
        {
            if (folderTree.Items != null && folderTree.Items.Count > 0)
            {
                foreach (var item in folderTree.Items)
                {
                    DependencyObject obj = folderTree.ItemContainerGenerator.ContainerFromItem(item);
                    if (obj != null)
                    {
                        ((TreeViewItem)obj).IsExpanded = true;
                    }
                }
            }
        }

        //提示窗体
        public void ShowErrorTips(int flag)
        {
            errorTips.Visibility = Visibility.Visible;
            switch (flag)
            {
                case -1:
                    {
                        tipsContent.Text = "操作异常，请重新尝试";
                        break;
                    }
                case 2:
                    {
                        tipsContent.Text = "不能将文件移动到自身或其子文件夹下!";
                        break;
                    }
            }
        }

        //文件夹树形结构选择发生改变
        public string selectFolderID = "";
        private void ItemSelectChanged(object sender, RoutedEventArgs e)
        {
            errorTips.Visibility = Visibility.Hidden;
            Node node = (Node)folderTree.SelectedItem;
            selectFolderID = node.NodeID;
        }

        //关闭当前窗体
        public void closeWindow()
        {
            this.Close();
        }

        #region 窗体按钮事件

        //关闭
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //确定
        private void btnSure_Click(object sender, RoutedEventArgs e)
        {
            if (selectFolderID == "")
            {
                errorTips.Visibility = Visibility.Visible;
                tipsContent.Text = "请选择转移目标文件夹";
                return;
            }
            selectFolderID = selectFolderID == "root" ? "" : selectFolderID;
            Transfer(this.fileIDs, selectFolderID);
        }

        //取消
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        //窗体移动
        private void WinFormMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.Cursor = Cursors.SizeAll;
                this.DragMove();
            }
            else
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        //定义事件模型
        public event TransferHandler Transfer;
    }

    #endregion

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
            if (this.tbFolderName.Text == FileName)
            {
                this.errorTips.Visibility = Visibility.Visible;
                this.tipsContent.Text = "文件名未做修改";
                return;
            }
            if (this.tbFolderName.Text == "")
            {
                this.errorTips.Visibility = Visibility.Visible;
                this.tipsContent.Text = "文件名不能为空";
                return;
            }

            if (this.SetFileName != null)
            {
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
            switch (flag)
            {
                case -1:
                {
                    this.tipsContent.Text = "操作异常，请重新尝试";
                    break;
                }
                case 1:
                {
                    //Do Nothing
                    break;
                }
                case 11:
                    {
                        this.tipsContent.Text = "文件名不能包含下列任何";
                        this.tipsContent1.Text = "特殊字符：\\/:*?\"<>|";
                        break;
                    }
                case 12:
                    {
                        this.tipsContent.Text = "文件名不能为空";
                        break;
                    }
                case 0:
                    {
                        this.tipsContent.Text = "待编辑文件已被删除";
                        break;
                    }
                case 2:
                {
                    this.tipsContent.Text = "文件名重复，请重新输入";
                    break;
                }
                case 3:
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
            this.errorTips.Visibility = Visibility.Hidden;
        }

        //窗体移动
        private void WinFormMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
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
            if (this.tbFolderName.Text == this.FolderName)
            {
                this.errorTips.Visibility = Visibility.Visible;
                this.tipsContent.Text = "文件名未做修改";
                return;
            }
            if (this.SetFolderName != null)
            {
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
            switch (flag)
            {
                case -1:
                    {
                        this.tipsContent.Text = "操作异常，请重新尝试";
                        break;
                    }
                case 1:
                    {
                        //Do Nothing
                        break;
                    }
                case 11:
                    {
                        this.tipsContent.Text = "文件夹名不能包含下列任何";
                        this.tipsContent1.Text = "特殊字符：\\/:*?\"<>|";
                        break;
                    }
                case 12:
                    {
                        this.tipsContent.Text = "文件夹名不能为空";
                        break;
                    }
                case 0:
                    {
                        this.tipsContent.Text = "待编辑文件夹已被删除";
                        break;
                    }
                case 2:
                    {
                        this.tipsContent.Text = "文件夹名重复，请重新输入";
                        break;
                    }
                case 3:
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
            this.errorTips.Visibility = Visibility.Hidden;
        }

        //窗体移动
        private void WinFormMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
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
