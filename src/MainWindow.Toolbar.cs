/*
 * Toolbar click handlers for the main window: uploading, downloading, deleting, moving, creating
 * folders, stepping back and forward through the operation history, refreshing, searching and
 * sorting. Upload and download add rows to the bound lists uploadFilesList and downFilesList,
 * update the transfer-list button, and start a worker thread only when Upload.uploadState or
 * Download.downloadState shows no worker is running. Delete, move and folder creation work on the
 * shared operateFiles selection, which the tile view rebuilds from its selected items. They then
 * open a modal dialog whose event calls back into DeleteFile, TransferFiles or CreateFolder.
 * Navigation and search change PublicClass.step and the operation track before reloading the file
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using norraren.cp.basic;

namespace PersonDiskApp
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 上传文件
        /// </summary>
        private void btnUpLoad_Click(object sender, RoutedEventArgs e)
        {
            //选择要上传的文件
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            // Several files can be chosen at once, and every selected path goes through the same
            // limit check and queueing below.
            ofd.Multiselect = true;//文件多选
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string[] filePathArray = ofd.FileNames;

                // The limit covers the whole queue, not just this selection: with a limit of 100,
                // 95 queued and 8 chosen, 103 exceeds it, so the dialog shows 103 and nothing from
                // this selection is queued.
                if ((uploadFilesList.Count + filePathArray.Length) > PublicClass.uploadCount_limit)//上传个数过多，提示
                {
                    mbWindow = new MessageBoxWindow();
                    mbWindow.winWidth = 460;
                    mbWindow.tipsType = 2;
                    mbWindow.tipsIconUrl = string.Format(@"{0}\Images\errorTipsIcon.png", System.Windows.Forms.Application.StartupPath);
                    // The message reports the configured limit and the total the queue would have
                    // reached.
                    mbWindow.tipsContent = "上传队列文件/文件夹最多为" + PublicClass.uploadCount_limit + "个,当前" + (uploadFilesList.Count + filePathArray.Length) + "个！";
                    mbWindow.InitFormContent();
                    mbWindow.Owner = this;
                    mbWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    mbWindow.ShowDialog();
                    return;
                }

                // Queues the chosen paths and returns UploadFile records. Only these returned
                // records are shown below, so a path that is not returned gets no row.
                IList<UploadFile> newList = Upload.InsertQueued(filePathArray);//插入数据到上传队列

                for (int i = 0; i < newList.Count; i++)
                {
                    // Type codes other than 1 to 5 match no case and leave the icon path empty.
                    string iconUrl = "";
                    // Upload.GetFileType maps the file suffix to a type code. Codes 1 to 4 have
                    // fixed icons.
                    switch (Upload.GetFileType(newList[i].Suffix))
                    {
                        case 1://文档类型
                            iconUrl = "/Images/doc_30.png";
                            break;
                        case 2://视频类型
                            iconUrl = "/Images/video_30.png";
                            break;
                        case 3://音频类型
                            iconUrl = "/Images/music_30.png";
                            break;
                        case 4://图片类型
                            iconUrl = "/Images/picture_30.png";
                            break;
                        case 5://压缩包类型
                            // Type 5 gets the archive icon only for the listed suffixes. Any other
                            // suffix in that type falls back to the generic icon. The comparison
                            // is on the lower-cased suffix, so "ZIP" and "zip" match alike.
                            switch (newList[i].Suffix.ToLower())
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
                                    iconUrl = "/Images/zip_30.png";
                                    break;
                                default:
                                    iconUrl = "/Images/orther_30.png";
                                    break;
                            }
                            break;
                    }

                    //指向绑定的上传队列
                    uploadFilesList.Add(new UploadFileInfo() { FileName = newList[i].FileName, FileIconUrl = iconUrl, FileID = newList[i].FileID, fileSize = "0B/" + PublicClass.SizeTranslate(newList[i].Blocks[0].TotalSize), FilePath = newList[i].FilePath, Width = "0", IconWidth = "12", State = "等待上传中...", Pid = PublicClass.folderID, OperateImg = @"Images/btnContinue.png", OperateImgHover = @"Images/btnContnue_Click.png", OperateTips = "暂停" });
                }

                //显示传输列表（图标，上传，下载）
                Label lbl = this.GetChildObject<Label>(btnShowP, "transportText");
                // The count on the transfer-list button covers uploads and downloads together, and
                // the button is widened to fit the digits: 0 shows the plain label at width 100, 7
                // gives "(7)" at 116, 25 gives "(25)" at 122, 340 gives "(340)" at 130, and 1000
                // or more is capped as "(999+)" at 140.
                int num = uploadFilesList.Count + downFilesList.Count;
                if (num == 0) { lbl.Content = "传输列表"; btnShowP.Width = 100; }
                if (num > 0 && num < 10) { lbl.Content = "传输列表(" + num + ")"; btnShowP.Width = 116; }
                if (num >= 10 && num < 100) { lbl.Content = "传输列表(" + num + ")"; btnShowP.Width = 122; }
                if (num >= 100 && num < 1000) { lbl.Content = "传输列表(" + num + ")"; btnShowP.Width = 130; }
                if (num >= 1000) { lbl.Content = "传输列表(999+)"; btnShowP.Width = 140; }


                // Shows the upload list and its header, which can be hidden while the list has no
                // entries.
                lvUploadFiles.Visibility = System.Windows.Visibility.Visible;
                bdUploadHead.Visibility = System.Windows.Visibility.Visible;


                //全选操作
                operateFiles.Clear();
                // Resets the select-all box to unchecked, with Tag "0", to match the
                // operateFiles.Clear() just above it.
                btnAllSelect.Style = FindResource("checkbox_uncheck") as Style;
                btnAllSelect.Tag = "0";

                //初始化全部暂停状态
                TextBlock tb_all_upload = this.GetChildObject<TextBlock>(btnAllOperate_Upload, "tb");
                // Tag "1" marks the batch button as being in the running state, so its label reads
                // "pause all" while the new items wait.
                btnAllOperate_Upload.Tag = "1";
                tb_all_upload.Text = "全部暂停";

                //定时器启动，查询文件上传进度
                uploadTimer.Start();

                //文件路径随时列表修改
                Upload.isCutDown = false;

                //上传线程启动
                if (Upload.uploadState == "QUEUE")
                {
                    // A new upload thread is started only when the state string is "QUEUE". In any
                    // other state this handler creates no thread and only adds the rows and starts
                    // the timer.
                    Upload.uploadMode = 2;
                    Upload.threadUpload = new Thread(Upload.UploadMain);
                    Upload.threadUpload.Start("");
                }
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        private void btnDownLoad_Click(object sender, RoutedEventArgs e)
        {
            // In tile view the selection sits in filesTilingView rather than operateFiles. One
            // empty FileInfo per selected item is added only so the count check below passes. The
            // real entries are read from SelectedItems later, and the cancel branch removes these
            // placeholders.
            if (showMode != 1)
            {
                for (int i = 0; i < filesTilingView.SelectedItems.Count; i++)
                {
                    operateFiles.Add(new FileInfo());
                }
            }

            // With no selection in either view, the else branch shows the "select files" tip and
            // nothing is queued.
            if (operateFiles.Count > 0)
            {
                System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Gathers every file to download as DropFileInfo records, each with its target
                    // folder, in one flat list. Folders are expanded into their contained files.
                    IList<DropFileInfo> dirDropList = new List<DropFileInfo>();
                    if (showMode != 1)//平铺视图
                    {
                        if (filesTilingView.SelectedItems.Count > 0)
                        {
                            for (int j = 0; j < filesTilingView.SelectedItems.Count; j++)
                            {
                                FileInfo file_info_temp = (filesTilingView.SelectedItems[j]) as FileInfo;
                                // FileType 0 marks a folder. Anything else is a single file, which
                                // downloads straight into the chosen folder.
                                if (file_info_temp.FileType != 0)
                                {
                                    dirDropList.Add(new DropFileInfo() { FileID = file_info_temp.FileID, FilePath = file_info_temp.FilePath, FileName = file_info_temp.FileName, FileSize = file_info_temp.FileSize, FileType = file_info_temp.FileType, DownPath = fbd.SelectedPath });
                                }
                                else
                                {
                                    IList<DropFileInfo> listTemp = new List<DropFileInfo>();
                                    // Expands the folder into its files. Each returned entry
                                    // carries its own DownPath, so the folder structure under the
                                    // chosen root comes from LoopDownFiles.
                                    LoopDownFiles(file_info_temp.FileID, fbd.SelectedPath, out listTemp);
                                    for (int l = 0; l < listTemp.Count; l++)
                                    {
                                        // Expanded entries get the user ID and a slash prefixed to
                                        // their FilePath. Single files keep FilePath unchanged.
                                        dirDropList.Add(new DropFileInfo() { FileID = listTemp[l].FileID, FilePath = PublicClass.userInfo.UserID + "/" + listTemp[l].FilePath, FileName = listTemp[l].FileName, FileSize = listTemp[l].FileSize, FileType = listTemp[l].FileType, DownPath = listTemp[l].DownPath });
                                    }
                                }
                            }
                        }
                    }
                    else//列表视图
                    {
                        // List view walks operateFiles from the last entry to the first, so items
                        // are queued in reverse selection order. The entries themselves are built
                        // the same way as in tile view.
                        for (int i = operateFiles.Count - 1; i >= 0; i--)
                        {
                            if (operateFiles[i].FileType == 0)
                            {
                                IList<DropFileInfo> listTemp = new List<DropFileInfo>();
                                LoopDownFiles(operateFiles[i].FileID, fbd.SelectedPath, out listTemp);
                                for (int j = 0; j < listTemp.Count; j++)
                                {
                                    dirDropList.Add(new DropFileInfo() { FileID = listTemp[j].FileID, FilePath = PublicClass.userInfo.UserID + "/" + listTemp[j].FilePath, FileName = listTemp[j].FileName, FileSize = listTemp[j].FileSize, FileType = listTemp[j].FileType, DownPath = listTemp[j].DownPath });
                                }
                            }
                            else
                            {
                                dirDropList.Add(new DropFileInfo() { FileID = operateFiles[i].FileID, FilePath = operateFiles[i].FilePath, FileName = operateFiles[i].FileName, FileSize = operateFiles[i].FileSize, FileType = operateFiles[i].FileType, DownPath = fbd.SelectedPath });
                            }
                        }
                    }

                    // For each collected file, checks whether Download.filesList already holds the
                    // same FileID with the same target folder. If so, the existing entry is
                    // restarted instead of adding a duplicate row.
                    for (int t = 0; t < dirDropList.Count; t++)
                    {
                        bool flag = true;

                        //下载列表中去重
                        for (int m = 0; m < Download.filesList.Count; m++)
                        {
                            // Both the FileID and the folder must match. The same file sent to a
                            // different folder counts as a new download.
                            if (dirDropList[t].FileID == Download.filesList[m].FileID && dirDropList[t].DownPath == Download.filesList[m].DirPath)
                            {
                                flag = false;

                                //文件重新加入下载队列，重置状态
                                for (int n = 0; n < downFilesList.Count; n++)
                                {
                                    // The visible rows are matched by FileID alone. Every row for
                                    // that file is reset to "pause" with a waiting or downloading
                                    // label, whatever its folder.
                                    if (downFilesList[n].FileID.Equals(dirDropList[t].FileID))
                                    {
                                        downFilesList[n].OperateImg = "Images/btnContinue.png";
                                        downFilesList[n].OperateImgHover = "Images/btnContnue_Click.png";
                                        downFilesList[n].OperateTips = "暂停";
                                        // The row that is Download.file, the current transfer,
                                        // reads "downloading". Every other matching row reads
                                        // "waiting".
                                        if (downFilesList[n].FileID.Equals(Download.file.FileID))//下载中
                                        {
                                            downFilesList[n].State = "下载中...";
                                        }
                                        else//等待下载
                                        {
                                            downFilesList[n].State = "等待下载中...";
                                        }
                                    }
                                }

                                //下载线程启动
                                if (Download.downloadState == "IDLE")
                                {
                                    // When no download thread runs, one is started with this
                                    // FileID. Otherwise Download.Start is handed the FileID for
                                    // the running worker. In both cases the break stops scanning
                                    // filesList after the first match.
                                    Download.downMode = 2;
                                    Download.threadDownload = new Thread(Download.DownloadMain);
                                    Download.threadDownload.Start(dirDropList[t].FileID);
                                }
                                else//重下覆盖
                                {
                                    Download.Start(dirDropList[t].FileID);
                                }
                                break;
                            }
                        }

                        if (flag)
                        {
                            string fileName = (dirDropList[t]).FileName;
                            // The clash check uses the folder picked in the dialog,
                            // fbd.SelectedPath, for every entry, including expanded folder
                            // contents whose DownPath may point deeper.
                            string filePath = string.Format(@"{0}\{1}", fbd.SelectedPath, fileName);

                            //文件同名，文件自动重命名
                            int dotIndex = dirDropList[t].FileName.LastIndexOf(".");
                            string file_name = dotIndex >= 0 ? dirDropList[t].FileName.Substring(0, dotIndex) : dirDropList[t].FileName;
                            string file_suffix = dotIndex >= 0 ? dirDropList[t].FileName.Substring(dotIndex + 1) : "";
                            // A name counts as taken if either the final file or its ".part" file
                            // exists, so a partial download also blocks the name.
                            if (File.Exists(filePath) || File.Exists(filePath + ".part"))
                            {
                                // Tries numbered names until one is free both as itself and as
                                // ".part". If "a.txt" and "a(1).txt" exist, the name becomes
                                // "a(2).txt". "readme" becomes "readme(1)". The loop has no upper
                                // bound.
                                for (int i = 1; ; i++)
                                {
                                    fileName = dotIndex >= 0 ? string.Format("{0}({1}).{2}", file_name, i, file_suffix) : string.Format("{0}({1})", file_name, i);
                                    string filePath_temp = string.Format(@"{0}\{1}", fbd.SelectedPath, fileName);
                                    string filePath_part_temp = string.Format(@"{0}\{1}.part", fbd.SelectedPath, fileName);
                                    if (!File.Exists(filePath_temp) && !File.Exists(filePath_part_temp)) break;
                                }
                            }

                            //先插表，再加入下载列表
                            Download.InsertFileInfo(dirDropList[t].DownPath, dirDropList[t].FileID, dirDropList[t].FilePath, fileName, dirDropList[t].FileSize, dirDropList[t].FileType);


                            //绑定数据
                            string iconUrl = "";
                            // Icons here follow the remote FileType rather than
                            // Upload.GetFileType. Codes outside 1 to 5 leave the icon path empty.
                            switch (dirDropList[t].FileType)
                            {
                                case 1://文档类型
                                    iconUrl = "/Images/doc_30.png";
                                    break;
                                case 2://视频类型
                                    iconUrl = "/Images/video_30.png";
                                    break;
                                case 3://音频类型
                                    iconUrl = "/Images/music_30.png";
                                    break;
                                case 4://图片类型
                                    iconUrl = "/Images/picture_30.png";
                                    break;
                                case 5://压缩包类型
                                    // Archive detection uses the suffix split from the original
                                    // name. A rename such as "x(1).zip" only changes the base
                                    // name, so the suffix is the same either way.
                                    switch (file_suffix.ToLower())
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
                                            iconUrl = "/Images/zip_30.png";
                                            break;
                                        default:
                                            iconUrl = "/Images/orther_30.png";
                                            break;
                                    }
                                    break;
                            }

                            // New rows start at zero progress ("0B/" plus the total size), in the
                            // waiting state, with the pause button.
                            downFilesList.Add(new DownFileInfo() { FileID = dirDropList[t].FileID, FileName = fileName, FileIconUrl = iconUrl, FileSize = "0B/" + PublicClass.SizeTranslate(dirDropList[t].FileSize), State = "等待下载中...", Width = "0", IconWidth = "12", DirPath = fbd.SelectedPath, OperateImg = @"Images/btnContinue.png", OperateImgHover = @"Images/btnContnue_Click.png", OperateTips = "暂停" });

                        }

                    }

                    //删除全部选中项
                    operateFiles.Clear();
                    btnAllSelect.Style = FindResource("checkbox_uncheck") as Style;
                    btnAllSelect.Tag = "0";

                    //显示传输列表（图标，上传，下载）
                    Label lbl = this.GetChildObject<Label>(btnShowP, "transportText");
                    int num = uploadFilesList.Count + downFilesList.Count;
                    if (num == 0) { lbl.Content = "传输列表"; btnShowP.Width = 100; }
                    if (num > 0 && num < 10) { lbl.Content = "传输列表(" + num + ")"; btnShowP.Width = 116; }
                    if (num >= 10 && num < 100) { lbl.Content = "传输列表(" + num + ")"; btnShowP.Width = 122; }
                    if (num >= 100 && num < 1000) { lbl.Content = "传输列表(" + num + ")"; btnShowP.Width = 130; }
                    if (num >= 1000) { lbl.Content = "传输列表(999+)"; btnShowP.Width = 140; }

                    lvDownFiles.Visibility = System.Windows.Visibility.Visible;
                    bdDownHead.Visibility = System.Windows.Visibility.Visible;
                    // evTransport is set to 3 once the download list has been made visible.
                    evTransport = 3;

                    //下载线程启动
                    if (Download.downloadState == "IDLE")
                    {
                        // This start passes an empty string, not a FileID. It is used when the
                        // files were queued as new entries rather than restarted through the
                        // branch above.
                        Download.downMode = 2;
                        Download.threadDownload = new Thread(Download.DownloadMain);
                        Download.threadDownload.Start("");
                    }
                }
                else if (showMode != 1)
                {
                    // In list view a cancelled dialog leaves operateFiles untouched, so the list
                    // selection survives.
                    operateFiles.Clear();//取消时去掉平铺视图的占位项
                }
            }
            else
            {
                mbWindow = new MessageBoxWindow();
                mbWindow.winWidth = 360;
                mbWindow.tipsType = 2;
                mbWindow.tipsIconUrl = string.Format(@"{0}\Images\errorTipsIcon.png", System.Windows.Forms.Application.StartupPath);
                mbWindow.tipsContent = "请选择需要下载的文件或文件夹！";
                mbWindow.InitFormContent();

                mbWindow.Owner = this;
                mbWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                mbWindow.ShowDialog();
            }
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // Tile view copies each selected item into operateFiles, keeping ID, path, name, size
            // and type. List view uses operateFiles as already filled.
            if (showMode != 1)
            {
                operateFiles.Clear();
                if (filesTilingView.SelectedItems.Count > 0)
                {
                    for (int i = 0; i < filesTilingView.SelectedItems.Count; i++)
                    {
                        FileInfo temp = filesTilingView.SelectedItems[i] as FileInfo;
                        operateFiles.Add(new FileInfo() { FileID = temp.FileID, FilePath = temp.FilePath, FileName = temp.FileName, FileSize = temp.FileSize, FileType = temp.FileType });
                    }
                }
            }

            if (operateFiles.Count > 0)
            {
                string fileIDs = "";
                // Builds the ID string as "id,type|" for each item, with type 2 for a folder and 1
                // for a file. A folder 7 and a file 9 give "7,2|9,1|", including the trailing
                // separator.
                for (int i = 0; i < operateFiles.Count; i++)
                {
                    if (operateFiles[i].FileType == 0)
                    {
                        fileIDs += (operateFiles[i].FileID + ",2|");
                    }
                    else
                    {
                        fileIDs += (operateFiles[i].FileID + ",1|");
                    }
                }

                mbWindow = new MessageBoxWindow();
                mbWindow.winWidth = 360;
                // A confirm/cancel box is used. The delete runs only through the HandleMethod
                // handler subscribed below, not directly in this method.
                mbWindow.tipsType = (int)MessageBoxType.SureAndCancel;
                mbWindow.evType = "delete";
                mbWindow.tipsIconUrl = string.Format(@"{0}\Images\errorTipsIcon.png", System.Windows.Forms.Application.StartupPath);
                mbWindow.tipsContent = "是否确认删除该文件/文件夹?";
                mbWindow.fileIDs = fileIDs;
                mbWindow.InitFormContent();

                // The handler is attached before ShowDialog because ShowDialog blocks until the
                // box closes, and the event must already be in place when the user confirms.
                mbWindow.HandleMethod += DeleteFile;//事件触发，执行逻辑代码
                mbWindow.Owner = this;
                mbWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                mbWindow.ShowDialog();
            }
            else
            {
                mbWindow = new MessageBoxWindow();
                mbWindow.winWidth = 360;
                mbWindow.tipsType = 2;
                mbWindow.tipsIconUrl = string.Format(@"{0}\Images\errorTipsIcon.png", System.Windows.Forms.Application.StartupPath);
                mbWindow.tipsContent = "请选择需要删除的文件或文件夹！";
                mbWindow.InitFormContent();

                mbWindow.Owner = this;
                mbWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                mbWindow.ShowDialog();
            }
        }

        public void DeleteFile(string fileIDs)
        {
            // A result of 1 counts as success. The storage capacity display is refreshed and the
            // file list is reloaded. Any other result changes nothing in the window.
            if (DataHandle.DeleteFile(fileIDs) == 1)
            {
                InitCapacity();
                CommonReload(2);
            }
        }

        /// <summary>
        /// 文件移动
        /// </summary>
        private void btnTransfer_Click(object sender, RoutedEventArgs e)
        {
            // Tile view keeps only the ID and type of each selected item, the two fields the move
            // string needs.
            if (showMode != 1)
            {
                operateFiles.Clear();
                if (filesTilingView.SelectedItems.Count > 0)
                {
                    for (int i = 0; i < filesTilingView.SelectedItems.Count; i++)
                    {
                        FileInfo temp = filesTilingView.SelectedItems[i] as FileInfo;
                        operateFiles.Add(new FileInfo() { FileID = temp.FileID, FileType=temp.FileType });
                    }
                }
            }

            if (operateFiles.Count > 0)
            {
                string fileIDs = "";
                // Same encoding as delete, but with '&' as the separator: folder 7 and file 9
                // become "7,2&9,1&".
                for (int i = 0; i < operateFiles.Count; i++)
                {
                    if (operateFiles[i].FileType == 0)
                    {
                        fileIDs += (operateFiles[i].FileID + ",2&");
                    }
                    else
                    {
                        fileIDs += (operateFiles[i].FileID + ",1&");
                    }
                }

                // The move dialog is stored in t_dialogs because TransferFiles later closes it or
                // shows an error on this same instance.
                t_dialogs = new TransferWindow();
                t_dialogs.fileIDs = fileIDs;
                t_dialogs.Owner = this;
                // TransferFiles is subscribed before ShowDialog, which blocks until the dialog
                // closes.
                t_dialogs.Transfer += TransferFiles;//事件触发
                t_dialogs.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                t_dialogs.ShowDialog();
            }
            else
            {
                mbWindow = new MessageBoxWindow();
                mbWindow.winWidth = 360;
                mbWindow.tipsType = 2;
                mbWindow.tipsIconUrl = string.Format(@"{0}\Images\errorTipsIcon.png", System.Windows.Forms.Application.StartupPath);
                mbWindow.tipsContent = "请选择需要移动的文件或文件夹！";
                mbWindow.InitFormContent();

                mbWindow.Owner = this;
                mbWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                mbWindow.ShowDialog();
            }
        }

        public void TransferFiles(string fileIDs, string folderID)
        {
            // The folder ID arrives from the dialog's Transfer event. A result of 1 closes the
            // dialog, clears the selection and reloads the list.
            int code = DataHandle.TransferFile(fileIDs, folderID);
            if (code == 1)
            {
                //关闭转移弹出框
                t_dialogs.closeWindow();

                operateFiles.Clear();
                CommonReload(2);
            }
            else
            {
                // On failure the dialog stays open and shows the error for the returned code, so
                // the user can pick another folder.
                t_dialogs.ShowErrorTips(code);
            }
        }

        /// <summary>
        /// 新建文件夹
        /// </summary>
        private void btnNewFolder_Click(object sender, RoutedEventArgs e)
        {
            // The new dialog is kept in dialogs so that CreateFolder can close it or show errors
            // on it.
            dialogs = new CreateFolderWindow();
            dialogs.SetFolderName += CreateFolder;//事件触发
            dialogs.Owner = this;
            dialogs.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialogs.ShowDialog();
        }

        public void CreateFolder(string folderName)
        {
            // Rejects a name that is empty or only whitespace before any other check. The dialog
            // stays open with the "cannot be empty" tip.
            if (string.IsNullOrEmpty(folderName.Trim()))
            {
                dialogs.ShowErrorTips((int)ErrorFlag.canotEmpty);
                return;
            }

            // The pattern requires at least one character and none of \ / : * ? " < > |. It is
            // tested on the untrimmed name, and only the trimmed name is sent to the server.
            Regex regex = new Regex("^[^\\\\/:\\*\\?\\\"<>\\|]+$");//\/:*?"<>|
            if (regex.Match(folderName).Success)
            {
                string uuid = "";
                // The trimmed name is URI-escaped twice, so "a b" becomes "a%20b" and then
                // "a%2520b". The folder is created under the current PublicClass.folderID with a
                // new GUID.
                int code = DataHandle.CreateFolderInfo(PublicClass.folderID, Uri.EscapeDataString(Uri.EscapeDataString(folderName.Trim())), Guid.NewGuid().ToString(), out uuid);
                if (code == (int)ErrorFlag.success)
                {
                    // On success the dialog closes and the current folder reloads, so the new
                    // folder shows up. Any other code is shown in the still-open dialog.
                    dialogs.CloseWindowForm();

                    operateFiles.Clear();
                    CommonReload(2);
                }
                else
                {
                    dialogs.ShowErrorTips(code);
                }
            }
            else
            {
                dialogs.ShowErrorTips((int)ErrorFlag.canotUseParticular);
            }
        }

        /// <summary>
        /// 操作栈指向上一步
        /// </summary>
        private void btnPre_Click(object sender, RoutedEventArgs e)
        {
            // Step 1 is the oldest entry, so going back stops there. From step 3 this moves to
            // step 2 and replays that state through RevertOperate.
            if (PublicClass.step > 1)
            {
                operateFiles.Clear();
                PublicClass.step--;
                RevertOperate();
            }
        }

        /// <summary>
        /// 操作栈指向下一步
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Moving forward needs more than one entry and a step below the end of the track. With
            // 3 entries and step 2 it moves to 3. At step 3 it does nothing.
            if ((PublicClass.opTrack.Count > 1) && (PublicClass.step != PublicClass.opTrack.Count))
            {
                operateFiles.Clear();
                PublicClass.step++;
                RevertOperate();
            }
        }

        /// <summary>
        /// 刷新当前目录
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // The selection is cleared because the reload rebuilds the file list.
            operateFiles.Clear();

            //文件排序以默认的上传时间排序
            PublicClass.sortFlag = "Default";
            // Sort state is reset to "Default" and UpdateTime. The second argument is false here
            // and in the search paths, but true in the menu sort handlers.
            commonSortMethod("UpdateTime", false);

            InitCapacity();
            CommonReload(2);
        }

        /// <summary>
        /// 搜索文件
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            operateFiles.Clear();

            // Search always covers all categories from the root. The category highlight is reset,
            // the "All" button is selected, and the folder and type filters are cleared.
            ClearSelectedActive();

            btnAll.Style = FindResource("FirstLevel_Selected") as System.Windows.Style;
            PublicClass.folderID = "";
            PublicClass.fileType = 0;
            selectIndex = 1;

            //删除后操作
            PublicClass.DealOperateOrder();

            //清空层级导航
            PublicClass.navTabIndex = 0;
            PublicClass.navList.Clear();
            this.navList.Clear();

            //插入新的操作
            PublicClass.step++;
            PublicClass.AddOperateTrack(PublicClass.step, 3, "", -1, this.tbSearch.Text, PublicClass.pageIndex, this.showMode, null);

            this.listPath.Visibility = System.Windows.Visibility.Hidden;
            this.tbOpShow.Text = "搜索：" + this.tbSearch.Text;
            // An empty search box switches to mode 1 and hides the search label. Any text switches
            // to mode 2 and shows "搜索：" plus the text.
            if (tbSearch.Text.Equals(""))
            {
                PublicClass.getMode = 1;
                this.tbOpShow.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                PublicClass.getMode = 2;
                this.tbOpShow.Visibility = System.Windows.Visibility.Visible;
            }

            //文件排序以默认的上传时间排序
            PublicClass.sortFlag = "Default";
            commonSortMethod("UpdateTime", false);

            //指向文件
            InitFileList(1, "", 0);
        }

        /// <summary>
        /// 回车搜索文件
        /// </summary>
        private void tbSearch_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter repeats the search button's steps, but always sets mode 2 and shows the search
            // label, even when the box is empty.
            if (e.Key == Key.Enter)
            {
                operateFiles.Clear();

                ClearSelectedActive();

                btnAll.Style = FindResource("FirstLevel_Selected") as System.Windows.Style;
                PublicClass.getMode = 2;
                PublicClass.folderID = "";
                PublicClass.fileType = 0;
                selectIndex = 1;

                //删除后操作
                PublicClass.DealOperateOrder();

                //清空层级导航
                PublicClass.navTabIndex = 0;
                PublicClass.navList.Clear();
                this.navList.Clear();

                //插入新的操作
                PublicClass.step++;
                PublicClass.AddOperateTrack(PublicClass.step, 3, "", -1, this.tbSearch.Text, PublicClass.pageIndex, this.showMode, null);

                this.listPath.Visibility = System.Windows.Visibility.Hidden;
                this.tbOpShow.Text = "搜索：" + this.tbSearch.Text;
                this.tbOpShow.Visibility = System.Windows.Visibility.Visible;

                //文件排序以默认的上传时间排序
                PublicClass.sortFlag = "Default";
                commonSortMethod("UpdateTime", false);

                //指向文件
                InitFileList(1, "", 0);
            }
            else if (e.Key == Key.Back)
            {
                // Backspace resets only when it has emptied the box while a search is active, mode
                // 2. The view then returns to the full listing in mode 1, and the reset is
                // recorded as a new history step. Backspace in any other case does nothing here.
                if ((tbSearch.Text == "") && (PublicClass.getMode == 2))
                {
                    operateFiles.Clear();

                    ClearSelectedActive();

                    btnAll.Style = FindResource("FirstLevel_Selected") as System.Windows.Style;
                    PublicClass.getMode = 1;
                    PublicClass.folderID = "";
                    PublicClass.fileType = 0;
                    selectIndex = 1;

                    //删除后操作
                    PublicClass.DealOperateOrder();

                    //清空层级导航
                    PublicClass.navTabIndex = 0;
                    PublicClass.navList.Clear();
                    this.navList.Clear();

                    //插入新的操作
                    PublicClass.step++;
                    PublicClass.AddOperateTrack(PublicClass.step, 3, "", -1, this.tbSearch.Text, PublicClass.pageIndex, this.showMode, null);

                    this.listPath.Visibility = System.Windows.Visibility.Hidden;
                    this.tbOpShow.Visibility = System.Windows.Visibility.Hidden;

                    //文件排序以默认的上传时间排序
                    PublicClass.sortFlag = "Default";
                    commonSortMethod("UpdateTime", false);

                    //指向文件
                    InitFileList(1, "", 0);
                }
            }
        }

        /// <summary>
        /// 文件按名称排序
        /// </summary>
        private void menuSortName_Click(object sender, EventArgs e)
        {
            // The name, size and time menu items all pass true to commonSortMethod, unlike the
            // reset paths above.
            commonSortMethod("FileName", true);
        }

        /// <summary>
        /// 文件按大小排序
        /// </summary>
        private void menuSortSize_Click(object sender, EventArgs e)
        {
            commonSortMethod("FileSize", true);
        }

        /// <summary>
        /// 文件按修改时间排序
        /// </summary>
        private void menuSortTime_Click(object sender, EventArgs e)
        {
            commonSortMethod("UpdateTime", true);
        }
    }
}
