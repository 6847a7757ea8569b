/*
 * Handles sorting, folder navigation and drag-and-drop for the main window of a disk client,
 * sharing state through static PublicClass fields. commonSortMethod switches or toggles the sort
 * column and direction kept in PublicClass.sortFlag and sortValue, keeps two sets of menu checks
 * and the header arrows in step, and can reload the view. The folder link, home and breadcrumb
 * handlers set PublicClass.folderID and the path in PublicClass.navList. They then rebuild the
 * displayed breadcrumb list navList, folding leading levels into a "..." tab, before calling
 * CommonReload(1). MainWin_Drop counts dropped entries against an upload limit, queues them
 * through Upload.InsertQueued, adds rows to the upload list and starts an upload thread when the
 * queue is idle. The tiling view handlers start drags tagged so that a drop back on this window is
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Windows.Interop;

namespace PersonDiskApp
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 常用的排序方法
        /// </summary>
        /// <param name="sortName">排序字段</param>
        /// <param name="callback">是否重载数据</param>
        private void commonSortMethod(string sortName, bool callback)
        {
            //listView模式
            Image fileNameSortImg = GetChildObject<Image>(this.filesListView, "FileNameSortImg");
            // The three header arrow images are looked up by name inside filesListView on every
            // call, so those named elements must exist there.
            Image fileSizeSortImg = GetChildObject<Image>(this.filesListView, "FileSizeSortImg");
            Image updateTimeSortImg = GetChildObject<Image>(this.filesListView, "UpdateTimeSortImg");
            // Clicking the column already in sortFlag flips sortValue between DESC and ASC and
            // swaps its arrow. Clicking a different column makes it the sortFlag with DESC and
            // leaves only its arrow visible. For example, two FileName clicks starting from an
            // UpdateTime sort give FileName DESC, then FileName ASC. A sortName that matches no
            // case changes no sort state.
            switch (sortName)
            {
                case "FileName":
                    // The listView1 menu items belong to list mode and the listView2 items to
                    // tiling mode; both are set together so either menu shows the active column.
                    this.menuItem_sort_fileName_listView1.IsChecked = true;
                    this.menuItem_sort_fileSize_listView1.IsChecked = false;
                    this.menuItem_sort_updateTime_listView1.IsChecked = false;
                    //tileing模式
                    this.menuItem_sort_fileName_listView2.IsChecked = true;
                    this.menuItem_sort_fileSize_listView2.IsChecked = false;
                    this.menuItem_sort_updateTime_listView2.IsChecked = false;

                    // Navigation handlers set sortFlag to "Default" before calling, so this test
                    // fails and the else branch starts a fresh DESC sort instead of toggling the
                    // current one.
                    if (PublicClass.sortFlag.Equals("FileName"))
                    {
                        if (PublicClass.sortValue.Equals("DESC"))
                        {
                            fileNameSortImg.Source = new BitmapImage(new Uri(string.Format("{0}/Images/ascIcon.png", System.Windows.Forms.Application.StartupPath)));
                            PublicClass.sortValue = "ASC";
                        }
                        else
                        {
                            fileNameSortImg.Source = new BitmapImage(new Uri(string.Format("{0}/Images/descIcon.png", System.Windows.Forms.Application.StartupPath)));
                            PublicClass.sortValue = "DESC";
                        }
                    }
                    else
                    {
                        // Switching to this column always begins with DESC and hides the other two
                        // header arrows.
                        PublicClass.sortFlag = "FileName";
                        PublicClass.sortValue = "DESC";
                        fileNameSortImg.Source=new BitmapImage(new Uri(string.Format("{0}/Images/descIcon.png", System.Windows.Forms.Application.StartupPath)));
                        fileNameSortImg.Visibility = Visibility.Visible;
                        fileSizeSortImg.Visibility = Visibility.Hidden;
                        updateTimeSortImg.Visibility = Visibility.Hidden;
                    }
                    break;
                case "FileSize":
                    this.menuItem_sort_fileName_listView1.IsChecked = false;
                    this.menuItem_sort_fileSize_listView1.IsChecked = true;
                    this.menuItem_sort_updateTime_listView1.IsChecked = false;
                    //tileing模式
                    this.menuItem_sort_fileName_listView2.IsChecked = false;
                    this.menuItem_sort_fileSize_listView2.IsChecked = true;
                    this.menuItem_sort_updateTime_listView2.IsChecked = false;

                    // Same toggle-or-switch rule as the FileName case, applied to the size column
                    // and its arrow.
                    if (PublicClass.sortFlag.Equals("FileSize"))
                    {
                        if (PublicClass.sortValue.Equals("DESC"))
                        {
                            fileSizeSortImg.Source = new BitmapImage(new Uri(string.Format("{0}/Images/ascIcon.png", System.Windows.Forms.Application.StartupPath)));
                            PublicClass.sortValue = "ASC";
                        }
                        else
                        {
                            fileSizeSortImg.Source = new BitmapImage(new Uri(string.Format("{0}/Images/descIcon.png", System.Windows.Forms.Application.StartupPath)));
                            PublicClass.sortValue = "DESC";
                        }
                    }
                    else
                    {
                        PublicClass.sortFlag = "FileSize";
                        PublicClass.sortValue = "DESC";
                        fileSizeSortImg.Source = new BitmapImage(new Uri(string.Format("{0}/Images/descIcon.png", System.Windows.Forms.Application.StartupPath)));
                        fileNameSortImg.Visibility = Visibility.Hidden;
                        fileSizeSortImg.Visibility = Visibility.Visible;
                        updateTimeSortImg.Visibility = Visibility.Hidden;
                    }
                    break;
                case "UpdateTime":
                    this.menuItem_sort_fileName_listView1.IsChecked = false;
                    this.menuItem_sort_fileSize_listView1.IsChecked = false;
                    this.menuItem_sort_updateTime_listView1.IsChecked = true;
                    //tileing模式
                    this.menuItem_sort_fileName_listView2.IsChecked = false;
                    this.menuItem_sort_fileSize_listView2.IsChecked = false;
                    this.menuItem_sort_updateTime_listView2.IsChecked = true;

                    // Same toggle-or-switch rule again, for the update time column.
                    if (PublicClass.sortFlag.Equals("UpdateTime"))
                    {
                        if (PublicClass.sortValue.Equals("DESC"))
                        {
                            updateTimeSortImg.Source = new BitmapImage(new Uri(string.Format("{0}/Images/ascIcon.png", System.Windows.Forms.Application.StartupPath)));
                            PublicClass.sortValue = "ASC";
                        }
                        else
                        {
                            updateTimeSortImg.Source = new BitmapImage(new Uri(string.Format("{0}/Images/descIcon.png", System.Windows.Forms.Application.StartupPath)));
                            PublicClass.sortValue = "DESC";
                        }
                    }
                    else
                    {
                        PublicClass.sortFlag = "UpdateTime";
                        PublicClass.sortValue = "DESC";
                        updateTimeSortImg.Source = new BitmapImage(new Uri(string.Format("{0}/Images/descIcon.png", System.Windows.Forms.Application.StartupPath)));
                        fileNameSortImg.Visibility = Visibility.Hidden;
                        fileSizeSortImg.Visibility = Visibility.Hidden;
                        updateTimeSortImg.Visibility = Visibility.Visible;
                    }
                    break;
            }
            //解决回收站搜索内容为空的时候，页面显示"没有搜索到结果"不对的问题
            if (string.IsNullOrEmpty(this.tbSearch.Text.Trim())&&selectIndex==1)
            {
                this.tbOpShow.Text = "";
                this.tbOpShow.Visibility = Visibility.Hidden;
            }
            // Navigation handlers pass false because they call CommonReload(1) themselves right
            // after. With true, the list is reloaded through CommonReload(3) using the sortFlag
            // and sortValue just set.
            if (callback)
            {
                CommonReload(3);
            }
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
                // The selection comes from filesTilingView. The loop leaves file set to the last
                // entry in SelectedItems, so when several items are selected only that one is
                // edited.
                if (filesTilingView.SelectedItems.Count > 0)
                {
                    FileInfo file = new FileInfo();
                    for (int i = 0; i < this.filesTilingView.SelectedItems.Count; i++)
                    {
                        file = this.filesTilingView.SelectedItems[i] as FileInfo;
                    }

                    // FileType 0 is the folder case, the same test ListFolderLink_Click uses to
                    // open a folder. UpdateFolder is attached to SetFolderName before the modal
                    // dialog opens.
                    if (file.FileType == 0)
                    {
                        u_folder_dialogs = new UpdateFolderWindow();
                        u_folder_dialogs.FolderID = file.FileID;
                        u_folder_dialogs.FolderName = file.FileName;
                        u_folder_dialogs.SetFolderName += new UpdateFolderHandler(this.UpdateFolder);
                        u_folder_dialogs.Owner = this;
                        u_folder_dialogs.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        u_folder_dialogs.InitPageContent();
                        u_folder_dialogs.ShowDialog();
                    }
                    else
                    {
                        u_file_dialogs = new UpdateFileWindow();
                        u_file_dialogs.FileID = file.FileID;
                        // File names are split at the last dot so only the base name is edited and
                        // the suffix keeps its dot. For example, "report.v2.docx" gives FileName
                        // "report.v2" and Suffix ".docx". A name with no dot is kept whole with an
                        // empty suffix.
                        if (file.FileName.LastIndexOf(".") < 0)
                        {
                            u_file_dialogs.FileName = file.FileName;
                            u_file_dialogs.Suffix = "";
                        }
                        else
                        {
                            u_file_dialogs.FileName = file.FileName.Substring(0, file.FileName.LastIndexOf("."));
                            u_file_dialogs.Suffix = file.FileName.Substring(file.FileName.LastIndexOf("."), file.FileName.Length - file.FileName.LastIndexOf("."));
                        }
                        // The handler is attached before ShowDialog, which blocks until the dialog
                        // closes, so UpdateFile is already wired while the dialog is open.
                        u_file_dialogs.SetFileName += new UpdateFileHandler(this.UpdateFile);
                        u_file_dialogs.Owner = this;
                        u_file_dialogs.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        u_file_dialogs.InitPageContent();
                        u_file_dialogs.ShowDialog();
                    }
                }
                else
                {

                    // With nothing selected, a modal error box is shown instead. Its fields are
                    // all set before InitFormContent and ShowDialog are called.
                    mbWindow = new MessageBoxWindow();
                    mbWindow.winWidth = 360;
                    mbWindow.tipsType = 2;
                    mbWindow.tipsIconUrl = string.Format("{0}\\Images\\errorTipsIcon.png", System.Windows.Forms.Application.StartupPath);
                    mbWindow.tipsContent = "请选择需要编辑的文件或文件夹！";
                    mbWindow.InitFormContent();
                    mbWindow.Owner = this;
                    mbWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    mbWindow.ShowDialog();
                }
        }

        #region event

        /// <summary>
        /// 列表模式下，文件夹超链接单击事件
        /// </summary>
        private void ListFolderLink_Click(object sender, RoutedEventArgs e)
        {
            // The hyperlink's DataContext is the FileInfo of its row. Folders are opened in place
            // and every other type goes to preview.
            FileInfo file = (sender as Hyperlink).DataContext as FileInfo;
            if (file.FileType == 0)
            {
                // Opening a folder clears the operated selection and forces a fresh UpdateTime
                // DESC sort without a reload. It then makes the folder current before the path is
                // rebuilt.
                operateFiles.Clear();
                PublicClass.sortFlag = "Default";
                commonSortMethod("UpdateTime",false);
                PublicClass.folderID = file.FileID;
                PublicClass.DealOperateOrder();
                navList.Clear();
                // In getMode 1 the folder is appended to the existing path. Otherwise the full
                // ancestor path is fetched with GetParentNode and PublicClass.navList is rebuilt
                // from scratch.
                if (PublicClass.getMode == 1)//搜索状态
                {
                    PublicClass.AddNavTab(PublicClass.folderID, file.FileName);
                    PublicClass.navTabIndex++;
                }
                else
                {
                    // The loop walks Data backwards, so the last entry becomes the first
                    // breadcrumb. Each name is URL-unescaped, and navTabIndex counts the tabs
                    // added.
                    IList<MainNavFolder> navRes = DataHandle.CommonRequest<MainNavFolder>(
                    string.Format("method=GetParentNode&token={0}&params={1}"
                        , PublicClass.userInfo.Token, PublicClass.folderID));

                    PublicClass.navList.Clear();
                    PublicClass.navTabIndex = 0;
                    // A null response or empty Data leaves PublicClass.navList empty after the
                    // clear above.
                    if (navRes != null && navRes[0].Data != null && navRes[0].Data.Length > 0)
                    {
                        for (int i = navRes[0].Data.Length - 1; i >= 0; i--)
                        {
                            PublicClass.AddNavTab(navRes[0].Data[i].FolderID, Uri.UnescapeDataString(navRes[0].Data[i].FolderName));
                            PublicClass.navTabIndex++;
                        }

                    }
                }

                // At most navMaxItemCount levels are shown. The first hiddenCount levels fold into
                // one "..." tab whose tooltip joins their names with "/". For example, with 7
                // levels A to G and a limit of 5, A and B become "..." with tooltip "A/B", and C
                // to G are shown.
                int hiddenCount = PublicClass.navList.Count - PublicClass.navMaxItemCount;
                hiddenCount = hiddenCount > 0 ? hiddenCount : 0;
                if (hiddenCount > 0)
                {
                    navList.Clear();
                    string tooltips = "";
                    for (int k = 0; k < hiddenCount; k++)
                    {
                        if (k == hiddenCount - 1)
                        {
                            tooltips += PublicClass.navList[k].FolderName;
                        }
                        else
                        {
                            tooltips += PublicClass.navList[k].FolderName + "/";
                        }
                    }
                    // FolderID "-1" and name "..." mark the folded tab. NavTabLink_Folder_Click
                    // ignores clicks on it by checking that name.
                    navList.Add(new NavTab { FolderID = "-1", FolderName = "...", ToolTips = tooltips });
                }

                for (int j = hiddenCount; j < PublicClass.navList.Count; j++)
                {
                    string navFolderName = PublicClass.navList[j].FolderName;
                    // Shown names are cut to four characters plus "..", so "Documents" appears as
                    // "Docu..". The full name stays in PublicClass.navList, and ToolTips and Index
                    // are copied unchanged.
                    navFolderName = navFolderName.Length > 4 ? navFolderName.Substring(0, 4) + ".." : navFolderName;
                    navList.Add(new NavTab
                    {
                        FolderID = PublicClass.navList[j].FolderID,
                        FolderName = navFolderName,
                        ToolTips = PublicClass.navList[j].ToolTips,
                        Index = PublicClass.navList[j].Index
                    });
                }

                {
                    // The path bar is shown and the operation message hidden before
                    // CommonReload(1) lists the new folder.
                    this.listPath.Visibility = Visibility.Visible;
                    this.tbOpShow.Visibility = Visibility.Hidden;
                    this.CommonReload(1);
                }
            }
            else //打开文件标签
            {
                // Non-folder rows open a preview and return early, so e.Handled is not set for
                // them.
                DoShowPreView(file.FilePath, file.FileName);
                return;
            }
            // Marking the click handled keeps it from bubbling further once navigation is done.
            e.Handled = true;
        }

        /// <summary>
        /// 首页按钮单击事件
        /// </summary>
        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            // Resets to the top level: empty folderID, fileType 0, getMode 1 and selectIndex 1,
            // with both path lists cleared before the reload.
            operateFiles.Clear();
            ClearSelectedActive();
            // Restyling after ClearSelectedActive leaves btnAll as the selected category.
            this.btnAll.Style = this.FindResource("FirstLevel_Selected") as Style;
            //搜索初始条件归为初始化状态
            PublicClass.getMode = 1;
            PublicClass.folderID = "";
            PublicClass.fileType = 0;
            //默认选择全部索引选择，设置参数值，供下次刷新时使用
            selectIndex = 1;
            PublicClass.DealOperateOrder();
            //nav的Item初始化
            PublicClass.navTabIndex = 0;
            PublicClass.navList.Clear();
            this.navList.Clear();
            this.listPath.Visibility = Visibility.Visible;
            this.tbOpShow.Visibility = Visibility.Hidden;
            // "Default" makes commonSortMethod start a new UpdateTime DESC sort rather than
            // toggle. Passing false skips its reload, since CommonReload(1) follows.
            PublicClass.sortFlag = "Default";
            commonSortMethod("UpdateTime", false);
            this.CommonReload(1);
        }

        /// <summary>
        /// 路径选择首页单击事件
        /// </summary>
        private void NavTabLink_Home_Click(object sender, RoutedEventArgs e)
        {
            // Performs the same reset as btnHome_Click line for line, so a change to one should be
            // made in both.
            operateFiles.Clear();
            ClearSelectedActive();
            this.btnAll.Style = this.FindResource("FirstLevel_Selected") as Style;
            //搜索初始条件归为初始化状态
            PublicClass.getMode = 1;
            PublicClass.folderID = "";
            PublicClass.fileType = 0;
            //默认选择全部索引选择，设置参数值，供下次刷新时使用
            selectIndex = 1;
            PublicClass.DealOperateOrder();
            //nav的Item初始化
            PublicClass.navTabIndex = 0;
            PublicClass.navList.Clear();
            this.navList.Clear();
            this.listPath.Visibility = Visibility.Visible;
            this.tbOpShow.Visibility = Visibility.Hidden;
            PublicClass.sortFlag = "Default";
            commonSortMethod("UpdateTime", false);
            CommonReload(1);
        }

        /// <summary>
        /// 路径选择文件夹单击事件
        /// </summary>
        private void NavTabLink_Folder_Click(object sender, RoutedEventArgs e)
        {
            NavTab nav = (sender as Hyperlink).DataContext as NavTab;
            // Nothing happens for the "..." tab, or when navTabIndex equals the clicked tab's
            // Index plus one.
            if (!nav.FolderName.Equals("...") && PublicClass.navTabIndex != nav.Index + 1)
            {
                operateFiles.Clear();
                navList.Clear();
                //去掉当前路径选择项后面所有的路径节点
                PublicClass.DelNavTab(nav.Index);
                // hiddenCount is not clamped here. A zero or negative value takes the else branch,
                // which shows every remaining level.
                int hiddenCount = PublicClass.navList.Count - PublicClass.navMaxItemCount;
                if (hiddenCount > 0)
                {
                    string tooltips = "";
                    for (int k = 0; k < hiddenCount; k++)
                    {
                        if (k == hiddenCount - 1)
                        {
                            tooltips += PublicClass.navList[k].FolderName;
                        }
                        else
                        {
                            tooltips += PublicClass.navList[k].FolderName + "/";
                        }
                    }
                    navList.Add(new NavTab() { FolderID = "-1", FolderName = "...", ToolTips = tooltips });

                    // Only the levels after the folded ones are listed, using the same
                    // four-character truncation as ListFolderLink_Click.
                    for (int k = hiddenCount; k < PublicClass.navList.Count; k++)
                    {
                        string navFolderName = PublicClass.navList[k].FolderName;
                        navFolderName = navFolderName.Length > 4 ? navFolderName.Substring(0, 4) + ".." : navFolderName;
                        navList.Add(new NavTab
                        {
                            FolderID = PublicClass.navList[k].FolderID,
                            FolderName = navFolderName,
                            Index = PublicClass.navList[k].Index,
                            ToolTips = PublicClass.navList[k].ToolTips
                        });
                    }
                }
                else
                {
                    for (int j = 0; j < PublicClass.navList.Count; j++)
                    {
                        string navFolderName = PublicClass.navList[j].FolderName;
                        navFolderName = navFolderName.Length > 4 ? navFolderName.Substring(0, 4) + ".." : navFolderName;
                        navList.Add(new NavTab
                        {
                            FolderID = PublicClass.navList[j].FolderID,
                            FolderName = navFolderName,
                            Index = PublicClass.navList[j].Index,
                            ToolTips = PublicClass.navList[j].ToolTips
                        });
                    }
                }
                // nav.FolderID is a real folder id here, because the "..." tab with id "-1" was
                // excluded above.
                PublicClass.folderID = nav.FolderID;
                //点击文件夹回退到层次路径中的一级时，以搜索传来的条件不变，继续获取指定文件夹下的对应文件信息
                PublicClass.sortFlag = "Default";
                commonSortMethod("UpdateTime", false);
                this.CommonReload(1);
            }
        }

        #endregion

        /// <summary>
        /// 刷新nav面包屑导航列表内容
        /// </summary>
        private void ReloadNavList()
        {
            // Rebuilds the displayed breadcrumbs from PublicClass.navList with the same fold and
            // truncation rules used by the folder link handler. With no more than navMaxItemCount
            // levels, hiddenCount is 0 and every level is shown.
            navList.Clear();
            int hiddenCount = PublicClass.navList.Count - PublicClass.navMaxItemCount;
            hiddenCount = hiddenCount > 0 ? hiddenCount : 0;
            if (hiddenCount > 0)
            {
                navList.Clear();
                string tooltips = "";
                for (int k = 0; k < hiddenCount; k++)
                {
                    if (k == hiddenCount - 1)
                    {
                        tooltips += PublicClass.navList[k].FolderName;
                    }
                    else
                    {
                        tooltips += PublicClass.navList[k].FolderName + "/";
                    }
                }
                navList.Add(new NavTab { FolderID = "-1", FolderName = "...", ToolTips = tooltips });
            }

            for (int j = hiddenCount; j < PublicClass.navList.Count; j++)
            {
                string navFolderName = PublicClass.navList[j].FolderName;
                navFolderName = navFolderName.Length > 4 ? navFolderName.Substring(0, 4) + ".." : navFolderName;
                navList.Add(new NavTab
                {
                    FolderID = PublicClass.navList[j].FolderID,
                    FolderName = navFolderName,
                    ToolTips = PublicClass.navList[j].ToolTips,
                    Index = PublicClass.navList[j].Index
                });
            }
        }

        /// <summary>
        /// 获取文件夹下文件个数
        /// </summary>
        /// <param name="dirPath">文件目录</param>
        /// <returns>返回文件数量</returns>
        private int GetDropFileCount(string dirPath)
        {
            // Counts recursively: each file adds one and each subdirectory adds one plus its own
            // contents. For example, two files and a subfolder holding three files give 2 + 1 + 3
            // = 6. The starting directory itself is not counted. Exceptions from GetFiles or
            // GetDirectories pass up to the caller.
            int num = 0;
            DirectoryInfo dir = new DirectoryInfo(dirPath);
            //文件列表的数量
            num += dir.GetFiles().Length;

            DirectoryInfo[] subDir = dir.GetDirectories();
            for (int i = 0; i < subDir.Length; i++)
            {
                num++;
                num += GetDropFileCount(subDir[i].FullName);
            }
            return num;
        }

        #region 拖拽上传
        private void MainWin_Drop(object sender, DragEventArgs e)
        {
            // Only FileDrop data is handled; anything else dropped on the window is ignored.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                // TilingItem_PreviewMouseMove sets SelfDrapFlag to "DropOut", so items dragged out
                // of the tiling view and dropped back here are skipped.
                string dropFlag = (string)e.Data.GetData("SelfDrapFlag");

                bool isFolder = false;
                //是否拖个网盘里的数据到主页面区域，如果是不进行任何操作
                if (dropFlag != "DropOut")
                {
                    int fileCount = 0;
                    // A path that is neither an existing file nor an existing directory adds
                    // nothing to the count.
                    for (int i = 0; i < files.Length; i++)
                    {
                        if (System.IO.File.Exists(files[i]))
                        {
                            fileCount++;
                        }
                        else if (System.IO.Directory.Exists(files[i]))
                        {
                            isFolder = true;
                            try
                            {
                                fileCount += GetDropFileCount(files[i]);
                            }
                            catch (UnauthorizedAccessException ex)//文件夹无权读取
                            {
                                System.Windows.MessageBox.Show(ex.Message, "温馨提示");
                                return;
                            }
                        }
                    }

                    // The limit covers the dropped entries plus those already in uploadFilesList.
                    // For example, with a limit of 100, 95 queued rows and a dropped folder of 6
                    // entries, the total of 101 exceeds it and nothing is queued.
                    if (fileCount + uploadFilesList.Count > PublicClass.uploadCount_limit)
                    {
                        mbWindow = new MessageBoxWindow();
                        mbWindow.winWidth = 460;
                        mbWindow.tipsType = 2;
                        mbWindow.tipsIconUrl = string.Format("{0}\\Images\\errorTipsIcon.png", System.Windows.Forms.Application.StartupPath);
                        mbWindow.tipsContent = string.Format("上传队列文件/文件夹最多为{0}个,当前{1}个！", PublicClass.uploadCount_limit, fileCount + uploadFilesList.Count);
                        mbWindow.InitFormContent();
                        mbWindow.Owner = this;
                        mbWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        mbWindow.ShowDialog();
                        return;
                    }

                    // InsertQueued receives the original top-level paths, not the counted entries.
                    // The UploadFile records it returns are what the list rows are built from.
                    IList<UploadFile> res = Upload.InsertQueued(files);
                    //如果有文件夹此时转跳到上传页面，文件添加结束再转跳回来
                    //转到传输列表界面
                    if (isFolder)
                    {
                        this.CommonReload(2);
                    }

                    // When InsertQueued returns no entries, the rows, counter, timer and thread
                    // below are all left untouched.
                    if (res.Count > 0)
                    {
                        // Each row starts at 0 bytes sent out of the first block's TotalSize, or
                        // out of 0 when Blocks is null. It also starts with zero progress width
                        // and a waiting state.
                        for (int i = 0; i < res.Count; i++)
                        {
                            string iconUrl = "";
                            // GetFileType maps the suffix to a category. Category 5 is split again
                            // by extension: archive types get the zip icon and all others the
                            // generic one. A category outside 1 to 5 leaves iconUrl empty.
                            switch (Upload.GetFileType(res[i].Suffix))
                            {
                                case 1: iconUrl = "/Images/doc_30.png"; break;
                                case 2: iconUrl = "/Images/video_30.png"; break;
                                case 3: iconUrl = "/Images/music_30.png"; break;
                                case 4: iconUrl = "/Images/picture_30.png"; break;
                                case 5:
                                    // ToLower makes the archive match case-insensitive, so "ZIP"
                                    // and "zip" both get the zip icon.
                                    switch (res[i].Suffix.ToLower())
                                    {
                                        case "rar":
                                        case "zip":
                                        case "7z":
                                        case "ace":
                                        case "arj":
                                        case "bz2":
                                        case "cab":
                                        case "gz":
                                        case "iso":
                                        case "jar":
                                        case "lz":
                                        case "lzh":
                                        case "tar":
                                        case "uue":
                                        case "xz":
                                        case "z":
                                        case "zipx":
                                        case "001":
                                            iconUrl = "/Images/zip_30.png"; break;
                                        default: iconUrl = "/Images/orther_30.png"; break;
                                    }
                                    break;
                            }
                            //添加界面信息
                            uploadFilesList.Add(
                                new UploadFileInfo()
                                {
                                    FileName = res[i].FileName,
                                    FileIconUrl = iconUrl,
                                    FileID = res[i].FileID,
                                    FileSize = "0B/" + PublicClass.SizeTranslate(res[i].Blocks == null ? 0 : res[i].Blocks[0].TotalSize),
                                    FilePath = res[i].FilePath,
                                    Width = "0",
                                    IconWidth = "12",
                                    State = "等待上传中...",
                                    Pid = res[i].Pid,
                                    OperateImg = "Images/btnContinue.png",
                                    OperateImgHover = "Images/btnContnue_Click.png",
                                    OperateTips = "暂停"
                                }
                                );
                        }
                        // The transfer button shows the combined upload and download count and
                        // widens as the number gains digits. A count of 7 gives width 116, 42
                        // gives 122, and 350 gives 130. A count of 1000 or more shows as 999+ at
                        // width 140.
                        Label transportText = this.GetChildObject<Label>(btnShowP, "transportText");
                        int totalTransport = this.uploadFilesList.Count + this.downFilesList.Count;
                        if (totalTransport == 0)
                        {
                            transportText.Content = "传输列表";
                            btnShowP.Width = 100;
                        }
                        if (totalTransport > 0 && totalTransport < 10)
                        {
                            transportText.Content = "传输列表(" + totalTransport + ")";
                            btnShowP.Width = 116;
                        }
                        if (totalTransport >= 10 && totalTransport < 100)
                        {
                            transportText.Content = "传输列表(" + totalTransport + ")";
                            btnShowP.Width = 122;
                        }
                        if (totalTransport >= 100 && totalTransport < 1000)
                        {
                            transportText.Content = "传输列表(" + totalTransport + ")";
                            btnShowP.Width = 130;
                        }
                        if (totalTransport >= 1000)
                        {
                            transportText.Content = "传输列表(999+)";
                            btnShowP.Width = 140;
                        }
                        //界面显示没有时会自动显示处理
                        this.lvUploadFiles.Visibility = Visibility.Visible;
                        this.bdUploadHead.Visibility = Visibility.Visible;
                        // The file selection and select-all box are reset. The upload-all button
                        // is put in its running state, with Tag "1" and the pause-all text.
                        operateFiles.Clear();
                        this.btnAllSelect.Style = this.FindResource("checkbox_uncheck") as Style;
                        this.btnAllSelect.Tag = "0";
                        TextBlock stateText = this.GetChildObject<TextBlock>(btnAllOperate_Upload, "tb");
                        btnAllOperate_Upload.Tag = "1";
                        stateText.Text = "全部暂停";
                        // The progress timer starts and isCutDown is cleared on every accepted
                        // drop. A new upload thread in uploadMode 2 is created only while
                        // uploadState is "QUEUE"; otherwise no thread is started here.
                        uploadTimer.Start();
                        Upload.isCutDown = false;
                        if (Upload.uploadState == "QUEUE")
                        {
                            Upload.uploadMode = 2;
                            Upload.threadUpload = new Thread(new ParameterizedThreadStart(Upload.UploadMain));
                            Upload.threadUpload.Start("");
                        }
                    }
                }
            }
        }


        #endregion

        #region 文件列表拖拽效果
        private bool IsOriginalSourceDragGrip(MouseButtonEventArgs e)
        {
            // Compares the current position with startPoint and returns true when either offset is
            // exactly zero. TilingItem_PreviewMouseLeftButtonDown sets startPoint from the same
            // event just before calling this, so both offsets are zero there and the result is
            // true.
            Point currentPosition = e.GetPosition(null);
            Vector diff = startPoint - currentPosition;
            if (Math.Abs(diff.X) == 0 || Math.Abs(diff.Y) == 0)
            {
                return true;
            }
            return false;
        }
        private bool IsSourceItemSelected(FileInfo _file)
        {
            // Matches by FileID, so any selected FileInfo with the same id counts, even a
            // different object.
            for (int i = 0; i < this.filesTilingView.SelectedItems.Count; i++)
            {
                FileInfo selected = filesTilingView.SelectedItems[i] as FileInfo;
                if (_file.FileID== selected.FileID)
                {
                    return true;
                }
            }
            return false;
        }
        private void TilingItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListViewItem selItem = (ListViewItem)sender;
            FileInfo fileItem = selItem.Content as FileInfo;
            startPoint = e.GetPosition(null);

            // Ctrl+click on an already selected item deselects it. Handling the event stops the
            // default click handling from selecting it again.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
              && IsSourceItemSelected(fileItem))
            {
                selItem.IsSelected = false;
                e.Handled = true;
                return;
            }
            // A single press on a selected item is swallowed so a multi-selection survives and can
            // be dragged. Double clicks pass through.
            if (e.ClickCount != 2 && IsOriginalSourceDragGrip(e) && IsSourceItemSelected(fileItem))
            {
                e.Handled = true;
            }
        }

        private void TilingItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only when at least one tiling item is selected and the left button is
            // held.
            if (this.filesTilingView.SelectedItems.Count == 0)
            {
                return;
            }
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                //示例路径:c:\abc\qq.txt
                string[] filesPath = new string[this.filesTilingView.SelectedItems.Count];
                // The FileDrop payload holds each selected item's FileName rather than a local
                // path. Entries that fail the cast stay null.
                for (int i = 0; i < this.filesTilingView.SelectedItems.Count; i++)
                {
                    try
                    {
                        FileInfo selFile = filesTilingView.SelectedItems[i] as FileInfo;
                        filesPath[i] = selFile.FileName;
                    }
                    catch
                    { }
                }

                DataObject dragData = new DataObject(DataFormats.FileDrop, filesPath);
                // The "DropOut" flag lets MainWin_Drop recognise this drag and ignore it if it
                // lands back on the window.
                dragData.SetData("SelfDrapFlag", "DropOut");

                // DoDragDrop blocks until the drag ends and offers the target either Move or Copy.
                DragDrop.DoDragDrop(this.filesTilingView, dragData, DragDropEffects.Move | DragDropEffects.Copy);
            }
        }


        #endregion
    }
}
