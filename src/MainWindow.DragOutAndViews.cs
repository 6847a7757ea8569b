/*
 * Turns a drag of selected cloud files that ends outside the window into local download tasks, and
 * also drives the category tabs, the view-mode switch and back-navigation of the file browser.
 * When the drop point lies outside the window, each selected folder is expanded through
 * LoopDownFiles. LoopDownFiles asks the server for everything under the folder and rebuilds the
 * folder tree on disk. Each file then gets a free local name, is stored with
 * Download.InsertFileInfo and is appended to downFilesList, and a download thread is started if
 * Download reports idle. The tab handlers share selectIndex, PublicClass.getMode, folderID and the
 * breadcrumb lists, and finish through CommonReload, which records a step in PublicClass.opTrack
 * that RevertOperate later replays. Visual-tree helpers find named buttons inside list rows, and
 * ToLocalName turns server names into single-level file names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PersonDiskApp
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 事件
        /// <summary>
        /// 描    述：拖拽开始事件
        /// 创建时间：2016-05-24
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TilingItem_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // QueryContinueDrag is raised repeatedly while the drag is in progress, and pressing
            // Escape cancels it without queuing anything.
            if (e.EscapePressed)
            {
                e.Action = DragAction.Cancel;
                return;
            }
            // No mouse button or modifier key held means the button was released, so the drop is
            // handled here; while any key state remains, control falls through to Continue at the
            // end.
            if (e.KeyStates == DragDropKeyStates.None) // 拖拽完成
            {
                e.Action = DragAction.Drop;
                // The cursor is read from WinForms in screen device pixels, because the drop point
                // can lie anywhere on the screen.
                System.Drawing.Point p = new System.Drawing.Point()
                {
                    X = System.Windows.Forms.Control.MousePosition.X,
                    Y = System.Windows.Forms.Control.MousePosition.Y
                };
                // The window rectangle is built from Left, Top, Width and Height, which are in
                // device-independent units, so the cursor must be converted before it is compared.
                Point wTopLeft = new Point(this.Left, this.Top);
                Point wBottomRight = new Point(this.Left + this.Width, this.Top + this.Height);
                // TransformFromDevice converts device pixels into device-independent units; on a
                // 150% display a cursor at (300,150) becomes (200,100), which is then tested
                // against the window rectangle.
                Point wp = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(new Point(p.X, p.Y));
                // 判断落点是否在程序外部
                bool isOutside = !(wp.X >= wTopLeft.X && wp.X <= wBottomRight.X && wp.Y >= wTopLeft.Y && wp.Y <= wBottomRight.Y);
                // A drop back inside the window rectangle ends the drag here and does nothing
                // else.
                if (isOutside)
                {
                    // The raw device-pixel point, not the converted one, is used to look up the
                    // drop folder, and an empty result falls back to the user's desktop folder.
                    string dropUrl = Win32.GetDropUrl(p);
                    dropUrl = (dropUrl == "") ? Environment.GetFolderPath(Environment.SpecialFolder.Desktop) : dropUrl;
                    IList<DropFileInfo> downFiles = new List<DropFileInfo>();
                    // When nothing is selected no tasks are built, but the selection reset, the
                    // counter label and the thread check below still run.
                    if (this.filesTilingView.SelectedItems.Count > 0)
                    {
                        // 遍历选择的数据
                        for (int i = 0; i < this.filesTilingView.SelectedItems.Count; i++)
                        {
                            // Each selected item is cast to FileInfo; FileType 0 marks a folder,
                            // and any other value is a single file that downloads straight into
                            // the drop folder.
                            FileInfo file = this.filesTilingView.SelectedItems[i] as FileInfo;
                            if (file.FileType != 0)
                            {
                                downFiles.Add(new DropFileInfo()
                                {
                                    FileID = file.FileID,
                                    FilePath = file.FilePath,
                                    FileName = file.FileName,
                                    FileSize = file.FileSize,
                                    FileType = file.FileType,
                                    DownPath = dropUrl
                                });
                            }
                            else
                            {
                                // For a folder, LoopDownFiles creates its local directory tree
                                // under dropUrl and returns every contained file, with DownPath
                                // already set to the directory that file belongs in.
                                IList<DropFileInfo> folders = new List<DropFileInfo>();
                                this.LoopDownFiles(file.FileID, dropUrl, out folders);
                                for (int j = 0; j < folders.Count; j++)
                                {
                                    // Entries taken from a folder get the user ID and a slash
                                    // prepended to their server path, while directly selected
                                    // files keep FilePath unchanged.
                                    downFiles.Add(new DropFileInfo()
                                    {
                                        FileID = folders[j].FileID,
                                        FilePath = PublicClass.userInfo.UserID + "/" + folders[j].FilePath,
                                        FileName = folders[j].FileName,
                                        FileSize = folders[j].FileSize,
                                        FileType = folders[j].FileType,
                                        DownPath = folders[j].DownPath
                                    });
                                }
                            }
                        }
                        // 处理要加入队列的任务
                        for (int i = 0; i < downFiles.Count; i++)
                        {
                            // The server name is sanitized first, so the local path built next
                            // stays a single file directly inside DownPath.
                            string fileName = ToLocalName(downFiles[i].FileName);	// 重命名后文件名
                            string localPath = string.Format("{0}\\{1}", downFiles[i].DownPath, fileName);
                            // The split uses the last dot, so 'a.tar.gz' gives base 'a.tar' and
                            // suffix 'gz'; a name without a dot has an empty suffix, and numbering
                            // then adds no dot back.
                            int dotIndex = fileName.LastIndexOf(".");
                            string baseName = dotIndex >= 0 ? fileName.Substring(0, dotIndex) : fileName;
                            string suffix = dotIndex >= 0 ? fileName.Substring(dotIndex + 1) : "";

                            // A name counts as taken when either the finished file or its '.part'
                            // form exists, so an unfinished download also blocks the name.
                            if (System.IO.File.Exists(localPath) || System.IO.File.Exists(localPath + ".part"))
                            {
                                int number = 1;
                                while (true)
                                {
                                    // Numbers are tried from 1 upward: 'report.pdf' becomes
                                    // 'report(1).pdf', then 'report(2).pdf', until both that name
                                    // and its '.part' form are free.
                                    fileName = dotIndex >= 0 ? string.Format("{0}({1}).{2}", baseName, number, suffix) : string.Format("{0}({1})", baseName, number);
                                    string renameLocalPath = string.Format("{0}\\{1}", downFiles[i].DownPath, fileName);
                                    string renameLocalTempPath = string.Format("{0}\\{1}.part", downFiles[i].DownPath, fileName);
                                    if (!System.IO.File.Exists(renameLocalPath) && !System.IO.File.Exists(renameLocalTempPath)) // 名称无重复则结束
                                    {
                                        break;
                                    }
                                    number++;
                                }
                            }

                            // The task is stored under the possibly renumbered name, and that same
                            // name is what the transfer list shows below.
                            Download.InsertFileInfo(downFiles[i].DownPath, downFiles[i].FileID, downFiles[i].FilePath, fileName, downFiles[i].FileSize, downFiles[i].FileType);

                            // 图片获取
                            string iconUrl = "";
                            // FileType picks the transfer-list icon: 1 document, 2 video, 3 music,
                            // 4 picture, 5 by extension; any other value leaves iconUrl empty.
                            switch (downFiles[i].FileType)
                            {
                                case 1:
                                    iconUrl = "/Images/doc_30.png";
                                    break;
                                case 2:
                                    iconUrl = "/Images/video_30.png";
                                    break;
                                case 3:
                                    iconUrl = "/Images/music_30.png";
                                    break;
                                case 4:
                                    iconUrl = "/Images/picture_30.png";
                                    break;
                                case 5:
                                    string ziyouIconUrl = "/Images/zip_30.png";		// 自由类型图标地址
                                    // For type 5 the extension from the split above is compared in
                                    // lower case, so 'BACKUP.RAR' gets the archive icon and
                                    // unknown or empty extensions get the generic one.
                                    string ziyouType = suffix.ToLower();	// 自由类型
                                    switch (ziyouType)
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
                                            iconUrl = ziyouIconUrl;
                                            break;
                                        default:
                                            iconUrl = "/Images/orther_30.png";
                                            break;
                                    }
                                    break;
                            }

                            // 添加到传输列表
                            this.downFilesList.Add(new DownFileInfo()
                            {
                                FileID = downFiles[i].FileID,
                                FileName = fileName,
                                FileIconUrl = iconUrl,
                                FileSize = "0B/" + PublicClass.SizeTranslate(downFiles[i].FileSize),
                                State = "等待下载中...",
                                Width = "0",
                                IconWidth = "12",
                                DirPath = downFiles[i].DownPath,
                                OperateImg = "Images/btnContinue.png",
                                OperateImgHover = "Images/btnContnue_Click.png",
                                OperateTips = "暂停"
                            });

                        }
                    }
                    // After an outside drop the shared selection is cleared and the select-all box
                    // returns to its unchecked style with Tag "0", the value paired with that
                    // style throughout this class.
                    MainWindow.operateFiles.Clear();
                    this.btnAllSelect.Style = this.FindResource("checkbox_uncheck") as Style;
                    this.btnAllSelect.Tag = "0";

                    // The transfer button shows the combined upload and download count and widens
                    // with its digits: 0 shows no count at width 100, 7 gives width 116, 42 gives
                    // 122, 350 gives 130, and 1000 or more shows '999+' at width 140.
                    Label label = this.GetChildObject<Label>(this.btnShowP, "transportText");
                    int num = this.uploadFilesList.Count + this.downFilesList.Count;
                    if (num == 0)
                    {
                        label.Content = "传输列表";
                        btnShowP.Width = 100;
                    }
                    if (num > 0 && num < 10)
                    {
                        label.Content = "传输列表(" + num + ")";
                        btnShowP.Width = 116;
                    }
                    if (num >= 10 && num < 100)
                    {
                        label.Content = "传输列表(" + num + ")";
                        btnShowP.Width = 122;
                    }
                    if (num >= 100 && num < 1000)
                    {
                        label.Content = "传输列表(" + num + ")";
                        btnShowP.Width = 130;
                    }
                    if (num >= 1000)
                    {
                        label.Content = "传输列表(999+)";
                        btnShowP.Width = 140;
                    }
                    // The download list and its header are made visible, and evTransport is set to
                    // 3.
                    this.lvDownFiles.Visibility = Visibility.Visible;
                    this.bdDownHead.Visibility = Visibility.Visible;
                    this.evTransport = 3;
                    // A new download thread in mode 2 is started only when Download.downloadState
                    // is "IDLE"; in any other state no thread is started here.
                    if(Download.downloadState == "IDLE" ){
                        Download.downMode = 2;
                        Download.threadDownload = new Thread(new ParameterizedThreadStart(Download.DownloadMain));
                        Download.threadDownload.Start("");
                    }
                    return;
                }
                return;
            }
            // While any button or key is still held, the drag simply continues.
            e.Action = DragAction.Continue;
        }

        /// <summary>
        /// 描    述：获取当前目录下文件
        /// 创建时间：2016-05-24
        /// 传    参：fileID：当前目录
        /// </summary>
        public void LoopDownFiles(string fileID, string localPath, out IList<DropFileInfo> downFiles)
        {
            // The out list is created first, so callers get an empty list rather than null when
            // the server returns nothing.
            downFiles = new List<DropFileInfo>();
            // One request covers the whole folder: the result is a flat list of files and folders,
            // including the requested folder itself, and the hierarchy is rebuilt below from each
            // item's PID.
            string strRequest = "method=GetAllFilesByFolderIDForCS&token=" + PublicClass.userInfo.Token + "&params=" + fileID;
            IList<MainResInfo> resList = new List<MainResInfo>();
            resList = DataHandle.CommonRequest<MainResInfo>(strRequest);
            // Any missing or empty response leaves downFiles empty and creates no directories.
            if (resList == null || resList.Count == 0 || resList[0].Data == null || resList[0].Data.Length == 0)
            {
                return;
            }
            IList<FileInfo> files = new List<FileInfo>();
            // 处理主资源信息
            for (int i = 0; i < resList[0].Data.Length; i++)
            {
                // Files are collected with their decoded name and parent ID; DownPath stays empty
                // until the local path of their parent folder is known.
                if (resList[0].Data[i].FileType != 0)	// 不是文件夹、拼接主资源列表下载信息
                {
                    downFiles.Add(new DropFileInfo()
                    {
                        FileID = resList[0].Data[i].FileID,
                        FilePath = resList[0].Data[i].FilePath,
                        FileName = Uri.UnescapeDataString(resList[0].Data[i].FileName),
                        FileSize = resList[0].Data[i].FileSize,
                        FileType = resList[0].Data[i].FileType,
                        PID = resList[0].Data[i].PID,
                        DownPath = ""
                    });
                    continue;
                }

                //-------------文件夹，处理文件夹路径（递归创建本地文件夹）
                // 解码名称
                resList[0].Data[i].FileName = ToLocalName(Uri.UnescapeDataString(resList[0].Data[i].FileName));
                // 获取并创建当前文件夹
                if (resList[0].Data[i].FileID.Equals(fileID))
                {
                    // Folder names have just been decoded and sanitized; only the requested folder
                    // is created directly under localPath, and its subfolders wait for the loop
                    // below because their parent paths are not known yet.
                    string currentDir = "";
                    int number = 1;	// 已存在文件夹累加器

                    // A trailing backslash is added once, so the join works whether or not
                    // localPath already ends with one.
                    if (!localPath.EndsWith("\\"))
                    {
                        localPath = localPath + "\\";
                    }
                    currentDir = localPath + resList[0].Data[i].FileName;
                    while (true)
                    {
                        // An existing directory is never reused: if 'Photos' exists, 'Photos(1)'
                        // is tried, then 'Photos(2)', and the first free name is created.
                        if (Directory.Exists(currentDir))
                        {
                            currentDir = String.Concat(localPath, resList[0].Data[i].FileName, "(", number, ")");
                        }
                        else
                        {
                            Directory.CreateDirectory(currentDir);
                            break;
                        }
                        number++;
                    }
                    // FilePath now holds the local directory; the loop below treats an empty
                    // FilePath as a folder still to be created.
                    resList[0].Data[i].FilePath = currentDir;
                }
                // Every folder, whether created yet or not, goes into files, which then serves as
                // the folder table for the passes below.
                files.Add(resList[0].Data[i]);
            }

            // 处理文件夹信息
            int flag = 1;	// 文件夹任务创建操作标识,循环结束标识
            // Each pass creates the folders whose parent already has a directory, so deeper levels
            // appear in later passes; flag starts at 1 for the requested folder and grows with
            // each folder created until it equals the folder count.
            do
            {
                for (int i = 0; i < files.Count; i++)
                {
                    // number restarts at 1 for every folder, so the renaming suffixes are counted
                    // per folder.
                    int number = 1;	// 已存在文件夹累加器
                    if (files[i].FilePath == "")	// 如果没有创建本地文件夹
                    {
                        string pFilePath = "";
                        for (int j = 0; j < files.Count; j++)
                        {
                            // A parent that is found but not created yet stops the search and
                            // leaves this folder for a later pass.
                            if (files[i].PID == files[j].FileID && files[j].FilePath == "")	// 父文件夹未创建
                            {
                                break;
                            }
                            if (files[i].PID == files[j].FileID && files[j].FilePath != "") // 父文件夹已创建
                            {
                                // The child path is the parent's local directory plus the
                                // sanitized name, for example 'D:\Down\Photos(1)\2015'.
                                pFilePath = files[j].FilePath + "\\" + files[i].FileName;	// 生成子文件夹路径
                                break;
                            }
                        }

                        if (pFilePath != "")	// 创建本地文件夹
                        {
                            while (true)
                            {
                                if (Directory.Exists(pFilePath))
                                {
                                    // Renumbering keeps the parent directory of the candidate, so
                                    // an existing 'D:\Down\Photos\Trip' leads to
                                    // 'D:\Down\Photos\Trip(1)', then 'Trip(2)'.
                                    pFilePath = String.Concat(Path.GetDirectoryName(pFilePath), "\\", files[i].FileName, "(", number, ")");
                                }
                                else
                                {
                                    Directory.CreateDirectory(pFilePath);
                                    files[i].FilePath = pFilePath;
                                    flag++;
                                    break;
                                }
                                number++;
                            }
                        }
                    }
                }
            } while (flag != files.Count);
            // 将文件夹信息赋值到文件下载列表
            for (int i = 0; i < files.Count; i++)
            {
                // Each file's DownPath becomes the local directory of the folder whose FileID
                // equals its PID; a file whose parent is not in the folder table keeps an empty
                // DownPath.
                for (int j = 0; j < downFiles.Count; j++)
                {
                    if (files[i].FileID == downFiles[j].PID)	// 找到父文件夹对应的文件
                    {
                        downFiles[j].DownPath = files[i].FilePath;
                    }
                }
            }
        }
        /// <summary>
        /// 描    述：清空选择项
        /// 创建时间：2016-05-19
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void filesTilingView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the tiled view clears both the shared operation selection and the view's
            // own selection, so the two stay in step.
            MainWindow.operateFiles.Clear();
            this.filesTilingView.UnselectAll();
        }
        /// <summary>
        /// 描    述：全部文件事件
        /// 创建时间：2016-05-06
        /// 传    参：sender：调用者；e：参数
        /// </summary>
        public void btnAll_Click(object sender, EventArgs e)
        {
            // Clicking the tab that is already active does nothing, so the current folder and page
            // survive a repeated click.
            if (this.selectIndex != 1)
            {
                // The old tab's style is reset while selectIndex still holds the old value, which
                // is why ClearSelectedActive runs before selectIndex is assigned.
                MainWindow.operateFiles.Clear();
                // 更改导航栏状态
                this.ClearSelectedActive();
                this.btnAll.Style = this.FindResource("FirstLevel_Selected") as Style;
                // 初始化参数
                PublicClass.getMode = 1;
                // The All tab starts at the root with an empty folder ID and also resets
                // PublicClass.fileType to 0; the category tabs leave fileType unchanged.
                PublicClass.folderID = "";
                PublicClass.fileType = 0;
                this.selectIndex = 1;
                PublicClass.DealOperateOrder();
                // 初始化导航
                PublicClass.navTabIndex = 0;
                // Breadcrumbs are reset in both the shared list and the displayed list; the All
                // tab shows the breadcrumb bar, while the category tabs hide it and show a title
                // text instead.
                PublicClass.navList.Clear();
                this.navList.Clear();
                this.listPath.Visibility = Visibility.Visible;
                this.tbOpShow.Visibility = Visibility.Collapsed;

                // Sorting is reset to UpdateTime, descending by the false argument, before the
                // reload, and CommonReload(1) records the switch as a new step in the operation
                // track.
                PublicClass.sortFlag = "Dafault";
                this.commonSortMethod("UpdateTime",false);
                this.CommonReload(1);
            }
        }
        /// <summary>
        /// 描    述：图片文件事件
        /// 创建时间：2016-05-06
        /// 传    参：sender：调用者；e：参数
        /// </summary>
        public void btnPic_Click(object sender, EventArgs e)
        {
            // Follows the same sequence as the All tab; selectIndex 2 is translated to file type 4
            // in CommonReload.
            if (this.selectIndex != 2)
            {
                MainWindow.operateFiles.Clear();
                // 更改导航栏状态
                this.ClearSelectedActive();
                this.btnPic.Style = this.FindResource("PicTab_Selected") as Style;
                // 初始化参数
                PublicClass.getMode = 1;
                PublicClass.folderID = "";
                this.selectIndex = 2;
                PublicClass.DealOperateOrder();
                // 初始化导航
                PublicClass.navTabIndex = 0;
                PublicClass.navList.Clear();
                this.navList.Clear();
                this.listPath.Visibility = Visibility.Collapsed;
                this.tbOpShow.Visibility = Visibility.Visible;
                this.tbOpShow.Text = "图片";

                PublicClass.sortFlag = "Dafault";
                this.commonSortMethod("UpdateTime",false);
                this.CommonReload(1);
            }
        }
        /// <summary>
        /// 描    述：文档文件事件
        /// 创建时间：2016-05-06
        /// 传    参：sender：调用者；e：参数
        /// </summary>
        public void btnDoc_Click(object sender, EventArgs e)
        {
            // selectIndex 3 is translated to file type 1 in CommonReload.
            if (this.selectIndex != 3)
            {
                MainWindow.operateFiles.Clear();
                // 更改导航栏状态
                this.ClearSelectedActive();
                this.btnDoc.Style = this.FindResource("DocTab_Selected") as Style;
                // 初始化参数
                PublicClass.getMode = 1;
                PublicClass.folderID = "";
                this.selectIndex = 3;
                PublicClass.DealOperateOrder();
                // 初始化导航
                PublicClass.navTabIndex = 0;
                PublicClass.navList.Clear();
                this.navList.Clear();
                this.listPath.Visibility = Visibility.Collapsed;
                this.tbOpShow.Visibility = Visibility.Visible;
                this.tbOpShow.Text = "文档";

                PublicClass.sortFlag = "Dafault";
                this.commonSortMethod("UpdateTime",false);
                this.CommonReload(1);
            }
        }
        /// <summary>
        /// 描    述：视频文件事件
        /// 创建时间：2016-05-06
        /// 传    参：sender：调用者；e：参数
        /// </summary>
        public void btnVedio_Click(object sender, EventArgs e)
        {
            // selectIndex 4 is translated to file type 2 in CommonReload.
            if (this.selectIndex != 4)
            {
                MainWindow.operateFiles.Clear();
                // 更改导航栏状态
                this.ClearSelectedActive();
                this.btnVedio.Style = this.FindResource("VedioTab_Selected") as Style;
                // 初始化参数
                PublicClass.getMode = 1;
                PublicClass.folderID = "";
                this.selectIndex = 4;
                PublicClass.DealOperateOrder();
                // 初始化导航
                PublicClass.navTabIndex = 0;
                PublicClass.navList.Clear();
                this.navList.Clear();
                this.listPath.Visibility = Visibility.Collapsed;
                this.tbOpShow.Visibility = Visibility.Visible;
                this.tbOpShow.Text = "视频";
                PublicClass.sortFlag = "Dafault";
                this.commonSortMethod("UpdateTime",false);
                this.CommonReload(1);
            }
        }
        /// <summary>
        /// 描    述：音频文件事件
        /// 创建时间：2016-05-06
        /// 传    参：sender：调用者；e：参数
        /// </summary>
        public void btnAudio_Click(object sender, EventArgs e)
        {
            // selectIndex 5 is translated to file type 3 in CommonReload.
            if (this.selectIndex != 5)
            {
                MainWindow.operateFiles.Clear();
                // 更改导航栏状态
                this.ClearSelectedActive();
                this.btnAudio.Style = this.FindResource("AudioTab_Selected") as Style;
                // 初始化参数
                PublicClass.getMode = 1;
                PublicClass.folderID = "";
                this.selectIndex = 5;
                PublicClass.DealOperateOrder();
                // 初始化导航
                PublicClass.navTabIndex = 0;
                PublicClass.navList.Clear();
                this.navList.Clear();
                this.listPath.Visibility = Visibility.Collapsed;
                this.tbOpShow.Visibility = Visibility.Visible;
                this.tbOpShow.Text = "音频";
                PublicClass.sortFlag = "Dafault";
                this.commonSortMethod("UpdateTime",false);
                this.CommonReload(1);
            }
        }
        /// <summary>
        /// 描    述：其它文件事件
        /// 创建时间：2016-05-06
        /// 传    参：sender：调用者；e：参数
        /// </summary>
        public void btnEtc_Click(object sender, EventArgs e)
        {
            // selectIndex 6 is translated to file type 5 in CommonReload, the type whose transfer
            // icon depends on the extension.
            if (this.selectIndex != 6)
            {
                MainWindow.operateFiles.Clear();
                // 更改导航栏状态
                this.ClearSelectedActive();
                this.btnEtc.Style = this.FindResource("EtcTab_Selected") as Style;
                // 初始化参数
                PublicClass.getMode = 1;
                PublicClass.folderID = "";
                this.selectIndex = 6;
                PublicClass.DealOperateOrder();
                // 初始化导航
                PublicClass.navTabIndex = 0;
                PublicClass.navList.Clear();
                this.navList.Clear();
                this.listPath.Visibility = Visibility.Collapsed;
                this.tbOpShow.Visibility = Visibility.Visible;
                this.tbOpShow.Text = "其它";
                PublicClass.sortFlag = "Dafault";
                this.commonSortMethod("UpdateTime",false);
                this.CommonReload(1);
            }
        }
        /// <summary>
        /// 描    述：切换选项卡清空选中状态
        /// 创建时间：2016-05-06
        /// </summary>
        public void ClearSelectedActive()
        { //编写全部/图片/文档/视频/音频/其它按钮状态
            // Only the button for the current selectIndex is reset to its unselected style, so
            // this must run before selectIndex changes; a value outside 1 to 6 leaves every button
            // as it is.
            switch (this.selectIndex)
            {
                case 1:
                    this.btnAll.Style = this.FindResource("FirstLevel") as Style;
                    break;
                case 2:
                    this.btnPic.Style = this.FindResource("PicTab") as Style;
                    break;
                case 3:
                    this.btnDoc.Style = this.FindResource("DocTab") as Style;
                    break;
                case 4:
                    this.btnVedio.Style = this.FindResource("VedioTab") as Style;
                    break;
                case 5:
                    this.btnAudio.Style = this.FindResource("AudioTab") as Style;
                    break;
                case 6:
                    this.btnEtc.Style = this.FindResource("EtcTab") as Style;
                    break;
            }
        }
        /// <summary>
        /// 描    述：通用刷新界面事件
        /// 创建时间：2016-05-06
        /// 传    参：flag：1、点击选项卡进行操作；2、文件夹逆序操作；3、搜索刷新界面，不清空搜索框
        /// </summary>
        public void CommonReload(int flag)
        {
            // Flag 3 keeps the text in the search box; flags 1 and 2 clear it.
            if (flag != 3)
            {
                // 清除搜索框信息
                this.tbSearch.Text = "";
            }

            // 改变全选按钮至未选中状态
            this.btnAllSelect.Style = this.FindResource("checkbox_uncheck") as Style;
            this.btnAllSelect.Tag = "0";
            // All Files lists the current folder, while a category lists one file type across all
            // folders with an empty folder ID.
            if (this.selectIndex == 1)	// 全部文件
            {
                if (flag == 1)
                {
                    // Only flag 1 records history: step is advanced, and a new list holding the
                    // current breadcrumbs is stored along with the folder, page and view mode, so
                    // later clearing of PublicClass.navList does not empty the saved entry.
                    PublicClass.step++;
                    IList<NavTab> nav = new List<NavTab>();
                    for (int i = 0; i < PublicClass.navList.Count; i++)
                    {
                        nav.Add(PublicClass.navList[i]);
                    }
                    PublicClass.AddOperateTrack(PublicClass.step, 1, PublicClass.folderID, -1, "", PublicClass.pageIndex, this.showMode, nav);
                }
                this.InitFileList(1, PublicClass.folderID, 0);
            }
            else	// 非全部文件
            {
                // selectIndex is translated to the server file type: 2 to 4, 3 to 1, 4 to 2, 5 to
                // 3 and 6 to 5; any other value keeps num at 1.
                int num = 1;
                switch (this.selectIndex)
                {
                    case 2:
                        num = 4;
                        break;
                    case 3:
                        num = 1;
                        break;
                    case 4:
                        num = 2;
                        break;
                    case 5:
                        num = 3;
                        break;
                    case 6:
                        num = 5;
                        break;
                }
                if (flag == 1)
                {
                    PublicClass.step++;
                    IList<NavTab> nav = new List<NavTab>();
                    for (int i = 0; i < PublicClass.navList.Count; i++)
                    {
                        nav.Add(PublicClass.navList[i]);
                    }
                    // A category step is recorded as type 2 with no folder and the translated file
                    // type in num.
                    PublicClass.AddOperateTrack(PublicClass.step + 1, 2, "", num, "", PublicClass.pageIndex, this.showMode, nav);
                }
                this.InitFileList(2, "", num);
            }
        }
        /// <summary>
        /// 描    述：通用撤销文件夹逆序事件
        /// 创建时间：2016-05-06
        /// </summary>
        public void RevertOperate()
        {
            // The entry at step minus 1 is restored, so step must be at least 1; the folder, page
            // and view mode are taken from that entry.
            OperateTrack ot = PublicClass.opTrack[PublicClass.step - 1];
            PublicClass.folderID = ot.FolderID;
            PublicClass.pageIndex = ot.PageIndex;
            // The mode buttons are swapped only when the mode changes; in mode 1 the tiling button
            // is shown, matching btnListType_Click, which sets showMode to 1.
            if (this.showMode != ot.Mode)
            {
                if (ot.Mode == 1)
                {
                    this.btnTilingType.Visibility = Visibility.Visible;
                    this.btnListType.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.btnListType.Visibility = Visibility.Visible;
                    this.btnTilingType.Visibility = Visibility.Collapsed;
                }
            }
            this.showMode = ot.Mode;
            // The previous tab's style is cleared using the old selectIndex before the restored
            // tab is highlighted below.
            this.ClearSelectedActive();
            // Type 1 restores a folder under All Files, together with its breadcrumb trail.
            if (ot.Type == 1)	//全部文件
            {
                this.navList.Clear();
                PublicClass.navList.Clear();
                if (ot.NavList != null && ot.NavList.Count != 0)
                {
                    for (int i = 0; i < ot.NavList.Count; i++)
                    {
                        PublicClass.navList.Add(ot.NavList[i]);
                    }
                    // navTabIndex resumes one past the Index of the last restored breadcrumb.
                    PublicClass.navTabIndex = ot.NavList[ot.NavList.Count - 1].Index + 1;
                    // At most four breadcrumbs are shown: with six, the first two fold into a
                    // '...' entry with FolderID "-1" whose tooltip joins their names with '/',
                    // such as 'A/B', and the last four follow it.
                    int hiddenCount = PublicClass.navList.Count - 4;
                    if (hiddenCount > 0)	// 大于4进入导航
                    {
                        string tooltips = "";
                        for (int i = 0; i < hiddenCount; i++)
                        {
                            if (i == (hiddenCount - 1))
                            {
                                tooltips += PublicClass.navList[i].FolderName;
                            }
                            else
                            {
                                tooltips = tooltips + PublicClass.navList[i].FolderName + "/";
                            }
                        }
                        this.navList.Add(new NavTab { FolderID = "-1", FolderName = "...", ToolTips = tooltips });

                        for (int i = hiddenCount; i < PublicClass.navList.Count; i++)
                        {
                            string navFolderName = PublicClass.navList[i].FolderName;
                            // Shown names are cut to four characters plus '..', so 'Documents'
                            // appears as 'Docu..', while PublicClass.navList keeps the full names.
                            navFolderName = navFolderName.Length > 4 ? navFolderName.Substring(0, 4) + ".." : navFolderName;
                            this.navList.Add(new NavTab
                            {
                                FolderID = PublicClass.navList[i].FolderID,
                                FolderName = navFolderName,
                                ToolTips = PublicClass.navList[i].ToolTips,
                                Index = PublicClass.navList[i].Index
                            });
                        }
                    }
                    else
                    {
                        for (int i = 0; i < PublicClass.navList.Count; i++)
                        {
                            string navFolderName = PublicClass.navList[i].FolderName;
                            navFolderName = navFolderName.Length > 4 ? navFolderName.Substring(0, 4) + ".." : navFolderName;
                            this.navList.Add(new NavTab
                            {
                                FolderID = PublicClass.navList[i].FolderID,
                                FolderName = navFolderName,
                                Index = PublicClass.navList[i].Index,
                                ToolTips = PublicClass.navList[i].ToolTips
                            });
                        }
                    }
                }
                else
                {
                    // With no saved breadcrumbs, the shared list is replaced by a new empty list
                    // and numbering restarts at 0.
                    PublicClass.navList = new List<NavTab>();
                    PublicClass.navTabIndex = 0;
                }
                this.selectIndex = 1;
                PublicClass.getMode = 1;
                this.btnAll.Style = this.FindResource("FirstLevel_Selected") as Style;
                this.listPath.Visibility = Visibility.Visible;
                this.tbOpShow.Visibility = Visibility.Collapsed;
                // CommonReload(2) reloads the view without adding another track entry.
                this.CommonReload(2);
            }
            else if (ot.Type == 2)	// 分类文件
            {
                string title = "";
                // The stored file type maps back to tabs by reversing CommonReload's table: 1 to
                // 3, 2 to 4, 3 to 5, 4 to 2 and 5 to 6.
                switch (ot.FileType)
                {
                    case 1:
                        this.selectIndex = 3;
                        this.btnDoc.Style = this.FindResource("DocTab_Selected") as Style;
                        title = "文档";
                        break;
                    case 2:
                        this.selectIndex = 4;
                        this.btnVedio.Style = this.FindResource("VedioTab_Selected") as Style;
                        title = "视频";
                        break;
                    case 3:
                        this.selectIndex = 5;
                        this.btnAudio.Style = this.FindResource("AudioTab_Selected") as Style;
                        title = "音频";
                        break;
                    case 4:
                        this.selectIndex = 2;
                        this.btnPic.Style = this.FindResource("PicTab_Selected") as Style;
                        title = "图片";
                        break;
                    case 5:
                        this.selectIndex = 6;
                        this.btnEtc.Style = this.FindResource("EtcTab_Selected") as Style;
                        title = "其它";
                        break;
                }
                this.listPath.Visibility = Visibility.Collapsed;
                this.tbOpShow.Visibility = Visibility.Visible;
                this.tbOpShow.Text = title;
                PublicClass.getMode = 1;
                this.CommonReload(2);
            }
            else if (ot.Type == 3)	// 搜索文件
            {
                this.listPath.Visibility = Visibility.Collapsed;
                // An empty search hides the title, although its text is still set below.
                if (ot.SearchContent.Equals(""))
                {
                    this.tbOpShow.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.tbOpShow.Visibility = Visibility.Visible;
                }
                this.tbOpShow.Text = "搜索：" + ot.SearchContent;
                this.tbSearch.Text = ot.SearchContent;
                this.btnAll.Style = this.FindResource("FirstLevel_Selected") as Style;
                // getMode becomes 2 only for a non-empty search and is 1 otherwise.
                PublicClass.getMode = ot.SearchContent == "" ? 1 : 2;
                this.selectIndex = 1;
                // A search reloads through InitFileList directly rather than CommonReload, so the
                // search box keeps the restored text and the select-all box is left as it is.
                this.InitFileList(1, "", 0);
            }
        }
        #endregion

        #region 控件修改
        /// <summary>
        /// 描    述：鼠标进入ListViewItem事件
        /// 创建时间：2016-05-27
        /// 传    参：sender：调用者；e：参数
        /// </summary>
        public void OnListViewItemMouseEnter(object sender, RoutedEventArgs e)
        {
            // Hovering shows the row's action buttons: folders (FileType 0) get edit and delete
            // only, while files also get download.
            ListViewItem listviewitem = e.OriginalSource as ListViewItem;
            if ((listviewitem.DataContext as FileInfo).FileType == 0)	// 如果是文件夹
            {
                Button btnDel = this.GetChildObject<Button>(listviewitem, "btnListDel");
                Button btnEdit = this.GetChildObject<Button>(listviewitem, "btnListEdit");
                btnDel.Visibility = Visibility.Visible;
                btnEdit.Visibility = Visibility.Visible;
            }
            else
            {
                Button btnDown = this.GetChildObject<Button>(listviewitem, "btnListDown");
                Button btnDel = this.GetChildObject<Button>(listviewitem, "btnListDel");
                Button btnEdit = this.GetChildObject<Button>(listviewitem, "btnListEdit");
                btnDown.Visibility = Visibility.Visible;
                btnDel.Visibility = Visibility.Visible;
                btnEdit.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// 描    述：鼠标离开ListViewItem事件
        /// 创建时间：2016-05-27
        /// 传    参：sender：调用者；e：参数
        /// </summary>
        public void OnListViewItemMouseLeave(object sender, RoutedEventArgs e)
        {
            // Leaving a row hides all three buttons, including the download button that folder
            // rows never show.
            ListViewItem listviewitem = e.OriginalSource as ListViewItem;
            Button btnDown = this.GetChildObject<Button>(listviewitem, "btnListDown");
            Button btnDel = this.GetChildObject<Button>(listviewitem, "btnListDel");
            Button btnEdit = this.GetChildObject<Button>(listviewitem, "btnListEdit");
            btnDown.Visibility = Visibility.Collapsed;
            btnDel.Visibility = Visibility.Collapsed;
            btnEdit.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// 描    述：平铺列表事件
        /// 创建时间：2016-05-12
        /// 传    参：sender：调用者；e：参数
        /// </summary>
        private void btnTilingType_Click(object sender, EventArgs e)
        {
            MainWindow.operateFiles.Clear();
            this.menuItem_type_tiling_listView1.IsChecked = true;
            this.menuItem_type_list_listView1.IsChecked = false;
            this.menuItem_type_tiling_listView2.IsChecked = true;
            this.menuItem_type_list_listView2.IsChecked = false;
            // An empty cbTiling hides the tiled view and shows the no-content hint instead.
            if (this.cbTiling.Count == 0)
            {
                this.filesTilingView.Visibility = Visibility.Hidden;
                this.noContentTips.Visibility = Visibility.Visible;
            }
            else
            {
                this.filesTilingView.Visibility = Visibility.Visible;
            }
            this.btnListType.Visibility = Visibility.Visible;
            this.filesListView.Visibility = Visibility.Hidden;
            this.btnTilingType.Visibility = Visibility.Hidden;
            // showMode 2 is the tiled mode and 1 the list mode, the same values the menu handlers
            // and RevertOperate test.
            this.showMode = 2;

            this.btnAllSelect.Style = this.FindResource("checkbox_uncheck") as Style;
            this.btnAllSelect.Tag = "0";
            // Every check mark in the list view is cleared, matching the shared selection emptied
            // at the start of this handler.
            for (int i = 0; i < this.cbList.Count; i++)
            {
                this.cbList[i].OperateImg = "Images/checkbox.png";
                this.cbList[i].checkFlag = false;
            }
            // The current track entry stores the new mode so that going back restores it; opTrack
            // must already hold an entry at step minus 1.
            PublicClass.opTrack[PublicClass.step - 1].Mode = this.showMode;
        }
        /// <summary>
        /// 描    述：列表视图事件
        /// 创建时间：2016-05-12
        /// 传    参：sender：调用者；e：参数
        /// </summary>
        private void btnListType_Click(object sender, EventArgs e)
        {
            MainWindow.operateFiles.Clear();
            this.menuItem_type_tiling_listView1.IsChecked = false;
            this.menuItem_type_list_listView1.IsChecked = true;
            this.menuItem_type_tiling_listView2.IsChecked = false;
            this.menuItem_type_list_listView2.IsChecked = true;
            if (this.cbList.Count == 0)
            {
                this.filesListView.Visibility = Visibility.Hidden;
                this.noContentTips.Visibility = Visibility.Visible;
            }
            else
            {
                this.filesListView.Visibility = Visibility.Visible;
            }
            this.btnTilingType.Visibility = Visibility.Visible;
            this.btnListType.Visibility = Visibility.Hidden;
            this.filesTilingView.Visibility = Visibility.Hidden;
            this.showMode = 1;
            // Switching to the list clears the tiled view's selection, matching the shared
            // selection cleared above.
            this.filesTilingView.UnselectAll();
            PublicClass.opTrack[PublicClass.step - 1].Mode = this.showMode;
        }
        /// <summary>
        /// 描    述：平铺列表菜单事件
        /// 创建时间：2016-05-12
        /// 传    参：sender：调用者；e：参数
        /// </summary>
        private void menuTilingType_Click(object sender, EventArgs e)
        {
            // Each menu item acts only when the other mode is active and reuses the button
            // handler, which never reads its null arguments.
            if (this.showMode == 1)
            {
                this.btnTilingType_Click(null, null);
            }
        }
        /// <summary>
        /// 描    述：列表视图菜单事件
        /// 创建时间：2016-05-12
        /// 传    参：sender：调用者；e：参数
        /// </summary>
        private void menuListType_Click(object sender, EventArgs e)
        {
            if (this.showMode == 2)
            {
                this.btnListType_Click(null, null);
            }
        }
        #endregion

        #region 基本方法
        /// <summary>
        /// 描    述：查找指定对象的第一个指定名称的可视子级
        /// 创建时间：2016-05-23
        /// 传    参：targetStartDPObj：目标对象；findChildName：寻找可视子级名称
        /// 备    注：（范型<T>：指定查找类型）
        /// </summary>
        public T FindFirstVisualChild<T>(DependencyObject targetStartDPObj, string findChildName) where T : DependencyObject
        {
            // Depth-first search: each child is tested and then its whole subtree before the next
            // sibling, so the first match in tree order wins, and null comes back when nothing
            // matches.
            int childCount = VisualTreeHelper.GetChildrenCount(targetStartDPObj);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(targetStartDPObj, i);
                if (child != null && child is T)
                {
                    // The name is read through NameProperty, which is an empty string when unset,
                    // so unnamed elements never match a non-empty name.
                    string childName = child.GetValue(FrameworkElement.NameProperty).ToString();
                    if (childName.Equals(findChildName))
                    {
                        return (child as T);
                    }
                }
                T result = FindFirstVisualChild<T>(child, findChildName);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
        /// <summary>
        /// 描    述：迭代查找目标对象的第一个指定类型的祖父辈对象
        /// 创建时间：2016-05-19
        /// 传    参：targetDpObj：目标对象；type：外部指定类型；noFindChildType：查找类型同级还是子级
        /// 备    注：（例子：若在四级树根中查找树节点DependencyObject，
        ///              只需调下面这个方法：FindAncestorByType(startTreeBorderDPObj, typeof(TreeViewItem), false)）
        /// </summary>
        public DependencyObject FindAncestorByType(DependencyObject targetDpObj, Type type, bool noFindChildType)
        {
            if (targetDpObj == null)
            {
                return null;
            }

            // With noFindChildType true only an exact type counts; with false, subclasses are
            // accepted too, so a search for Control would stop at a Button.
            if (noFindChildType ? targetDpObj.GetType() == type : targetDpObj.GetType() == type || targetDpObj.GetType().IsSubclassOf(type))
            {
                return targetDpObj;
            }
            // The search walks upward through GetParent, starting with the object itself, until a
            // match is found or null ends it.
            return FindAncestorByType(GetParent(targetDpObj), type, noFindChildType);
        }
        /// <summary>
        /// 描    述：迭代查找目标对象的第一个指定类型的祖父辈对象
        /// 创建时间：2016-05-19
        /// 传    参：targetDpObj：目标对象
        /// 备    注：（例子：若在四级树根中查找树节点TreeViewItem，则下面这个方法：FindAncestorByType<TreeViewItem>(startTreeBorderDPObj)）
        /// </summary>
        public T FindAncestorByType<T>(DependencyObject targetDpObj) where T : DependencyObject
        {
            if (targetDpObj == null)
            {
                return null;
            }
            // The generic form accepts subclasses through the is test, and it also checks the
            // starting object before any parent.
            if (targetDpObj is T)
            {
                return (T)targetDpObj;
            }
            return FindAncestorByType<T>(GetParent(targetDpObj));
        }
        /// <summary>
        /// 描    述：将服务器返回的名称转换为单级本地文件名
        /// </summary>
        private static string ToLocalName(string name)
        {
            // Null is returned unchanged.
            if (name == null)
            {
                return name;
            }
            // Each character that is invalid in a file name, path separators included, becomes an
            // underscore, so 'a/b:c' turns into 'a_b_c' and stays a single level.
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            // A name made only of dots and spaces, such as '..', gets a leading underscore and
            // becomes '_..', so it is not read as the current or parent directory.
            if (name.Length > 0 && name.Trim('.', ' ').Length == 0)
            {
                name = "_" + name;
            }
            return name;
        }
        #endregion
    }
}
