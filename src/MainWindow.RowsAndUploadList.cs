/*
 * Handles the file list's row buttons (download, delete, rename), double-click to open a folder or
 * preview a file, sorting by column header, and the upload part of the transfer list. Each row
 * handler finds its item from the clicked button's DataContext or Tag. It then either opens a
 * modal dialog whose attached callback does the work (DeleteFile, UpdateFolder, UpdateFile,
 * btnListDel_Callback, btnAllCancel_Upload_Callback) or acts directly on the static Download and
 * Upload queues. A background transfer thread is started here only when downloadState or
 * uploadState reads "IDLE"; otherwise the running upload loop is told about items through
 * StartUpload. After the transfer collections change, the 传输列表 button's caption and width are
 * recomputed from the combined upload and download count.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Windows.Resources;
using System.Collections;
using Newtonsoft.Json;
using System.Web.Script.Serialization;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Net.Sockets;

namespace PersonDiskApp
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The item comes from the clicked button's DataContext. Nothing happens until the user
        /// confirms a folder in the dialog. If the same FileID is already in Download.filesList, no
        /// new entry is queued, but the counter refresh and the thread check below still run.
        /// </summary>
        private void btnFilesListDown_Click(object sender, RoutedEventArgs e)
        {
            FileInfo file = (FileInfo)((System.Windows.Controls.Button)(e.OriginalSource)).DataContext;

            FolderBrowserDialog saveDialog = new FolderBrowserDialog();
            if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Compares against every queued download by FileID, so a file can only be queued
                // once, even if the user picks a different target folder.
                bool canDown = true;
                for (int i = 0; i < Download.filesList.Count; i++)
                {
                    if (file.FileID == Download.filesList[i].FileID)
                    {
                        canDown = false;
                        break;
                    }
                }

                if (canDown)
                {
                    //文件同名（或有同名的下载中文件），文件自动重命名
                    string fileName = file.FileName;
                    // The dot position is taken from the original name and each candidate is
                    // rebuilt from file.FileName, so numbers never stack. Example: with
                    // "report.pdf" present, the first try is "report(1).pdf". If that name or
                    // "report(1).pdf.part" exists, the next is "report(2).pdf". A name without a
                    // dot, such as "readme", becomes "readme(1)".
                    int dotIndex = fileName.LastIndexOf(".");
                    // A name counts as taken when either the finished file or its ".part" file
                    // exists in the chosen folder, so a new download never collides with one still
                    // in progress.
                    for (int number = 1; System.IO.File.Exists(saveDialog.SelectedPath + "\\" + fileName) || System.IO.File.Exists(saveDialog.SelectedPath + "\\" + fileName + ".part"); number++)
                    {
                        fileName = dotIndex >= 0 ? string.Format("{0}({1}){2}", file.FileName.Substring(0, dotIndex), number, file.FileName.Substring(dotIndex)) : string.Format("{0}({1})", file.FileName, number);
                    }
                    // The final, collision-free name is what gets stored, so the queue entry and
                    // the row below refer to the same target file.
                    Download.InsertFileInfo(saveDialog.SelectedPath, file.FileID, file.FilePath, fileName, file.FileSize, file.FileType);
                    // The icon is chosen by FileType. A type with no case here leaves iconUrl as
                    // an empty string.
                    string iconUrl = "";
                    switch (file.FileType)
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
                            // The extension is everything after the last dot, lower-cased. If
                            // there is no dot, LastIndexOf returns -1 and the whole name becomes
                            // the "extension". For example, "README" gives "readme" and falls to
                            // the default icon.
                            string fileFix = file.FileName.Substring(file.FileName.LastIndexOf(".") + 1, file.FileName.Length - file.FileName.LastIndexOf(".") - 1).ToLower();
                            switch (fileFix)
                            {
                                case "zip":
                                case "rar":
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

                    // The new row starts at zero progress. FileSize shows "0B/" followed by the
                    // formatted total, and Width "0" is the empty progress bar. The operate button
                    // starts with the continue image and the 暂停 tip, matching the waiting state.
                    downFilesList.Add(new DownFileInfo()
                    {
                        FileID = file.FileID,
                        FileName = fileName,
                        FileIconUrl = iconUrl,
                        FileSize = "0B/" + PublicClass.SizeTranslate(file.FileSize),
                        State = "等待下载中...",
                        Width = "0",
                        DirPath = saveDialog.SelectedPath,
                        OperateImg = "Images/btnContinue.png",
                        OperateImgHover = "Images/btnContnue_Click.png",
                        OperateTips = "暂停",        //操作按钮的提示信息
                    });
                }

                // Counter caption update: the button widens with the number of digits. Examples: 5
                // gives "传输列表(5)" at width 116; 42 gives width 122; 350 gives width 130; 1500 is
                // capped as "999+" at width 140. The same thresholds appear in
                // btnAllCancel_Upload_Callback, so the two places should be changed together.
                System.Windows.Controls.Label text = GetChildObject<System.Windows.Controls.Label>(btnShowP, "transportText");

                int num = uploadFilesList.Count + downFilesList.Count;
                if (num == 0)
                {
                    text.Content = "传输列表";
                    btnShowP.Width = 100;
                }

                if (num > 0 && num < 10)
                {
                    text.Content = "传输列表(" + num + ")";
                    btnShowP.Width = 116;
                }

                if (num >= 10 && num < 100)
                {
                    text.Content = "传输列表(" + num + ")";
                    btnShowP.Width = 122;
                }

                if (num >= 100 && num < 1000)
                {
                    text.Content = "传输列表(" + num + ")";
                    btnShowP.Width = 130;
                }

                if (num >= 1000)
                {
                    text.Content = "传输列表(999+)";
                    btnShowP.Width = 140;
                }

                bdDownHead.Visibility = Visibility.Visible;
                evTransport = 3;

                // A new download thread is created only when the downloader reports "IDLE". It is
                // started with an empty string argument and downMode 2. When the downloader is
                // busy, no thread is started here.
                if (Download.downloadState == "IDLE")
                {
                    Download.downMode = 2;
                    Download.threadDownload = new Thread(Download.DownloadMain);
                    Download.threadDownload.Start("");
                }
            }

            // Marking the routed Click as handled stops it from bubbling to the list item that
            // hosts the button.
            e.Handled = true;
        }

        private void btnFilesListDel_Click(object sender, RoutedEventArgs e)
        {
            // Folders (FileType 0) are tagged ",2" and files ",1" after the ID, for example
            // "abc,2". This combined string is handed to the dialog as fileIDs for the DeleteFile
            // handler.
            FileInfo file = (FileInfo)((System.Windows.Controls.Button)(e.OriginalSource)).DataContext;

            string curFileID = "";
            string tipsContent = "";

            if (file.FileType == 0)
            {
                curFileID = file.FileID + ",2";
                tipsContent = "是否确认删除该文件夹？";
            }
            else
            {
                curFileID = file.FileID + ",1";
                tipsContent = "是否确认删除该文件？";
            }

            // A fresh dialog goes into the shared mbWindow field on each click. Its properties are
            // set before InitFormContent, and DeleteFile is attached before the modal ShowDialog
            // call, so the handler is in place for the whole lifetime of the dialog.
            mbWindow = new MessageBoxWindow();
            mbWindow.winWidth = 360;
            mbWindow.tipsType = (int)MessageBoxType.SureAndCancel;
            mbWindow.evType = "delete";
            mbWindow.tipsIconUrl = string.Format(@"{0}\Images\errorTipsIcon.png", System.Windows.Forms.Application.StartupPath);
            mbWindow.tipsContent = tipsContent;
            mbWindow.fileIDs = curFileID;
            mbWindow.InitFormContent();
            mbWindow.HandleMethod += DeleteFile;
            mbWindow.Owner = this;
            mbWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            mbWindow.ShowDialog();

            e.Handled = true;
        }

        private void btnFilesListEdit_Click(object sender, RoutedEventArgs e)
        {
            FileInfo file = (FileInfo)((System.Windows.Controls.Button)(e.OriginalSource)).DataContext;

            // Folders and files use separate rename dialogs. Their callbacks (UpdateFolder and
            // UpdateFile) report errors back into the same dialog fields u_folder_dialogs and
            // u_file_dialogs.
            if (file.FileType == 0)
            {
                u_folder_dialogs = new UpdateFolderWindow();
                u_folder_dialogs.FolderID = file.FileID;
                u_folder_dialogs.FolderName = file.FileName;
                u_folder_dialogs.SetFolderName += UpdateFolder;
                u_folder_dialogs.Owner = this;
                u_folder_dialogs.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                u_folder_dialogs.InitPageContent();
                u_folder_dialogs.ShowDialog();
            }
            else
            {
                u_file_dialogs = new UpdateFileWindow();
                u_file_dialogs.FileID = file.FileID;
                // The name is split at the last dot so the user edits only the base part and the
                // suffix is kept apart. For example, "a.b.txt" gives "a.b" and ".txt"; "notes"
                // gives "notes" and "".
                int dotIndex = file.FileName.LastIndexOf(".");
                u_file_dialogs.FileName = dotIndex < 0 ? file.FileName : file.FileName.Substring(0, dotIndex);
                u_file_dialogs.Suffix = dotIndex < 0 ? "" : file.FileName.Substring(dotIndex);
                u_file_dialogs.SetFileName += UpdateFile;
                u_file_dialogs.Owner = this;
                u_file_dialogs.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                u_file_dialogs.InitPageContent();
                u_file_dialogs.ShowDialog();
            }
        }

        /// <summary>
        /// Opens an in-app preview for a fixed set of extensions, or shows a "not supported yet"
        /// message for anything else. Every exception in this method, including ones thrown while
        /// building the URL or showing a dialog, is swallowed by the empty catch.
        /// </summary>
        private void DoShowPreView(string filePath, string fileName)
        {
            try
            {
                fileName = fileName.ToLower();
                // The extension is taken after the last dot of the lower-cased name. A name
                // without a dot yields the whole name, which then fails the whitelist and gets the
                // unsupported message.
                string fileFix = fileName.Substring(fileName.LastIndexOf(".") + 1, fileName.Length - fileName.LastIndexOf(".") - 1);

                if (fileFix == "txt" || fileFix == "pdf" || fileFix == "doc" || fileFix == "docx" || fileFix == "ppt" || fileFix == "pptx" || fileFix == "xls" || fileFix == "xlsx"
                    || fileFix == "mp3" || fileFix == "mp4" || fileFix == "png" || fileFix == "jpg" || fileFix == "bmp" || fileFix == "gif" || fileFix == "html" || fileFix == "htm"
                    || fileFix == "wmv" || fileFix == "wma" || fileFix == "flv" || fileFix == "m4a" || fileFix == "avi")
                {
                    // The path is lower-cased and its first UserID.Length + 1 characters are
                    // removed, so it is expected to start with the user ID and one separator. With
                    // UserID "42", "42/docs/a.txt" becomes "docs/a.txt". A shorter path makes
                    // Substring throw, which the catch swallows.
                    filePath = filePath.ToLower().Substring(PublicClass.userInfo.UserID.Length + 1); //临时处理
                    // The trailing '/' is trimmed from the service address so the appended path
                    // does not get a double slash. The path and the file name are escaped
                    // separately and joined with an unescaped "|", so a "|" inside either part
                    // cannot be mistaken for the separator.
                    string url = PublicClass.addrPersonalDiskWS.TrimEnd(new char[] { '/' })
                        + "/SysMgr/PersonDisk/Preview.aspx?lg_tk=" + PublicClass.userInfo.Token + "&fileinfo=" + Uri.EscapeDataString(filePath) + "|" + Uri.EscapeDataString(fileName);
                    pre_dialogs = new PreViewWindow();
                    pre_dialogs.Owner = this;
                    pre_dialogs.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    pre_dialogs.ShowUrl(url, fileName);
                    pre_dialogs.ShowDialog();
                    // The field is cleared only after the modal preview has closed.
                    pre_dialogs = null;
                }
                else
                {
                    mbWindow = new MessageBoxWindow();
                    mbWindow.winWidth = 420;
                    mbWindow.tipsType = 2;
                    mbWindow.tipsIconUrl = string.Format(@"{0}\Images\errorTipsIcon.png", System.Windows.Forms.Application.StartupPath);
                    mbWindow.tipsContent = "该类文件暂不支持预览，敬请期待!";
                    mbWindow.InitFormContent();
                    mbWindow.Owner = this;
                    mbWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    mbWindow.ShowDialog();
                }
            }
            catch { }
        }

        /// <summary>
        /// ListView平铺视图双击选项事件
        /// </summary>
        private void TilingItem_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a double-click made while the left button is pressed is acted on; other buttons
            // fall through to setting Handled.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                FileInfo item = (FileInfo)((System.Windows.Controls.ListViewItem)(sender)).Content;
                // A folder is entered by clearing the selection and resetting the sort to the
                // default UpdateTime order. The new folderID is stored before DealOperateOrder and
                // before the breadcrumbs are rebuilt.
                if (item.FileType == 0)
                {
                    operateFiles.Clear();
                    PublicClass.sortFlag = "Default";
                    commonSortMethod("UpdateTime", false);
                    PublicClass.folderID = item.FileID;
                    PublicClass.DealOperateOrder();

                    navList.Clear();
                    // When getMode is 1, the opened folder is appended to the existing
                    // PublicClass.navList. Otherwise the whole breadcrumb chain is rebuilt from
                    // the server's GetParentNode response.
                    if (PublicClass.getMode == 1)
                    {
                        ////Brower根目录
                        PublicClass.AddNavTab(PublicClass.folderID, item.FileName);
                        PublicClass.navTabIndex++;
                    }
                    else
                    {
                        ////获取所有祖父节点，并排序
                        IList<MainNavFolder> root = DataHandle.CommonRequest<MainNavFolder>("method=GetParentNode" + "&token=" + PublicClass.userInfo.Token
                                + "&params=" + PublicClass.folderID);

                        PublicClass.navList.Clear();
                        PublicClass.navTabIndex = 0;
                        // A null response or an empty Data array leaves PublicClass.navList empty,
                        // so no breadcrumb tabs follow. The Data array is walked from its last
                        // entry to its first, and each folder name is unescaped before it is
                        // added.
                        if (root != null)
                        {
                            if (root[0].Data != null && root[0].Data.Length > 0)
                            {
                                for (int i = root[0].Data.Length - 1; i >= 0; i--)
                                {
                                    PublicClass.AddNavTab(root[0].Data[i].FolderID, Uri.UnescapeDataString(root[0].Data[i].FolderName));
                                    PublicClass.navTabIndex++;
                                }
                            }
                        }
                    }

                    // Breadcrumbs beyond navMaxItemCount are folded into one leading "..." tab.
                    // Example: with 8 entries and a maximum of 5, removeNum is 3. The first three
                    // names form the tooltip "A/B/C" on a tab with FolderID "-1", and entries 3 to
                    // 7 are shown.
                    int removeNum = PublicClass.navList.Count - PublicClass.navMaxItemCount;
                    removeNum = removeNum > 0 ? removeNum : 0;
                    if (removeNum > 0)
                    {
                        navList.Clear();
                        ////生成toolTip
                        string toolTips = "";
                        for (int i = 0; i < removeNum; i++)
                        {
                            // The last collapsed name gets no trailing "/", so the tooltip never
                            // ends with a separator.
                            if (i == removeNum - 1)
                            {
                                toolTips += PublicClass.navList[i].FolderName;
                            }
                            else
                            {
                                toolTips += PublicClass.navList[i].FolderName + "/";
                            }
                        }
                        navList.Add(new NavTab() { FolderID = "-1", FolderName = "...", ToolTips = toolTips });
                    }

                    for (int ii = removeNum; ii < PublicClass.navList.Count; ii++)
                    {
                        string name = PublicClass.navList[ii].FolderName;
                        // Visible tab names are cut to four characters plus "..". For example,
                        // "Documents" is shown as "Docu..", while the full text stays available
                        // through the ToolTips copied from PublicClass.navList.
                        name = name.Length > 4 ? name.Substring(0, 4) + ".." : name;

                        navList.Add(new NavTab() { FolderID = PublicClass.navList[ii].FolderID, FolderName = name, ToolTips = PublicClass.navList[ii].ToolTips, Index = PublicClass.navList[ii].Index });
                    }

                    listPath.Visibility = Visibility.Visible;
                    tbOpShow.Visibility = Visibility.Hidden;
                    CommonReload(1);
                }
                else   //预览
                {
                    // Returning here skips the e.Handled assignment below, so a preview
                    // double-click is left unhandled.
                    DoShowPreView(item.FilePath, item.FileName);
                    return;
                }
            }
            e.Handled = true;
        }

        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumn column = null;
            // A click whose OriginalSource is not a GridViewColumnHeader makes the cast throw. The
            // exception is caught, column stays null, and the click is ignored.
            try
            {
                column = ((GridViewColumnHeader)(e.OriginalSource)).Column;
            }
            catch
            {
            }
            if (column != null)
            {
                // The three sort-arrow images are looked up by name inside filesListView. Only the
                // arrow of the active field is kept visible.
                Image fileNameSortImg = GetChildObject<Image>(filesListView, "FileNameSortImg");
                Image fileSizeSortImg = GetChildObject<Image>(filesListView, "FileSizeSortImg");
                Image updateTimeSortImg = GetChildObject<Image>(filesListView, "UpdateTimeSortImg");

                // The header is expected to be a StackPanel whose Tag names the sort field. The
                // checkmarks in both list views' context menus are synced so only the clicked
                // field is checked.
                switch (((StackPanel)column.Header).Tag.ToString())
                {
                    case "FileName":
                        menuItem_sort_fileName_listView1.IsChecked = true;
                        menuItem_sort_fileSize_listView1.IsChecked = false;
                        menuItem_sort_updateTime_listView1.IsChecked = false;
                        menuItem_sort_fileName_listView2.IsChecked = true;
                        menuItem_sort_fileSize_listView2.IsChecked = false;
                        menuItem_sort_updateTime_listView2.IsChecked = false;
                        // Clicking the field already sorted on toggles DESC and ASC and swaps the
                        // arrow image. Clicking a different field always starts at DESC and hides
                        // the other arrows. Example: two clicks on FileName from another field
                        // give DESC, then ASC.
                        if (PublicClass.sortFlag.Equals("FileName"))
                        {
                            if (PublicClass.sortValue.Equals("DESC"))
                            {
                                fileNameSortImg.Source = new BitmapImage(new Uri(string.Format(@"{0}/Images/ascIcon.png", System.Windows.Forms.Application.StartupPath)));
                                PublicClass.sortValue = "ASC";
                            }
                            else
                            {
                                fileNameSortImg.Source = new BitmapImage(new Uri(string.Format(@"{0}/Images/descIcon.png", System.Windows.Forms.Application.StartupPath)));
                                PublicClass.sortValue = "DESC";
                            }
                        }
                        else
                        {
                            PublicClass.sortFlag = "FileName";
                            PublicClass.sortValue = "DESC";
                            fileNameSortImg.Source = new BitmapImage(new Uri(string.Format(@"{0}/Images/descIcon.png", System.Windows.Forms.Application.StartupPath)));
                            fileNameSortImg.Visibility = Visibility.Visible;
                            fileSizeSortImg.Visibility = Visibility.Collapsed;
                            updateTimeSortImg.Visibility = Visibility.Collapsed;
                        }
                        break;
                    case "FileSize":
                        menuItem_sort_fileName_listView1.IsChecked = false;
                        menuItem_sort_fileSize_listView1.IsChecked = true;
                        menuItem_sort_updateTime_listView1.IsChecked = false;
                        menuItem_sort_fileName_listView2.IsChecked = false;
                        menuItem_sort_fileSize_listView2.IsChecked = true;
                        menuItem_sort_updateTime_listView2.IsChecked = false;
                        if (PublicClass.sortFlag.Equals("FileSize"))
                        {
                            if (PublicClass.sortValue.Equals("DESC"))
                            {
                                fileSizeSortImg.Source = new BitmapImage(new Uri(string.Format(@"{0}/Images/ascIcon.png", System.Windows.Forms.Application.StartupPath)));
                                PublicClass.sortValue = "ASC";
                            }
                            else
                            {
                                fileSizeSortImg.Source = new BitmapImage(new Uri(string.Format(@"{0}/Images/descIcon.png", System.Windows.Forms.Application.StartupPath)));
                                PublicClass.sortValue = "DESC";
                            }
                        }
                        else
                        {
                            PublicClass.sortFlag = "FileSize";
                            PublicClass.sortValue = "DESC";
                            fileSizeSortImg.Source = new BitmapImage(new Uri(string.Format(@"{0}/Images/descIcon.png", System.Windows.Forms.Application.StartupPath)));
                            fileNameSortImg.Visibility = Visibility.Collapsed;
                            fileSizeSortImg.Visibility = Visibility.Visible;
                            updateTimeSortImg.Visibility = Visibility.Collapsed;
                        }
                        break;
                    case "UpdateTime":
                        menuItem_sort_fileName_listView1.IsChecked = false;
                        menuItem_sort_fileSize_listView1.IsChecked = false;
                        menuItem_sort_updateTime_listView1.IsChecked = true;
                        menuItem_sort_fileName_listView2.IsChecked = false;
                        menuItem_sort_fileSize_listView2.IsChecked = false;
                        menuItem_sort_updateTime_listView2.IsChecked = true;
                        if (PublicClass.sortFlag.Equals("UpdateTime"))
                        {
                            if (PublicClass.sortValue.Equals("DESC"))
                            {
                                updateTimeSortImg.Source = new BitmapImage(new Uri(string.Format(@"{0}/Images/ascIcon.png", System.Windows.Forms.Application.StartupPath)));
                                PublicClass.sortValue = "ASC";
                            }
                            else
                            {
                                updateTimeSortImg.Source = new BitmapImage(new Uri(string.Format(@"{0}/Images/descIcon.png", System.Windows.Forms.Application.StartupPath)));
                                PublicClass.sortValue = "DESC";
                            }
                        }
                        else
                        {
                            PublicClass.sortFlag = "UpdateTime";
                            PublicClass.sortValue = "DESC";
                            updateTimeSortImg.Source = new BitmapImage(new Uri(string.Format(@"{0}/Images/descIcon.png", System.Windows.Forms.Application.StartupPath)));
                            fileNameSortImg.Visibility = Visibility.Collapsed;
                            fileSizeSortImg.Visibility = Visibility.Collapsed;
                            updateTimeSortImg.Visibility = Visibility.Visible;
                        }
                        break;
                }

                // The operation hint is cleared only when the search box is empty (after trimming)
                // and selectIndex is 1. It is cleared before the list is reloaded with the new
                // PublicClass sort settings.
                if (string.IsNullOrEmpty(tbSearch.Text.Trim()) && selectIndex == 1)
                {
                    tbOpShow.Text = "";
                    tbOpShow.Visibility = Visibility.Hidden;
                }

                CommonReload(3);
            }
        }

        /// <summary>
        /// 修改文件夹名称
        /// </summary>
        public void UpdateFolder(string folderID, string folderName)
        {
            // A name that is empty after trimming is rejected before the pattern check, with the
            // canotEmpty error shown in the rename dialog.
            if (string.IsNullOrEmpty(folderName.Trim()))
            {
                u_folder_dialogs.ShowErrorTips((int)ErrorFlag.canotEmpty);
                return;
            }

            //验证
            Regex r = new Regex("^[^\\\\\\/:*?\\\"<>|]+$");
            // The pattern needs at least one character and rejects any of \ / : * ? " < > |. It is
            // tested against the untrimmed input, while the trimmed name is what gets sent. For
            // example, "a:b" fails with canotUseParticular.
            if (r.Match(folderName).Success)
            {
                // The trimmed name is URL-escaped twice, so a space becomes "%20" and then
                // "%2520". Only a success code closes the dialog, clears the selection and
                // reloads. Any other code is passed back to the dialog to display.
                int state = DataHandle.UpdateFolderName(folderID, Uri.EscapeDataString(Uri.EscapeDataString(folderName.Trim())));
                if (state == (int)ErrorFlag.success)
                {
                    u_folder_dialogs.CloseWindowForm();
                    operateFiles.Clear();
                    CommonReload(2);
                }
                else
                {
                    u_folder_dialogs.ShowErrorTips(state);
                }
            }
            else
            {
                u_folder_dialogs.ShowErrorTips((int)ErrorFlag.canotUseParticular);
            }
        }

        /// <summary>
        /// 修改文件名称
        /// </summary>
        public void UpdateFile(string fileID, string fileName)
        {
            // Same checks as UpdateFolder: empty after trimming gives canotEmpty, and a forbidden
            // character gives canotUseParticular. Both are reported through u_file_dialogs.
            if (string.IsNullOrEmpty(fileName.Trim()))
            {
                u_file_dialogs.ShowErrorTips((int)ErrorFlag.canotEmpty);
                return;
            }

            //验证
            Regex r = new Regex("^[^\\\\\\/:*?\\\"<>|]+$");
            if (r.Match(fileName).Success)
            {
                // The name is double-escaped just like folder names. On success the dialog closes,
                // the selection is cleared and the list reloads; otherwise the returned code is
                // shown.
                int state = DataHandle.UpdateFileInfo(fileID, Uri.EscapeDataString(Uri.EscapeDataString(fileName.Trim())));
                if (state == (int)ErrorFlag.success)
                {
                    u_file_dialogs.CloseWindowForm();
                    operateFiles.Clear();
                    CommonReload(2);
                }
                else
                {
                    u_file_dialogs.ShowErrorTips(state);
                }
            }
            else
            {
                u_file_dialogs.ShowErrorTips((int)ErrorFlag.canotUseParticular);
            }
        }

        #region 传输界面按钮操作

        private void btnListOp_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the upload FileID. The loop does not break, so if the ID
            // appears more than once, curFile ends up as the last match.
            string fileID = ((System.Windows.Controls.Button)(e.OriginalSource)).Tag.ToString();

            UploadFile curFile = null;
            int num = 0;
            for (int i = 0; i < Upload.filesList.Count; i++)
            {
                if (Upload.filesList[i].FileID.Equals(fileID))
                {
                    curFile = Upload.filesList[i];
                }

                if (Upload.filesList[i].State == "UPLOADING" || Upload.filesList[i].State == "INQUEUE")
                {
                    num++;
                }
            }

            // Items whose state starts with "ERROR" ignore the button. The matching display row is
            // looked up by the same FileID in uploadFilesList.
            if (curFile != null && !curFile.State.StartsWith("ERROR"))
            {
                UploadFileInfo info = null;
                for (int i = 0; i < uploadFilesList.Count; i++)
                {
                    if (uploadFilesList[i].FileID.Equals(fileID))
                    {
                        info = uploadFilesList[i];
                        break;
                    }
                }

                // Pausing the file that is actively uploading resets the reported speed to zero.
                if (curFile.State.Equals("UPLOADING"))
                {
                    Upload.speed = 0;
                }

                // Queued or uploading items are paused and their row switches to the start look.
                // If no row still shows 上传中..., the bulk button flips to "全部开始" with Tag "0",
                // which is the Tag btnAllOperate_Upload_Click reads to choose between resume and
                // pause.
                if (curFile.State.Equals("INQUEUE") || curFile.State.Equals("UPLOADING"))
                {
                    Upload.StopUpload(fileID);
                    info.OperateImg = "Images/btnPause.png";
                    info.OperateImgHover = "Images/btnPause_Click.png";
                    info.OperateTips = "开始";
                    info.State = "暂停中...";

                    //判断是否需要显示全部暂停
                    bool canShowOpAll = false;
                    for (int i = 0; i < uploadFilesList.Count; i++)
                    {
                        if (uploadFilesList[i].State == "上传中...")
                        {
                            canShowOpAll = true;
                            break;
                        }
                    }
                    if (canShowOpAll == false)
                    {
                        TextBlock stateText = GetChildObject<TextBlock>(btnAllOperate_Upload, "tb");
                        btnAllOperate_Upload.Tag = "0";
                        stateText.Text = "全部开始";
                    }
                }
                else
                {
                    // Resuming restarts the progress timer. The row reads 上传中... when nothing is
                    // current or when this file is the current Upload.file; otherwise it waits in
                    // the queue.
                    uploadTimer.Start();
                    info.OperateImg = "Images/btnContinue.png";
                    info.OperateImgHover = "Images/btnContnue_Click.png";
                    info.OperateTips = "暂停";

                    if (Upload.file == null)
                    {
                        info.State = "上传中...";
                    }
                    else if (info.FileID.Equals(Upload.file.FileID))
                    {
                        info.State = "上传中...";
                    }
                    else
                    {
                        info.State = "等待上传中...";
                    }

                    Upload.isCutDown = false;

                    // When the uploader is "IDLE", a new thread is started with this FileID and
                    // uploadMode 2. Otherwise the running loop is asked to pick the file up
                    // through StartUpload. In both cases the bulk button then reads "全部暂停" with
                    // Tag "1".
                    if (Upload.uploadState == "IDLE")
                    {
                        Upload.uploadMode = 2;
                        Upload.threadUpload = new Thread(Upload.UploadMain);
                        Upload.threadUpload.Start(fileID);
                    }
                    else
                    {
                        Upload.StartUpload(fileID);
                    }
                    TextBlock stateText = GetChildObject<TextBlock>(btnAllOperate_Upload, "tb");
                    btnAllOperate_Upload.Tag = "1";
                    stateText.Text = "全部暂停";
                }
            }
        }

        private void btnListDel_Click(object sender, RoutedEventArgs e)
        {
            string fileID = ((System.Windows.Controls.Button)(e.OriginalSource)).Tag.ToString();

            // Deletion waits for confirmation. The single FileID is stored as fileIDs on the
            // dialog, and btnListDel_Callback is attached before the modal dialog is shown.
            mbWindow = new MessageBoxWindow();
            mbWindow.winWidth = 360;
            mbWindow.tipsType = (int)MessageBoxType.SureAndCancel;
            mbWindow.evType = "delete";
            mbWindow.tipsIconUrl = string.Format(@"{0}\Images\errorTipsIcon.png", System.Windows.Forms.Application.StartupPath);
            mbWindow.tipsContent = "是否确认删除该上传任务？";
            mbWindow.fileIDs = fileID;
            mbWindow.InitFormContent();
            mbWindow.HandleMethod += btnListDel_Callback;
            mbWindow.Owner = this;
            mbWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            mbWindow.ShowDialog();
        }

        private void btnListOpen_Click(object sender, RoutedEventArgs e)
        {
            // The Tag here holds a local file path rather than an ID. Its parent directory is
            // handed to Process.Start, which lets the shell open that folder.
            string filePath = ((System.Windows.Controls.Button)(e.OriginalSource)).Tag.ToString();

            System.IO.FileInfo file = new System.IO.FileInfo(filePath);

            System.Diagnostics.Process.Start(file.DirectoryName);
        }

        #endregion

        #region 传输界面删除、暂停按钮

        private void btnAllOperate_Upload_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button btn = ((System.Windows.Controls.Button)(e.OriginalSource));
            TextBlock stateText = GetChildObject<TextBlock>(btn, "tb");
            // An empty upload list makes the bulk button do nothing, so neither its caption nor
            // its Tag changes.
            if (uploadFilesList.Count != 0)
            {
                // Tag "1" means the bulk button is in pause mode. Pausing zeroes the speed, stops
                // the timer, and calls the no-argument StopUpload. Every row that is neither
                // finished (上传完成) nor failed (上传失败…) is marked paused.
                if (btn.Tag.ToString().Equals("1"))
                {
                    Upload.speed = 0;
                    stateText.Text = "全部开始";
                    btn.Tag = "0";
                    uploadTimer.Stop();
                    Upload.StopUpload();

                    //IDLE状态下选项状态更新
                    if (uploadFilesList.Count > 0)
                    {
                        for (int i = 0; i < uploadFilesList.Count; i++)
                        {
                            if (!uploadFilesList[i].State.Equals("上传完成") && !uploadFilesList[i].State.StartsWith("上传失败"))
                            {
                                uploadFilesList[i].State = "暂停中...";
                                uploadFilesList[i].OperateImg = "Images/btnPause.png";
                                uploadFilesList[i].OperateImgHover = "Images/btnPause_Click.png";
                                uploadFilesList[i].OperateTips = "开始";
                            }
                        }
                    }
                }
                else
                {
                    // Resuming restarts the timer. Rows that are not finished, not failed and not
                    // already uploading are set to waiting, and their IDs are collected so only
                    // those are restarted.
                    stateText.Text = "全部暂停";
                    btn.Tag = "1";
                    uploadTimer.Start();
                    ArrayList uploadIds = new ArrayList();

                    if (uploadFilesList.Count > 0)
                    {
                        for (int i = 0; i < uploadFilesList.Count; i++)
                        {
                            if (!uploadFilesList[i].State.Equals("上传完成") && !uploadFilesList[i].State.StartsWith("上传失败") && !uploadFilesList[i].State.Equals("上传中..."))
                            {
                                uploadFilesList[i].State = "等待上传中...";
                                uploadFilesList[i].OperateImg = "Images/btnContinue.png";
                                uploadFilesList[i].OperateImgHover = "Images/btnContnue_Click.png";
                                uploadFilesList[i].OperateTips = "暂停";
                                uploadIds.Add(uploadFilesList[i].FileID);
                            }
                        }
                    }

                    Upload.isCutDown = false;

                    // An idle uploader gets a new thread with an empty argument and uploadMode 1.
                    // A running one receives a StartUpload call for each collected ID instead.
                    if (Upload.uploadState == "IDLE")
                    {
                        Upload.uploadMode = 1;
                        Upload.threadUpload = new Thread(Upload.UploadMain);
                        Upload.threadUpload.Start("");
                    }
                    else
                    {
                        for (int i = 0; i < uploadIds.Count; i++)
                        {
                            Upload.StartUpload(uploadIds[i].ToString());
                        }
                    }
                }
            }
        }

        private void btnAllCancel_Upload_Click(object sender, RoutedEventArgs e)
        {
            mbWindow = new MessageBoxWindow();
            mbWindow.winWidth = 360;
            mbWindow.tipsType = (int)MessageBoxType.SureAndCancel;
            mbWindow.evType = "delete";
            mbWindow.tipsIconUrl = string.Format(@"{0}\Images\errorTipsIcon.png", System.Windows.Forms.Application.StartupPath);
            mbWindow.tipsContent = "是否确认删除全部上传任务？";
            // fileIDs is set to an empty string. btnAllCancel_Upload_Callback appends every server
            // path to whatever string it receives, so starting empty leaves only the appended
            // paths.
            mbWindow.fileIDs = "";
            mbWindow.InitFormContent();
            mbWindow.HandleMethod += btnAllCancel_Upload_Callback;
            mbWindow.Owner = this;
            mbWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            mbWindow.ShowDialog();
        }

        /// <summary>
        /// 删除ListItem回调函数
        /// </summary>
        /// <param name="fileID"></param>
        public void btnListDel_Callback(string fileID)
        {
            string extendFix = "";
            // The local upload entry is removed first, and its extension is returned through
            // extendFix so the server-side name can be rebuilt.
            Upload.DelUploadFile(fileID, out extendFix);
            // The display row is not removed here; only its index is stored in
            // delIndex_UploadList. If no row matches, that field keeps its previous value.
            for (int i = 0; i < uploadFilesList.Count; i++)
            {
                if (uploadFilesList[i].FileID == fileID)
                {
                    delIndex_UploadList = i;
                    break;
                }
            }

            ////服务器删除
            string paramsStr = PublicClass.userInfo.UserID + "/" + fileID + "." + extendFix;
            PublicClass.HttpPostRequest("doDelete", paramsStr);
        }

        /// <summary>
        /// 删除所有上传任务回调函数
        /// </summary>
        /// <param name="fileID"></param>
        public void btnAllCancel_Upload_Callback(string fileID)
        {
            string extendFix = "";
            for (int i = 0; i < uploadFilesList.Count; i++)
            {
                // Each upload entry is removed locally and its cached record is cleared. Its
                // server path plus a comma is appended to fileID, so two files give
                // "42/f1.zip,42/f2.txt," with a trailing comma.
                Upload.DelUploadFile(uploadFilesList[i].FileID, out extendFix);
                fileID = fileID + PublicClass.userInfo.UserID + "/" + uploadFilesList[i].FileID + "." + extendFix + ",";
                //删除数据库缓存信息
                DataHandle.ClearStoreUploadFileByID(uploadFilesList[i].FileID);
            }

            // The overall byte totals and the total progress display are reset so the next batch
            // starts from zero.
            Upload.totalSize = 0;
            Upload.totalUploadSize = 0;
            totalUploadPercent.Text = "0.00%";
            totalUploadProgress.Width = 0;

            // The display list is emptied before the counter is recomputed, so the count below
            // equals the number of download rows alone.
            uploadFilesList.Clear();
            bdUploadHead.Visibility = Visibility.Collapsed;
            lvUploadFiles.Visibility = Visibility.Collapsed;
            noTransferTips.Visibility = Visibility.Visible;
            noContentTipsWord.Text = "当前没有上传任务～";

            System.Windows.Controls.Label text = GetChildObject<System.Windows.Controls.Label>(btnShowP, "transportText");

            // Same caption and width thresholds as in btnFilesListDown_Click.
            int num = uploadFilesList.Count + downFilesList.Count;
            if (num == 0)
            {
                text.Content = "传输列表";
                btnShowP.Width = 100;
            }

            if (num > 0 && num < 10)
            {
                text.Content = "传输列表(" + num + ")";
                btnShowP.Width = 116;
            }

            if (num >= 10 && num < 100)
            {
                text.Content = "传输列表(" + num + ")";
                btnShowP.Width = 122;
            }

            if (num >= 100 && num < 1000)
            {
                text.Content = "传输列表(" + num + ")";
                btnShowP.Width = 130;
            }

            if (num >= 1000)
            {
                text.Content = "传输列表(999+)";
                btnShowP.Width = 140;
            }

            //服务器删除
            PublicClass.HttpPostRequest("doDelete", fileID);
        }

        #endregion
    }
}
