/*
 * Lets the user pick a destination folder for moving files and passes the choice back through the
 * Transfer event. Window_Loaded requests all folders through DataHandle.CommonRequest and builds a
 * Node tree from their PID links under a synthetic "root" node. That tree is bound to folderTree.
 * ItemSelectChanged records the chosen node in selectFolderID. btnSure_Click raises Transfer with
 * fileIDs and that folder, with "root" sent as "". The subscriber carries out the move and can
 * answer with ShowErrorTips or closeWindow.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PersonDiskApp
{
    #region 文件转移

    //文件夹树形控件节点
    public class Node
    {
        public string NodeID { get; set; }
        public string NodeName { get; set; }
        /// <summary>
        /// Child folders. GetNodeList gives every folder a list, empty for leaves, so it is never
        /// null.
        /// </summary>
        public List<Node> Nodes { get; set; }
    }

    /// <summary>
    /// TransferWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TransferWindow : Window
    {
        /// <summary>
        /// Set by the caller and passed through unchanged to Transfer; this window never parses it.
        /// </summary>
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
            // Only the first result's Data array is used as the full folder list.
            array_folder = folderResult[0].Data;
            // Top-level folders are the ones whose PID is "". That is why the root is sent as ""
            // on confirm.
            root.Nodes = GetNodeList("", array_folder);

            List<Node> lstNodes = new List<Node>();
            lstNodes.Add(root);
            folderTree.ItemsSource = lstNodes;
            ExpandTree();
        }

        /// <summary>
        /// Builds the children of folderID recursively, scanning the whole array at each level. For
        /// example, A (PID "") and B (PID A) give [A{Nodes:[B{Nodes:[]}]}]. Names are
        /// URL-unescaped, so "My%20Docs" becomes "My Docs".
        /// </summary>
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
            // folderTree.Items holds only the root node, so only the first level is expanded.
            if (folderTree.Items != null && folderTree.Items.Count > 0)
            {
                foreach (var item in folderTree.Items)
                {
                    DependencyObject obj = folderTree.ItemContainerGenerator.ContainerFromItem(item);
                    // ContainerFromItem returns null for items whose container hasn't been
                    // generated yet; those are skipped.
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
            // Only -1 and 2 set a message. Any other flag shows the panel with whatever text it
            // already had.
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
            // Choosing a folder clears any earlier error.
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
            // "" means no node has been selected since the window opened.
            if (selectFolderID == "")
            {
                errorTips.Visibility = Visibility.Visible;
                tipsContent.Text = "请选择转移目标文件夹";
                return;
            }
            selectFolderID = selectFolderID == "root" ? "" : selectFolderID;
            // Transfer is invoked without a null check, so a handler must be subscribed before the
            // user can confirm.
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
                // The move cursor shows only while the left button drags the window; otherwise it
                // goes back to the arrow.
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
}
