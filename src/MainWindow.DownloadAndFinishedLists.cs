/*
 * Drives the download list and the finished-transfer list of the transfer panel: pausing and
 * resuming single or all downloads, deleting tasks, opening files, and jumping from a finished
 * upload to its server folder. Row buttons carry the file id or a path in Tag or DataContext.
 * Handlers read the static Download engine state (filesList, file, downloadState, threadDownload,
 * downMode) and then update the bound display rows in downFilesList or finishFilesList. Deletions
 * go in two steps: a MessageBoxWindow receives the ids and a callback through HandleMethod, and
 * that callback removes tasks from the engine, clears the stored records through DataHandle and
 * deletes temp files.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualBasic;

namespace PersonDiskApp
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 下载列表暂停/继续
        /// </summary>
        private void btnDownlistOp_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's Tag holds the file id of its row.
            var opbtn = e.OriginalSource as Button;
            string fileid = opbtn.Tag.ToString();
            DownloadFile df = null;
            int stateCount = 0;
            // Scans the engine's task list for the matching task; the loop doesn't break, so if
            // ids repeat the last match wins.
            for (int i = 0; i < Download.filesList.Count; i++)
            {
                if (Download.filesList[i].FileID.Equals(fileid))
                {
                    df = Download.filesList[i];
                }
                if (Download.filesList[i].State == "SENDING" || Download.filesList[i].State == "INQUEUE")
                {
                    stateCount++;
                }
            }
            if (df != null)
            {
                DownFileInfo info = null;
                // Finds the display row with the same id; its image, tip and state text are
                // rewritten below to mirror the engine.
                for (int i = 0; i < downFilesList.Count; i++)
                {
                    if (downFilesList[i].FileID.Equals(fileid))
                    {
                        info = downFilesList[i];
                    }
                }
                // A task that is sending or queued counts as running, so this click pauses it; any
                // other state is resumed.
                if (df.State.Equals("SENDING") || df.State.Equals("INQUEUE"))
                {
                    Download.Stop(fileid);
                    info.OperateImg = "Images/btnPause.png";
                    info.OperateImgHover = "Images/btnPause_Click.png";
                    info.OperateTips = "开始";
                    info.State = "暂停中...";

                    // After pausing, the flag becomes true as soon as any row still shows
                    // downloading; if none do, the global button switches to "start all" with Tag
                    // "0", which btnAllOperate_Down_Click reads to pick its resume branch.
                    bool isAllStop = false;
                    for (int i = 0; i < downFilesList.Count; i++)
                    {
                        if (downFilesList[i].State == "下载中...")
                        {
                            isAllStop = true;
                            break;
                        }
                    }
                    if (!isAllStop)
                    {
                        TextBlock tb = GetChildObject<TextBlock>(btnAllOperate_Down, "tb");
                        btnAllOperate_Down.Tag = "0";
                        tb.Text = "全部开始";
                    }
                }
                else
                {
                    // Resume branch: the row gets the continue icons and the tip "pause", the
                    // inverse of the pause branch above.
                    info.OperateImg = "Images/btnContinue.png";
                    info.OperateImgHover = "Images/btnContnue_Click.png";
                    info.OperateTips = "暂停";

                    // The row shows downloading when no file is current in the engine or this task
                    // is the current one; otherwise it shows waiting behind Download.file.
                    if (Download.file == null || df.FileID.Equals(Download.file.FileID))
                    {
                        info.State = "下载中...";
                    }
                    else
                    {
                        info.State = "等待下载中...";
                    }

                    // When the engine is idle, a new worker thread runs DownloadMain with this id
                    // as its argument and downMode 2; when it is busy, the id is handed to
                    // Download.Start instead.
                    if (Download.downloadState == "IDLE")
                    {
                        Download.downMode = 2;
                        Download.threadDownload = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(Download.DownloadMain));
                        Download.threadDownload.Start(fileid);
                    }
                    else
                    {
                        Download.Start(fileid);
                    }

                    // Any resume leaves at least one task active, so the global button switches to
                    // "pause all" with Tag "1".
                    TextBlock tb = GetChildObject<TextBlock>(btnAllOperate_Down, "tb");
                    btnAllOperate_Down.Tag = "1";
                    tb.Text = "全部暂停";
                }
            }
        }
        /// <summary>
        /// 下载列表删除
        /// </summary>
        private void btnDownlistDel_Click(object sender, RoutedEventArgs e)
        {
            // The task isn't deleted here; the id goes to the dialog in fileIDs and
            // btnDownlistDel_Callback is registered as its HandleMethod, which receives a file id
            // string.
            var cancelbtn = e.OriginalSource as Button;
            string fileid = cancelbtn.Tag.ToString();
            mbWindow = new MessageBoxWindow();
            mbWindow.winWidth = 360;
            mbWindow.tipsType = (int)MessageBoxType.SureAndCancel;
            mbWindow.evType = "delete";
            // The icon path is built from the WinForms startup directory, so it resolves beside
            // the executable.
            mbWindow.tipsIconUrl = string.Format("{0}\\Images\\errorTipsIcon.png", System.Windows.Forms.Application.StartupPath);
            mbWindow.tipsContent = "是否确认删除该下载任务？";
            mbWindow.fileIDs = fileid;
            mbWindow.InitFormContent();
            mbWindow.HandleMethod += new DeleteHandler(btnDownlistDel_Callback);
            mbWindow.Owner = this;
            mbWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog is modal, centred on this window as its owner.
            mbWindow.ShowDialog();
        }

        /// <summary>
        /// 下载列表打开
        /// </summary>
        private void btnDownlistOpen_Click(object sender, RoutedEventArgs e)
        {
            var openbtn = e.OriginalSource as Button;
            // Here Tag holds a local file path, which Process.Start opens with the shell's
            // associated program.
            string filePath = openbtn.Tag.ToString();

            System.Diagnostics.Process.Start(filePath);
        }
        /// <summary>
        /// 下载列表全部暂停/开始
        /// </summary>
        private void btnAllOperate_Down_Click(object sender, RoutedEventArgs e)
        {
            var btn = e.OriginalSource as Button;
            TextBlock tb = GetChildObject<TextBlock>(btn, "tb");

            // With no rows, the method returns before the button text or Tag change.
            if (downFilesList.Count <= 0)
                return;

            // Tag "1" means downloads are running and the click pauses all; any other value
            // resumes all.
            if (btn.Tag.ToString().Equals("1"))
            {
                tb.Text = "全部开始";
                btn.Tag = "0";
                // The in-flight web request is aborted first, and any exception from Abort is
                // swallowed so Download.Stop still runs.
                try
                {
                    if (PublicClass.downloadReq != null)
                    {
                        PublicClass.downloadReq.Abort();
                    }
                }
                catch { }
                Download.Stop("");

                if (downFilesList.Count > 0)
                {
                    for (int i = 0; i < downFilesList.Count; i++)
                    {
                        // Completed rows and rows whose state begins with the failure prefix keep
                        // their state; every other row is shown paused.
                        if (!downFilesList[i].State.Equals("下载完成") && !downFilesList[i].State.StartsWith("下载失败"))
                        {
                            downFilesList[i].State = "暂停中...";
                            downFilesList[i].OperateImg = "Images/btnPause.png";
                            downFilesList[i].OperateImgHover = "Images/btnPause_Click.png";
                            downFilesList[i].OperateTips = "开始";
                        }
                    }
                }
            }
            else
            {
                tb.Text = "全部暂停";
                btn.Tag = "1";

                // Collects the ids of the rows to resume; rows already downloading are skipped so
                // they are not started twice.
                ArrayList ids = new ArrayList();
                if (downFilesList.Count > 0)
                {
                    for (int i = 0; i < downFilesList.Count; i++)
                    {
                        if (!downFilesList[i].State.Equals("下载完成")
                            && !downFilesList[i].State.StartsWith("下载失败")
                            && !downFilesList[i].State.Equals("下载中..."))
                        {
                            downFilesList[i].State = "等待下载中...";
                            downFilesList[i].OperateImg = "Images/btnContinue.png";
                            downFilesList[i].OperateImgHover = "Images/btnContnue_Click.png";
                            downFilesList[i].OperateTips = "暂停";

                            ids.Add(downFilesList[i].FileID);
                        }
                    }
                }
                // An idle engine gets one worker thread with downMode 1 and an empty argument; a
                // busy engine gets each collected id through Download.Start.
                if (Download.downloadState == "IDLE")
                {
                    Download.downMode = 1;
                    Download.threadDownload = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(Download.DownloadMain));
                    Download.threadDownload.Start("");
                }
                else
                {
                    for (int i = 0; i < ids.Count; i++)
                    {
                        Download.Start(ids[i].ToString());
                    }
                }
            }
        }
        /// <summary>
        /// 下载列表全部下载-删除
        /// </summary>
        private void btnAllCancel_Down_Click(object sender, RoutedEventArgs e)
        {
            /*整个下载列表都取消*/
            mbWindow = new MessageBoxWindow();
            mbWindow.winWidth = 360;
            mbWindow.tipsType = (int)MessageBoxType.SureAndCancel;
            mbWindow.evType = "delete";
            mbWindow.tipsIconUrl = string.Format("{0}\\Images\\errorTipsIcon.png", System.Windows.Forms.Application.StartupPath);
            mbWindow.tipsContent = "是否确认删除全部下载任务？";
            mbWindow.fileIDs = "";
            mbWindow.InitFormContent();
            mbWindow.HandleMethod += new DeleteHandler(btnAllCancel_Down_Callback);
            mbWindow.Owner = this;
            mbWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            mbWindow.ShowDialog();
        }
        /// <summary>
        /// 下载列表删除执行，由子窗体回调本窗体
        /// </summary>
        /// <param name="fileID"></param>
        public void btnDownlistDel_Callback(string fileID)
        {
            // Download.Delete returns the task's temp file name through the out parameter; it is
            // deleted later off the UI thread.
            string tempName = "";
            Download.Delete(fileID, out tempName);

            // Only the row index is recorded in delIndex_DownList, and the row isn't removed here;
            // with no match, the field keeps its previous value.
            for (int i = 0; i < downFilesList.Count; i++)
            {
                if (downFilesList[i].FileID == fileID)
                {
                    delIndex_DownList = i;
                    break;
                }
            }
            // Temp file deletion runs on a separate thread so disk I/O doesn't block the UI; the
            // name is passed in as the thread argument.
            System.Threading.Thread thread_td = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(delegate(object tName)
            {
                string tempFileName = tName as string;
                PublicClass.DeleteLocalTempFile(tempFileName);
            }));
            thread_td.Start(tempName);
        }
        /// <summary>
        /// 下载列表全部删除执行，由子窗体回调本窗体
        /// </summary>
        /// <param name="fileID"></param>
        public void btnAllCancel_Down_Callback(string fileID)
        {
            // Temp names collect into one '|'-separated string, and the files are deleted only
            // after the list and UI are reset.
            string delTmpFile = "";
            string tmpFileName = "";
            try
            {
                if (PublicClass.downloadReq != null)
                {
                    PublicClass.downloadReq.Abort();
                }
            }
            catch { }
            // Each row is removed from the engine and from the stored records; for example, temp
            // names "a.tmp" and "b.tmp" build "a.tmp|b.tmp|".
            for (int i = 0; i < downFilesList.Count; i++)
            {
                Download.Delete(downFilesList[i].FileID, out tmpFileName);
                delTmpFile += tmpFileName + "|";

                DataHandle.ClearStoreDownFileByID(downFilesList[i].FileID);
            }
            // Overall totals and the progress bar are reset, since no download remains.
            Download.totalSize = 0;
            Download.totalDownSize = 0;
            tbDownPercent.Text = "0.00%";
            totalDownProgress.Width = 0;
            downFilesList.Clear();

            // Because downFilesList is already cleared, count is the number of uploads. Caption
            // and width grow with its digit count: 12 gives "(12)" at width 122, and 1000 or more
            // shows "999+" at width 140.
            Label transportText = GetChildObject<Label>(btnShowP, "transportText");
            int count = uploadFilesList.Count + downFilesList.Count;
            if (count == 0)
            {
                transportText.Content = "传输列表";
                btnShowP.Width = 100;
            }
            if (count > 0 && count < 10)
            {
                transportText.Content = "传输列表(" + count + ")";
                btnShowP.Width = 116;
            }
            if (count >= 10 && count < 100)
            {
                transportText.Content = "传输列表(" + count + ")";
                btnShowP.Width = 122;
            }
            if (count >= 100 && count < 1000)
            {
                transportText.Content = "传输列表(" + count + ")";
                btnShowP.Width = 130;
            }
            if (count >= 1000)
            {
                transportText.Content = "传输列表(999+)";
                btnShowP.Width = 140;
            }


            // The empty download list is hidden and the empty-state tip is shown in its place.
            bdDownHead.Visibility = System.Windows.Visibility.Collapsed;
            lvDownFiles.Visibility = System.Windows.Visibility.Collapsed;
            noTransferTips.Visibility = System.Windows.Visibility.Visible;
            noContentTipsWord.Text = "当前没有下载任务～";

            // The trailing '|' leaves an empty last element, which is skipped; missing files are
            // skipped and delete errors ignored, so one locked file doesn't stop the rest.
            string[] delFileArr = delTmpFile.Split('|');
            for (int i = 0; i < delFileArr.Length; i++)
            {
                if (delFileArr[i] == "") continue;

                if (System.IO.File.Exists(delFileArr[i]))
                {
                    try
                    {
                        System.IO.File.Delete(delFileArr[i]);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// 传输列表打开
        /// </summary>
        private void btnListOpen_Finish_Click(object sender, RoutedEventArgs e)
        {
            var openbtn = e.OriginalSource as Button;
            // The row's DataContext supplies the FinishFileInfo whose FilePath and TypeContent
            // decide the action.
            FinishFileInfo fi = openbtn.DataContext as FinishFileInfo;
            // For finished uploads FilePath holds a server folder id, and the main file view
            // navigates there; for other entries it is a local path opened by the shell.
            if (fi.TypeContent.Equals("上传完成"))
            {
                string folderID = fi.FilePath;
                // Leaves the transfer view and shows the file list.
                btnShowP.Visibility = System.Windows.Visibility.Visible;
                btnHideP.Visibility = System.Windows.Visibility.Hidden;
                gFileList.Visibility = System.Windows.Visibility.Visible;
                gTransView.Visibility = System.Windows.Visibility.Hidden;
                PublicClass.folderID = folderID;

                // If another category was selected, selection and operateFiles are reset and the
                // "all" category is selected with getMode 1 and fileType 0.
                if (selectIndex != 1)
                {
                    operateFiles.Clear();
                    ClearSelectedActive();
                    btnAll.Style = FindResource("FirstLevel_Selected") as Style;
                    PublicClass.getMode = 1;
                    PublicClass.fileType = 0;
                    selectIndex = 1;
                }
                // Asks the server for the folder's parent chain, passing the user token and the
                // folder id.
                var navs = DataHandle.CommonRequest<MainNavFolder>(string.Format("method=GetParentNode&token={0}&params={1}", PublicClass.userInfo.Token, PublicClass.folderID));
                PublicClass.navList.Clear();
                PublicClass.navTabIndex = 0;
                navList.Clear();
                // Data is walked from last to first, so tabs are added in reverse of response
                // order; navTabIndex counts the tabs added.
                if (navs != null && navs[0].Data != null && navs[0].Data.Length > 0)
                {
                    for (int i = navs[0].Data.Length - 1; i >= 0; i--)
                    {
                        PublicClass.AddNavTab(navs[0].Data[i].FolderID, Uri.UnescapeDataString(navs[0].Data[i].FolderName));
                        PublicClass.navTabIndex++;
                    }
                }

                // Only the last four tabs are shown, and earlier ones fold into a "..." tab with
                // id "-1" whose tooltip joins their names with '/'. With 6 tabs, startIndex is 2:
                // tabs 0–1 form the tooltip "A/B" and tabs 2–5 are shown.
                int startIndex = PublicClass.navList.Count - 4;
                startIndex = startIndex > 0 ? startIndex : 0;
                if (startIndex > 0)
                {
                    navList.Clear();
                    string toolTip = "";
                    for (int i = 0; i < startIndex; i++)
                    {
                        if (i == startIndex - 1) toolTip += PublicClass.navList[i].FolderName;
                        else toolTip += PublicClass.navList[i].FolderName + "/";
                    }
                    navList.Add(new NavTab { FolderID = "-1", FolderName = "...", ToolTips = toolTip });
                }
                for (int i = startIndex; i < PublicClass.navList.Count; i++)
                {
                    string folderName = PublicClass.navList[i].FolderName;
                    // Names over four characters are cut to four plus "..", so "Documents" becomes
                    // "Docu..".
                    folderName = folderName.Length > 4 ? folderName.Substring(0, 4) + ".." : folderName;
                    navList.Add(new NavTab
                    {
                        FolderID = PublicClass.navList[i].FolderID,
                        FolderName = folderName,
                        ToolTips = PublicClass.navList[i].ToolTips,
                        Index = PublicClass.navList[i].Index
                    });
                }
                listPath.Visibility = Visibility.Visible;
                tbOpShow.Visibility = Visibility.Collapsed;
                // The path bar is shown instead of the operation text before the file list
                // reloads.
                CommonReload(2);
            }
            else
            {
                // If the shell can't open the path, an error dialog tells the user the local
                // folder was deleted or renamed.
                try
                {
                    System.Diagnostics.Process.Start(fi.FilePath);
                }
                catch
                {
                    mbWindow = new MessageBoxWindow();
                    mbWindow.winWidth = 460;
                    mbWindow.tipsType = 2;
                    mbWindow.tipsIconUrl = string.Format("{0}\\Images\\errorTipsIcon.png", System.Windows.Forms.Application.StartupPath);
                    mbWindow.tipsContent = "本地文件夹已被删除（或重命名），无法定位！";
                    mbWindow.InitFormContent();
                    mbWindow.Owner = this;
                    mbWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    mbWindow.ShowDialog();
                }
            }
        }
        /// <summary>
        /// 传输列表删除
        /// </summary>
        private void btnDel_Finish_Click(object sender, RoutedEventArgs e)
        {
            var del = e.OriginalSource as Button;
            FinishFileInfo fi = del.DataContext as FinishFileInfo;

            // Removes the first row with the clicked id and clears its stored record from the
            // upload or download store, chosen by TypeContent.
            for (int i = 0; i < finishFilesList.Count; i++)
            {
                if (finishFilesList[i].FileID == fi.FileID)
                {
                    finishFilesList.RemoveAt(i);
                    if (fi.TypeContent.Equals("上传完成"))
                    {
                        DataHandle.ClearStoreUploadFileByID(fi.FileID);
                    }
                    else
                    {
                        DataHandle.ClearStoreDownFileByID(fi.FileID);
                    }
                    break;
                }
            }
            // The counter is decremented by parsing its own text, and this runs even when no row
            // matched.
            tbFileCount.Text = (Convert.ToInt32(tbFileCount.Text) - 1).ToString();

            // Once the last row is gone, the list is hidden and the empty-state tip is shown.
            if (finishFilesList.Count == 0)
            {
                bdFinishHead.Visibility = System.Windows.Visibility.Collapsed;
                lvFinishFiles.Visibility = System.Windows.Visibility.Collapsed;
                noTransferTips.Visibility = System.Windows.Visibility.Visible;
                noContentTipsWord.Text = "当前没有上传/下载记录～";
            }
        }

        /// <summary>
        /// 传输列表全部下载-删除
        /// </summary>
        private void btnAllCancel_Finish_Click(object sender, RoutedEventArgs e)
        {

            // Same confirmation pattern with empty fileIDs; btnAllCancel_Finish_Callback doesn't
            // use its argument.
            mbWindow = new MessageBoxWindow();
            mbWindow.winWidth = 360;
            mbWindow.tipsType = (int)MessageBoxType.SureAndCancel;
            mbWindow.evType = "delete";
            mbWindow.tipsIconUrl = string.Format("{0}\\Images\\errorTipsIcon.png", System.Windows.Forms.Application.StartupPath);
            mbWindow.tipsContent = "是否确认删除全部上传/下载记录？";
            mbWindow.fileIDs = "";
            mbWindow.InitFormContent();
            mbWindow.HandleMethod += new DeleteHandler(btnAllCancel_Finish_Callback);
            mbWindow.Owner = this;
            mbWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            mbWindow.ShowDialog();
        }
        /// <summary>
        /// 传输列表全部删除执行，由子窗体回调本窗体
        /// </summary>
        /// <param name="fileID"></param>
        public void btnAllCancel_Finish_Callback(string fileID)
        {
            // Clears the display rows, shows the empty tip, then clears both stores and zeroes the
            // counter.
            finishFilesList.Clear();
            bdFinishHead.Visibility = System.Windows.Visibility.Collapsed;
            lvFinishFiles.Visibility = System.Windows.Visibility.Collapsed;
            noTransferTips.Visibility = System.Windows.Visibility.Visible;
            noContentTipsWord.Text = "当前没有上传/下载记录～";

            DataHandle.ClearStoreDownFile(1);
            DataHandle.ClearStoreUploadFile(1);
            tbFileCount.Text = "0";
        }

        private void filesTilingView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
