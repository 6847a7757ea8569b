/*
 * Runs the main window's transfer panel and provides helpers for searching the WPF visual tree.
 * The search helpers walk the tree depth-first, applying templates where needed. They find a
 * parent, the first descendant matching a type, a property value, a name or a tag, or every
 * descendant with a name; ChangeObjectStyle restyles matches the same way. Three tab handlers
 * choose which of the upload, download and finished lists is visible and record the choice in
 * evTransport. Two timer ticks poll the shared Upload and Download state, update the rows of
 * uploadFilesList and downFilesList, move finished rows to the front of finishFilesList, apply the
 * deferred deletions held in delIndex_UploadList and delIndex_DownList, and resize the
 * transfer-count button, while the checkbox handlers keep cbList, operateFiles and the select-all
 * button in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.IO;
using System.Collections;
using System.Windows.Threading;
using PersonDiskApp;

namespace PersonDiskApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 可视树节点查找
        /// <summary>
        /// 得到父节点
        /// </summary>
        /// <param name="targetDPObj">查找的节点</param>
        /// <returns>目标节点的父节点</returns>
        public DependencyObject GetParent(DependencyObject targetDPObj)
        {
            //如果targetDPObj是可视化的元素,附加VisualTreeHelper接口
            Visual targetDpObj = targetDPObj as Visual;
            // Only Visual objects are searched, so any other DependencyObject, such as a content
            // element, gives null straight away.
            if (targetDpObj == null) { return null; }
            // The visual parent is tried first because it is the one that follows template parts
            // up to their host control.
            DependencyObject parentObj = VisualTreeHelper.GetParent(targetDpObj);
            if (parentObj == null)
            {
                // With no visual parent, the element may still sit in a logical tree or be part of
                // a template. So the logical Parent is tried first and TemplatedParent second;
                // anything that is not a FrameworkElement ends the walk with null.
                FrameworkElement frameworkElement = targetDPObj as FrameworkElement;
                if (frameworkElement == null) { return null; }
                parentObj = frameworkElement.Parent;
                if (parentObj == null) { parentObj = frameworkElement.TemplatedParent; }
            }
            else
            {
                // When a visual parent exists and the object is also a FrameworkContentElement,
                // its logical Parent, or failing that its TemplatedParent, replaces the visual
                // parent found above.
                FrameworkContentElement frameWorkContentElement = targetDPObj as FrameworkContentElement;
                if (frameWorkContentElement != null)
                {
                    parentObj = frameWorkContentElement.Parent;
                    if (parentObj == null) { parentObj = frameWorkContentElement.TemplatedParent; }
                }
            }
            // Null here means the object is a root in every tree that was checked, so callers
            // walking upward must stop on null.
            return parentObj;
        }
        /// <summary>
        /// 得到对象的制定类型的父对象
        /// </summary>
        /// <typeparam name="T">父对象类型</typeparam>
        /// <param name="obj">目标对象</param>
        /// <returns>父对象</returns>
        public static T FindVisualParent<T>(DependencyObject obj) where T : class
        {
            // The starting object is tested too, so passing an element that is already a T returns
            // that element. Only visual parents are followed, with no logical fallback as in
            // GetParent, and null is returned once the root is passed without a match.
            while (obj != null)
            {
                if (obj is T)
                    return obj as T;

                obj = VisualTreeHelper.GetParent(obj);
            }
            return null;
        }
        /// <summary>
        /// 根据类型对查找子节点对象
        /// </summary>
        /// <param name="targetDpObj">目标Visual对象</param>
        /// <param name="type">目标对象子类型</param>
        /// <param name="noFindChildType">是否不需要搜索子父类,此参数</param>
        /// <returns>子节点</returns>
        public Visual FindDescendantByType(Visual targetDpObj, Type type, bool noFindChildType)
        {
            // A null check also ends the branches for children that are not Visual, because the
            // loop below casts each child with as.
            if (targetDpObj == null) { return null; }
            // With noFindChildType true only the exact runtime type matches; with false,
            // subclasses match as well. For example, a search for ButtonBase finds a Button only
            // when noFindChildType is false.
            if (noFindChildType == true)
            {
                if (targetDpObj.GetType() == type) { return targetDpObj; }
            }
            else
            {
                if (targetDpObj.GetType() == type || targetDpObj.GetType().IsSubclassOf(type)) { return targetDpObj; }
            }
            Visual childDpObj = null;
            //确保UI全部生成,再进行递归
            if (targetDpObj is FrameworkElement) { (targetDpObj as FrameworkElement).ApplyTemplate(); }
            // Pre-order depth-first search: the node itself is tested before its children,
            // children are taken in index order, and the first hit anywhere in a subtree stops the
            // search of the later siblings.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(targetDpObj); i++)
            {
                Visual childTargetDpObj = VisualTreeHelper.GetChild(targetDpObj, i) as Visual;
                childDpObj = this.FindDescendantByType(childTargetDpObj, type, noFindChildType);
                if (childDpObj != null) { break; }
            }
            return childDpObj;
        }
        /// <summary>
        /// 根据属性和值对查找子节点对象
        /// </summary>
        /// <param name="targetDpObj">目标Visual对象</param>
        /// <param name="dp">检测的DependencyProperty</param>
        /// <param name="value">指定的值</param>
        /// <returns>子节点</returns>
        public Visual FindDescendantByProperty(Visual targetDpObj, DependencyProperty dp, object value)
        {
            //检测
            if (targetDpObj == null) { return null; }
            // object.Equals compares boxed values by value, so an enum or number passed as value
            // matches an equal property value. A null value matches the first element whose
            // property is null.
            if (object.Equals(targetDpObj.GetValue(dp), value)) { return targetDpObj; }
            Visual childDpObj = null;
            //确保UI全部生成,再进行递归
            if (targetDpObj is FrameworkElement) { (targetDpObj as FrameworkElement).ApplyTemplate(); }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(targetDpObj); i++)
            {
                Visual childTargetDpObj = VisualTreeHelper.GetChild(targetDpObj, i) as Visual;
                childDpObj = this.FindDescendantByProperty(childTargetDpObj, dp, value);
                if (childDpObj != null) { break; }
            }
            return childDpObj;
        }
        /// <summary>
        /// 获取指定节点的子控件
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="obj">父节点</param>
        /// <param name="name">子节点控件名</param>
        /// <returns>子节点控件</returns>
        private T GetChildObject<T>(DependencyObject obj, string name)where T:FrameworkElement
        {
            // Only descendants of obj are tested, never obj itself, and the first match in
            // depth-first order wins. A null or empty name matches the first T of any name; the
            // single | evaluates both sides but gives the same truth value as ||.
            DependencyObject child = null;
            T grandChild = null;

            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);

                if (child is T && (((T)child).Name == name | string.IsNullOrEmpty(name)))
                {
                    return (T)child;
                }
                else
                {
                    // A T whose name does not match is still searched below, so a named element
                    // nested inside another T of the same type is found.
                    grandChild = GetChildObject<T>(child, name);
                    if (grandChild != null)
                        return grandChild;
                }
            }
            return null;
        }
        /// <summary>
        /// This overload needs both an exact Name and a Tag whose ToString equals tagValue. An
        /// empty name is not a wildcard here, and elements with a null Tag never match.
        /// </summary>
        private T GetChildObject<T>(DependencyObject obj, string name,string tagValue) where T : FrameworkElement
        {
            DependencyObject child = null;
            T grandChild = null;

            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);

                if (child is T&&((T)child).Tag!=null&&((T)child).Tag.ToString()==tagValue
                    && ((T)child).Name == name)
                {
                    return (T)child;
                }
                else
                {
                    grandChild = GetChildObject<T>(child, name, tagValue);
                    if (grandChild != null)
                        return grandChild;
                }
            }
            return null;
        }
        #endregion
        /// <summary>
        /// Every matching T below obj gets the style and the tooltip, not just the first. Matching
        /// elements are not searched further, so a T nested inside a matched T keeps its old style,
        /// while non-matching nodes are recursed into.
        /// </summary>
        private void ChangeObjectStyle<T>(DependencyObject obj, string name, string tips, Style style) where T : FrameworkElement
        {
            DependencyObject child = null;
            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                if (child is T && (((T)child).Name == name | string.IsNullOrEmpty(name)))
                {
                    ((T)child).Style = style;
                    ((T)child).ToolTip = tips;
                }
                else
                {
                    ChangeObjectStyle<T>(child, name, tips, style);
                }
            }
        }
        /// <summary>
        /// Gathers all matches in depth-first order. The continue skips the subtree of a matched
        /// element, so matches nested inside another match are left out. A null or empty
        /// elementName matches every T.
        /// </summary>
        private IList<T> GetChildsByName<T>(DependencyObject obj,string elementName) where T:FrameworkElement
        {
            DependencyObject child = null;
            List<T> childList = new List<T>();
            for (int i=0;i<VisualTreeHelper.GetChildrenCount(obj);i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                {
                    if (((T)child).Name == elementName || string.IsNullOrEmpty(elementName))
                    {
                        childList.Add((T)child);
                        continue;
                    }
                }
                var temp = GetChildsByName<T>(child, elementName);
                if (temp != null)
                {
                    childList.AddRange(temp);
                }
            }
            return childList;
        }
        /// <summary>
        /// Each tab handler follows the same steps. It resets all three tab styles, marks its own
        /// tab, shows its header and list or the empty-list tip depending on whether its collection
        /// has rows, and hides the headers and lists of the other two tabs.
        /// </summary>
        private void btnTabUpload_Click(object sender, RoutedEventArgs e)
        {
            ClearSelectTabStyle();
            btnTabUpload.Style= this.FindResource("btnTabStyle_Selected") as Style;
            if (uploadFilesList.Count == 0)
            {
                noTransferTips.Visibility = Visibility.Visible;
                noContentTipsWord.Text = "当前没有上传任务～";
                bdUploadHead.Visibility = Visibility.Hidden;
                lvUploadFiles.Visibility = Visibility.Hidden;
            }
            else
            {
                noTransferTips.Visibility = Visibility.Hidden;
                bdUploadHead.Visibility = Visibility.Visible;
                lvUploadFiles.Visibility = Visibility.Visible;
            }
            bdDownHead.Visibility = Visibility.Hidden;
            bdFinishHead.Visibility = Visibility.Hidden;
            lvDownFiles.Visibility = Visibility.Hidden;
            lvFinishFiles.Visibility = Visibility.Hidden;
            // evTransport records the visible tab: 2 for uploads, 3 for downloads and 4 for
            // finished. The upload tick also tests for the value 1.
            evTransport = 2;
        }

        private void btnTabDown_Click(object sender, RoutedEventArgs e)
        {
            ClearSelectTabStyle();
            btnTabDown.Style = this.FindResource("btnTabStyle_Selected") as Style;
            if (downFilesList.Count == 0)
            {
                noTransferTips.Visibility = Visibility.Visible;
                noContentTipsWord.Text = "当前没有下载任务～";
                bdDownHead.Visibility = Visibility.Hidden;
                lvDownFiles.Visibility = Visibility.Hidden;
            }
            else
            {
                noTransferTips.Visibility = Visibility.Hidden;
                bdDownHead.Visibility = Visibility.Visible;
                lvDownFiles.Visibility = Visibility.Visible;
            }
            bdUploadHead.Visibility = Visibility.Hidden;
            bdFinishHead.Visibility = Visibility.Hidden;
            lvUploadFiles.Visibility = Visibility.Hidden;
            lvFinishFiles.Visibility = Visibility.Hidden;
            evTransport = 3;
        }

        private void btnTabFinish_Click(object sender, RoutedEventArgs e)
        {
            ClearSelectTabStyle();
            btnTabFinish.Style = this.FindResource("btnTabStyle_Selected") as Style;
            if(finishFilesList.Count==0)
            {
                noTransferTips.Visibility = Visibility.Visible;
                noContentTipsWord.Text = "当前没有上传/下载记录～";
                bdFinishHead.Visibility = Visibility.Hidden;
                lvFinishFiles.Visibility = Visibility.Hidden;
            }
            else
            {
                noTransferTips.Visibility = Visibility.Hidden;
                bdFinishHead.Visibility = Visibility.Visible;
                lvFinishFiles.Visibility = Visibility.Visible;
            }
            bdUploadHead.Visibility = Visibility.Hidden;
            bdDownHead.Visibility = Visibility.Hidden;
            lvUploadFiles.Visibility = Visibility.Hidden;
            lvDownFiles.Visibility = Visibility.Hidden;
            evTransport = 4;
        }

        /// <summary>
        /// All three tabs are reset to the plain style so that exactly one tab carries the selected
        /// style once the caller sets its own.
        /// </summary>
        private void ClearSelectTabStyle()
        {
            btnTabUpload.Style = this.FindResource("btnTabStyle") as Style;
            btnTabDown.Style = this.FindResource("btnTabStyle") as Style;
            btnTabFinish.Style = this.FindResource("btnTabStyle") as Style;
        }

        /// <summary>
        /// One polling pass over the shared Upload state. It updates the matching row from the
        /// state of the current file, updates the overall upload bar, moves the queue forward
        /// through Upload.doNext and uploadState, and then carries out any deletion left pending in
        /// delIndex_UploadList.
        /// </summary>
        private void UploadTimer_Tick(object sender, EventArgs e)
        {
            // The timer stays stopped while this pass runs and is started again on the last line,
            // so a slow pass does not overlap with the next tick.
            uploadTimer.Stop();
            if(Upload.uploadState == "UPLOADING")
            {
                if(Upload.file!=null)
                {
                    if(Upload.file.State == "UPLOADING" || Upload.file.State == "UPLOAD-SUCCESS" || Upload.file.State == "STORE-SUCCESS")
                    {
                        if(uploadFilesList.Count>0)
                        {
                            // The row is found by FileID. If no row has that FileID, index stays 0
                            // and the first row is updated instead.
                            int index = 0;
                            for(int i = 0;i < uploadFilesList.Count;i++)
                            {
                                if(Upload.file.FileID.Equals(uploadFilesList[i].FileID))
                                {
                                    index = i;
                                    break;
                                }
                            }
                            // Upload.Loop() reports the current file's progress as a percentage,
                            // where 100 means done.
                            double progress =  Upload.Loop();
                            // The completion branch runs only while PublicClass.updateSwitch is
                            // set, and it clears the switch at once. This keeps later ticks that
                            // still see 100 from moving the same row to the finished list a second
                            // time.
                            if(progress == 100 && PublicClass.updateSwitch)
                            {
                                InitCapacity();
                                PublicClass.updateSwitch = false;
                                // A finished row shows the full size on both sides of the slash,
                                // and its bar is set to the full 180-unit width.
                                uploadFilesList[index].FileSize = PublicClass.SizeTranslate(Convert.ToDecimal(Upload.file.Blocks[0].TotalSize)) +
                                        "/" + PublicClass.SizeTranslate(Convert.ToDecimal(Upload.file.Blocks[0].TotalSize));
                                uploadFilesList[index].Width = "180";
                                uploadFilesList[index].State = "上传完成";
                                uploadFilesList[index].OperateImg = "Images/imgSuccess.png";
                                uploadFilesList[index].OperateImgHover = "Images/imgSuccess.png";
                                uploadFilesList[index].OperateTips = "上传完成";
                                // Finished records go in at position 0, so the finished list shows
                                // the newest first. FilePath takes the row's Pid.
                                finishFilesList.Insert(0, new FinishFileInfo {
                                    FileID = uploadFilesList[index].FileID,
                                    FileName = uploadFilesList[index].FileName,
                                    FileSize = PublicClass.SizeTranslate(Convert.ToDecimal(Upload.file.Blocks[0].TotalSize)),
                                    UpdateTime = DateTime.Now.ToString("yyyy-MM-dd"),
                                    FileIconUrl = uploadFilesList[index].FileIconUrl,
                                    TypeIconUrl = "/Images/imgUploadBg.png", TypeContent = "上传完成",
                                    FilePath = uploadFilesList[index].Pid
                                });
                                // Removing the row moves every later row up by one, so the pending
                                // deletion index is adjusted to match. For example, if row 2
                                // completes while row 4 is waiting to be deleted, the pending
                                // index becomes 3; if row 2 itself was pending, nothing is left to
                                // delete.
                                uploadFilesList.RemoveAt(index);
                                if (delIndex_UploadList == index)
                                {
                                    delIndex_UploadList = -1;//待删除项已移除
                                }
                                else if (delIndex_UploadList > index)
                                {
                                    delIndex_UploadList--;//待删除项随之前移
                                }
                                
                                // The completed-file counter is kept only in the TextBlock text,
                                // which must parse as an integer for this increment.
                                tbFileCount.Text = (Convert.ToInt32(tbFileCount.Text) + 1).ToString();
                                // An IDLE state is kept; any other state becomes WAITING, which
                                // the check near the end of the pass turns into a doNext request.
                                Upload.uploadState = Upload.uploadState == "IDLE"?"IDLE":"WAITING";
                                // When evTransport is 1, CommonReload(2) is called after an upload
                                // finishes.
                                if (evTransport == 1)
                                {
                                   CommonReload(2);
                                }
                                // The transfer button label shows the total of active uploads and
                                // downloads, and the button widens with each extra digit. For
                                // example, 3 uploads and 8 downloads give 11, shown in brackets at
                                // width 122. Counts of 1000 or more appear as 999+ at width 140,
                                // and 0 shows no count at width 100.
                                Label transportText = this.GetChildObject<Label>(btnShowP, "transportText");
                                int listCount = uploadFilesList.Count+downFilesList.Count;
                                if (listCount == 0)
                                {
                                    transportText.Content = "传输列表" ;
                                    btnShowP.Width = 100;
                                }
                                if (listCount > 0 && listCount < 10)
                                {
                                    transportText.Content = "传输列表(" + listCount.ToString() + ")";
                                    btnShowP.Width = 116;
                                }
                                if (listCount >= 10 && listCount < 100)
                                {
                                    transportText.Content = "传输列表(" + (listCount).ToString() + ")";
                                    btnShowP.Width = 122;
                                }
                                if (listCount >= 100 && listCount < 1000)
                                {
                                    transportText.Content = "传输列表(" + listCount.ToString() + ")";
                                    btnShowP.Width = 130;
                                }
                                if (listCount >= 1000)
                                {
                                    transportText.Content = "传输列表(" + 999 + "+)";
                                    btnShowP.Width = 140;
                                }
                            }
                            else
                            {
                                // The bounds check skips the update when the row list no longer
                                // reaches index.
                                if(index < uploadFilesList.Count && uploadFilesList[index] != null)
                                {
                                    // The transferred amount is the total size scaled by progress.
                                    // For example, with TotalSize 1000 and progress 25, the text
                                    // reads the formatted 250 over 1000 and the bar width is 180 ×
                                    // 0.25 = 45.
                                    uploadFilesList[index].FileSize = PublicClass.SizeTranslate(Convert.ToDecimal(Upload.file.Blocks[0].TotalSize * (progress / 100))) + "/" + PublicClass.SizeTranslate(Convert.ToDecimal(Upload.file.Blocks[0].TotalSize));
                                    uploadFilesList[index].Width = (180 * (progress / 100)).ToString();
                                    if (Upload.file.State.Equals("UPLOAD-SUCCESS") || Upload.file.State.Equals("STORE-SUCCESS"))
                                    {
                                        // After the server reports success, a row already marked
                                        // complete keeps that text and any other row shows as
                                        // uploading. Before success, a paused row keeps its paused
                                        // text.
                                        uploadFilesList[index].State = uploadFilesList[index].State.Equals("上传完成") ? "上传完成" : "上传中...";
                                    }
                                    else
                                    {
                                        uploadFilesList[index].State = uploadFilesList[index].State.Equals("暂停中...") ? "暂停中..." : "上传中...";
                                    }
                                }
                            }
                            // Skipped when totalSize is 0, which avoids dividing by zero. The
                            // uploaded total is clamped to the overall total first, so the bar
                            // never passes 100%.
                            if(Upload.totalSize != 0)
                            {
                                if (Upload.totalUploadSize > Upload.totalSize)
                                {
                                    Upload.totalUploadSize = Upload.totalSize;
                                }
                                // The ratio is rounded to four decimals in decimal arithmetic. For
                                // example, 1234 of 5000 gives 0.2468, shown as 24.68%, with a bar
                                // 620 × 0.2468 ≈ 153 wide.
                                double percent = (double)Math.Round(Convert.ToDecimal(Upload.totalUploadSize) / Upload.totalSize, 4);
                                totalUploadPercent.Text = (percent * 100).ToString() + "%";
                                totalUploadProgress.Width = 620 * percent;
                            }
                            // Once the upload list is empty, both running totals are reset to
                            // zero, so the next batch starts its overall bar from 0%. The
                            // empty-list tip is shown in place of the header and list.
                            if(uploadFilesList.Count == 0)
                            {
                                Upload.totalSize = 0;
                                Upload.totalUploadSize = 0;
                                totalUploadPercent.Text = "0.00%";
                                totalUploadProgress.Width = 0;
                                bdUploadHead.Visibility = Visibility.Hidden;
                                lvUploadFiles.Visibility = Visibility.Hidden;
                                noTransferTips.Visibility = Visibility.Visible;
                                noContentTipsWord.Text = "当前没有上传任务～";
                            }
                            // This pass only raises the doNext flag on Upload; it never starts the
                            // next file itself.
                            if(Upload.uploadState =="WAITING")
                            {
                                Upload.doNext = true;
                            }
                        }
                    }
                    else if(Upload.file.State == "DELETE")
                    {
                        // For a deleted file the overall bar is recomputed from the current
                        // totals, with 0% when the total is zero. The queue then moves on through
                        // doNext.
                        double percent = 0;
                        if (Upload.totalSize != 0)
                        {
                            percent = (double)Math.Round(Convert.ToDecimal(Upload.totalUploadSize) / Upload.totalSize, 4);
                        }
                        totalUploadPercent.Text = (percent * 100).ToString() + "%";
                        totalUploadProgress.Width = 620 * percent;
                        if (uploadFilesList.Count == 0)
                        {
                            totalUploadPercent.Text = "0.00%";
                            totalUploadProgress.Width = 0;
                            // Only the header is hidden here. The list view keeps its current
                            // visibility.
                            bdUploadHead.Visibility = Visibility.Hidden;
                        }
                        Upload.doNext = true;
                        Upload.uploadState = Upload.uploadState == "IDLE" ? "IDLE" : "WAITING";
                    }
                    else if(Upload.file.State == "INTERRUPT" || Upload.file.State.StartsWith("ERROR"))
                    {
                        // An INTERRUPT state changes no row, while ERROR states also mark the row.
                        // In both cases the queue moves on below.
                        int index = 0;
                        if (Upload.file.State.StartsWith("ERROR"))
                        {
                            for (int i = 0; i < uploadFilesList.Count; i++)
                            {
                                if (Upload.file.FileID.Equals(uploadFilesList[i].FileID))
                                {
                                    index = i;
                                    break;
                                }
                            }
                            // Each known error code gets its own message: ERROR_1 means the local
                            // file is no longer valid, ERROR_2 that the disk quota is too small,
                            // ERROR_3 a server connection failure, ERROR_4 a failed data store and
                            // ERROR_5 a local file in use. Any other ERROR value leaves the state
                            // text as it was but still sets the error icon.
                            switch(Upload.file.State)
                            {
                                case "ERROR_1":
                                    uploadFilesList[index].State = "上传失败，本地上传文件失效!";
                                    break;
                                case "ERROR_2":
                                    uploadFilesList[index].State = "上传失败，网盘容量不足!";
                                    break;
                                case "ERROR_3":
                                    uploadFilesList[index].State = "上传失败，服务器连接异常!";
                                    break;
                                case "ERROR_4":
                                    uploadFilesList[index].State = "上传失败，数据存储失败!";
                                    break;
                                case "ERROR_5":
                                    uploadFilesList[index].State = "上传失败，本地文件被占用!";
                                    break;
                            }
                            uploadFilesList[index].IconWidth = "16";
                            uploadFilesList[index].OperateImg = "Images/errorImg.png";
                            uploadFilesList[index].OperateImgHover = "Images/errorImg.png";
                            uploadFilesList[index].OperateTips = "上传失败";
                        }
                        Upload.doNext = true;
                        // When this is the only row left, the uploader is set to IDLE instead of
                        // WAITING.
                        if(uploadFilesList.Count==1)
                        {
                            Upload.uploadState = "IDLE";
                        }
                        else
                        {
                            Upload.uploadState = Upload.uploadState == "IDLE" ? "IDLE" : "WAITING";
                        }
                    }
                }
            }
            //显示计时中跳过传输item的删除
            if (delIndex_UploadList != -1)
            {
                // A deletion requested during the tick interval is carried out here, after the
                // state handling above, so the index can be shifted by a completion first. A count
                // of 1 before removal means the list is about to become empty, so the empty-list
                // tip is shown.
                if (uploadFilesList.Count == 1)
                {
                    bdUploadHead.Visibility = Visibility.Hidden;
                    lvUploadFiles.Visibility = Visibility.Hidden;
                    noTransferTips.Visibility = Visibility.Visible;
                    noContentTipsWord.Text = "当前没有上传任务～";
                }
                // The index is cleared after removal, so each pending deletion runs only once.
                uploadFilesList.RemoveAt(delIndex_UploadList);
                delIndex_UploadList = -1;
                Label transportText = this.GetChildObject<Label>(btnShowP, "transportText");
                int listCount = uploadFilesList.Count + downFilesList.Count;
                // The same count-to-width rule as the completion branch, run again because the row
                // count has just changed.
                if (listCount == 0 || listCount < 0)
                {
                    transportText.Content = "传输列表";
                    btnShowP.Width = 100;
                }
                if (listCount > 0 && listCount < 10)
                {
                    transportText.Content = "传输列表(" + listCount.ToString() + ")";
                    btnShowP.Width = 116;
                }
                if (listCount >= 10 && listCount < 100)
                {
                    transportText.Content = "传输列表(" + (listCount).ToString() + ")";
                    btnShowP.Width = 122;
                }
                if (listCount >= 100 && listCount < 1000)
                {
                    transportText.Content = "传输列表(" + listCount.ToString() + ")";
                    btnShowP.Width = 130;
                }
                if (listCount >= 1000)
                {
                    transportText.Content = "传输列表(" + 999 + "+)";
                    btnShowP.Width = 140;
                }
            }
            uploadTimer.Start();

        }

        /// <summary>
        /// The download pass mirrors the upload pass using the Download state, downFilesList and
        /// delIndex_DownList. It completes a row whenever progress reaches 100, with no extra
        /// switch, and reports a progress of -1 as nothing transferred yet.
        /// </summary>
        private void DownloadTimer_Tick(object sender, EventArgs e)
        {
            downTimer.Stop();
            if (Download.downloadState == "DOWNLOADING")
            {
                if (Download.file != null)
                {
                    if (Download.file.State == "SENDING" || Download.file.State == "SUCCESS")
                    {
                        if (downFilesList.Count > 0)
                        {
                            int index = 0;
                            for (int i = 0; i < downFilesList.Count; i++)
                            {
                                if (Download.file.FileID.Equals(downFilesList[i].FileID))
                                {
                                    index = i;
                                    break;
                                }
                            }
                            // Download.Progress() gives a percentage; the branches below treat 100
                            // as finished and -1 as no bytes yet.
                            double progress = Download.Progress();
                            if (progress == 100)
                            {
                                downFilesList[index].FileSize = PublicClass.SizeTranslate(Convert.ToDecimal(Download.file.FileSize)) + "/" +
                                 PublicClass.SizeTranslate(Convert.ToDecimal(Download.file.FileSize));
                                downFilesList[index].Width = "180";
                                downFilesList[index].State = "下载完成";
                                downFilesList[index].OperateImg = "Images/imgSuccess.png";
                                downFilesList[index].OperateImgHover = "Images/imgSuccess.png";
                                downFilesList[index].OperateTips = "下载完成";
                                // Download records also go in at position 0, and their FilePath
                                // comes from the row's DirPath.
                                finishFilesList.Insert(0, new FinishFileInfo
                                {
                                    FileID = downFilesList[index].FileID,
                                    FileName = downFilesList[index].FileName,
                                    FileSize = PublicClass.SizeTranslate(Convert.ToDecimal(Download.file.FileSize)),
                                    UpdateTime = DateTime.Now.ToString("yyyy-MM-dd"),
                                    FileIconUrl = downFilesList[index].FileIconUrl,
                                    TypeIconUrl = "/Images/btnDownLIst.png",
                                    TypeContent = "下载完成",
                                    FilePath = downFilesList[index].DirPath
                                });
                                tbFileCount.Text = (Convert.ToInt32(tbFileCount.Text) + 1).ToString();
                                // The state is updated before the row is removed; the
                                // pending-deletion index is then adjusted exactly as in the upload
                                // pass.
                                Download.downloadState = Download.downloadState == "IDLE" ? "IDLE" : "WAITING";
                                downFilesList.RemoveAt(index);
                                if (delIndex_DownList == index)
                                {
                                    delIndex_DownList = -1;//待删除项已移除
                                }
                                else if (delIndex_DownList > index)
                                {
                                    delIndex_DownList--;//待删除项随之前移
                                }
                                Label transportText = this.GetChildObject<Label>(btnShowP, "transportText");
                                int listCount = uploadFilesList.Count + downFilesList.Count;
                                if (listCount == 0)
                                {
                                    transportText.Content = "传输列表";
                                    btnShowP.Width = 100;
                                }
                                if (listCount > 0 && listCount < 10)
                                {
                                    transportText.Content = "传输列表(" + listCount.ToString() + ")";
                                    btnShowP.Width = 116;
                                }
                                if (listCount >= 10 && listCount < 100)
                                {
                                    transportText.Content = "传输列表(" + (listCount).ToString() + ")";
                                    btnShowP.Width = 122;
                                }
                                if (listCount >= 100 && listCount < 1000)
                                {
                                    transportText.Content = "传输列表(" + listCount.ToString() + ")";
                                    btnShowP.Width = 130;
                                }
                                if (listCount >= 1000)
                                {
                                    transportText.Content = "传输列表(" + 999 + "+)";
                                    btnShowP.Width = 140;
                                }
                            }
                            else
                            {
                                if (index < downFilesList.Count && downFilesList[index] != null)
                                {
                                    // A progress of -1 is shown as 0B transferred against the full
                                    // size, instead of scaling the size by a negative fraction.
                                    if (progress == -1)
                                    {
                                        downFilesList[index].FileSize = "0B/" + PublicClass.SizeTranslate(Convert.ToDecimal(Download.file.FileSize));
                                    }
                                    else
                                    {
                                        downFilesList[index].FileSize = PublicClass.SizeTranslate(Convert.ToDecimal(Download.file.FileSize * (progress / 100))) +
                                            "/" + PublicClass.SizeTranslate(Convert.ToDecimal(Download.file.FileSize));
                                    }
                                    downFilesList[index].Width = (180 * (progress / 100)).ToString();
                                    // A SUCCESS state keeps a row already marked complete and
                                    // otherwise shows it as downloading; any other state keeps a
                                    // paused row paused.
                                    if (Download.file.State.Equals("SUCCESS"))
                                    {
                                        downFilesList[index].State = downFilesList[index].State.Equals("下载完成") ? "下载完成" : "下载中...";
                                    }
                                    else
                                    {
                                        downFilesList[index].State = downFilesList[index].State.Equals("暂停中...") ? "暂停中..." : "下载中...";
                                    }

                                }
                            }
                            if (Download.totalSize != 0)
                            {
                                double percent = (double)Math.Round(Convert.ToDecimal(Download.totalDownSize) / Download.totalSize, 4);
                                // Unlike the upload pass, the downloaded total itself is not
                                // clamped. Instead the ratio is capped at 1, so the text tops out
                                // at 100% and the bar at 620 wide.
                                percent = Math.Min(1, percent);
                                tbDownPercent.Text = (percent * 100).ToString() + "%";
                                totalDownProgress.Width = 620 * percent;
                            }
                            // An empty download list resets both running totals, so the next batch
                            // starts its overall bar from 0%.
                            if (downFilesList.Count == 0)
                            {
                                Download.totalSize = 0;
                                Download.totalDownSize = 0;
                                tbDownPercent.Text = "0.00%";
                                totalDownProgress.Width = 0;
                                bdDownHead.Visibility = Visibility.Hidden;
                                lvDownFiles.Visibility = Visibility.Hidden;
                                noTransferTips.Visibility = Visibility.Visible;
                                noContentTipsWord.Text = "当前没有下载任务～";
                            }
                            if(Download.downloadState=="WAITING")
                            {
                                Download.doNext = true;
                            }
                        }
                    }
                    else if (Download.file.State == "DELETE")
                    {
                        // A deleted download redraws the overall bar from the current totals,
                        // showing 0% when the total is zero, and then moves the queue on.
                        double percent = 0;
                        if (Download.totalSize != 0)
                        {
                            percent = (double)Math.Round(Convert.ToDecimal(Download.totalDownSize) / Download.totalSize, 4);
                        }
                        tbDownPercent.Text = (percent * 100).ToString() + "%";
                        totalDownProgress.Width = 620 * percent;
                        if (downFilesList.Count == 0)
                        {
                            tbDownPercent.Text = "0.00%";
                            totalDownProgress.Width = 0;
                            bdDownHead.Visibility = Visibility.Hidden;
                        }
                        Download.doNext = true;
                        Download.downloadState = Download.downloadState=="IDLE"?"IDLE": "WAITING";
                    }
                    else if(Download.file.State == "INTERRUPT" || Download.file.State.StartsWith("ERROR"))
                    {
                        int index = 0;
                        if (Download.file.State.StartsWith("ERROR"))
                        {
                            for (int i = 0; i < downFilesList.Count; i++)
                            {
                                if (Download.file.FileID.Equals(downFilesList[i].FileID))
                                {
                                    index = i;
                                    break;
                                }
                            }
                            // The error icon is set for every ERROR state, including ones the
                            // switch below does not name.
                            downFilesList[index].IconWidth = "16";
                            downFilesList[index].OperateImg = "Images/errorImg.png";
                            downFilesList[index].OperateImgHover = "Images/errorImg.png";
                            switch (Download.file.State)
                            {
                                // Both known codes pass the downloaded byte count to
                                // DataHandle.UpdateStoreDownFile. ERROR gives a plain failure
                                // message and ERROR_1 a disk-full message.
                                case "ERROR":
                                    downFilesList[index].State = "下载失败";
                                    DataHandle.UpdateStoreDownFile(Download.file.DownSize);
                                    break;

                                case "ERROR_1":
                                    downFilesList[index].State = "下载失败，磁盘容量已满!";
                                    DataHandle.UpdateStoreDownFile(Download.file.DownSize);
                                    break;
                            }
                            downFilesList[index].OperateTips = "下载失败";
                        }
                        Download.doNext = true;
                        // When this is the only row left, the downloader is set to IDLE instead of
                        // WAITING.
                        if (downFilesList.Count == 1)
                        {
                            Download.downloadState = "IDLE";
                        }
                        else
                        {
                            Download.downloadState = Download.downloadState == "IDLE" ? "IDLE" : "WAITING";
                        }
                    }
                }
            }
            //显示计时中跳过传输item的删除
            if (delIndex_DownList != -1)
            {
                // A count of 1 before removal means the list is about to become empty, so the
                // empty-list tip is shown first.
                if (downFilesList.Count == 1)
                {
                    bdDownHead.Visibility = Visibility.Hidden;
                    lvDownFiles.Visibility = Visibility.Hidden;
                    noTransferTips.Visibility = Visibility.Visible;
                    noContentTipsWord.Text = "当前没有下载任务～";
                }
                // The index is cleared after removal, and the transfer button label is rebuilt for
                // the new count.
                downFilesList.RemoveAt(delIndex_DownList);
                delIndex_DownList = -1;
                Label transportText= this.GetChildObject<Label>(btnShowP, "transportText");
                int listCount = uploadFilesList.Count + downFilesList.Count;
                if (listCount == 0 || listCount < 0)
                {
                    transportText.Content = "传输列表";
                    btnShowP.Width = 100;
                }
                if (listCount > 0 && listCount < 10)
                {
                    transportText.Content = "传输列表(" + listCount.ToString() + ")";
                    btnShowP.Width = 116;
                }
                if (listCount >= 10 && listCount < 100)
                {
                    transportText.Content = "传输列表(" + (listCount).ToString() + ")";
                    btnShowP.Width = 122;
                }
                if (listCount >= 100 && listCount < 1000)
                {
                    transportText.Content = "传输列表(" + listCount.ToString() + ")";
                    btnShowP.Width = 130;
                }
                if (listCount >= 1000)
                {
                    transportText.Content = "传输列表(" + 999 + "+)";
                    btnShowP.Width = 140;
                }
            }
            // The timer restarts only after the whole pass, matching the Stop at the top.
            downTimer.Start();

        }

        /// <summary>
        /// Toggles one row's checkbox. It keeps the row's icon and checkFlag in cbList, the
        /// selection copies in operateFiles, and the select-all button's style and Tag ("1"
        /// checked, "0" unchecked) consistent.
        /// </summary>
        private void btnCheck_Click(object sender, RoutedEventArgs e)
        {
            // Inside namespace PersonDiskApp, FileInfo names the application's own row type, not
            // System.IO.FileInfo, because types in the enclosing namespace take precedence over
            // using directives.
            FileInfo fileInfo = (e.OriginalSource as Button).DataContext as FileInfo;
            // The clicked row's own checkFlag decides the direction. The cbList entry with the
            // same FileID is the one that gets updated.
            if (!fileInfo.checkFlag)
            {
                for (int i = 0; i < cbList.Count; i++)
                {
                    if (cbList[i].FileID == fileInfo.FileID)
                    {
                        cbList[i].OperateImg = "Images/checkbox_Click.png";
                        cbList[i].checkFlag = true;
                        break;
                    }
                }
                // A new object holding only the identifying fields is added, so operateFiles
                // entries are separate from the cbList rows.
                operateFiles.Add(new FileInfo
                {
                    FileID = fileInfo.FileID,
                    FilePath = fileInfo.FilePath,
                    FileName = fileInfo.FileName,
                    FileSize = fileInfo.FileSize,
                    FileType = fileInfo.FileType
                });
                // Equal counts are read as every row being selected. For example, checking the
                // last unchecked row of 5 brings operateFiles to 5 and turns on select-all.
                if (operateFiles.Count == cbList.Count)
                {
                    btnAllSelect.Style = this.FindResource("checkbox_checked") as Style;
                    btnAllSelect.Tag = "1";
                }
            }
            else
            {
                // This test runs before the removal below, while the counts are still equal, so
                // select-all is turned off as soon as any row is unchecked from a full selection.
                if (operateFiles.Count == cbList.Count)
                {
                    btnAllSelect.Style = this.FindResource("checkbox_uncheck") as Style;
                    btnAllSelect.Tag = "0";
                }
                for (int i = 0; i < cbList.Count; i++)
                {
                    if (cbList[i].FileID == fileInfo.FileID)
                    {
                        cbList[i].OperateImg = "Images/checkbox.png";
                        cbList[i].checkFlag = false;
                        break;
                    }
                }
                // The selection copy is found by FileID, and only the first match is removed.
                for (int i = 0; i < operateFiles.Count; i++)
                {
                    if (fileInfo.FileID.Equals(operateFiles[i].FileID))
                    {
                        operateFiles.RemoveAt(i);
                        break;
                    }
                }
            }
            // Marking the routed event handled stops ancestor Click handlers registered in the
            // usual way from also reacting to this checkbox click.
            e.Handled = true;
        }

        /// <summary>
        /// Tag "1" means everything is selected, so a click clears all rows. Any other Tag selects
        /// every row in cbList.
        /// </summary>
        private void btnAllSelect_Click(object sender, RoutedEventArgs e)
        {
            Button btnSelectAll = e.OriginalSource as Button;
            // Tag must be set before the first click, since ToString is called on it directly.
            if (btnSelectAll.Tag.ToString() == "1")
            {
                for (int i = 0; i < cbList.Count; i++)
                {
                    cbList[i].OperateImg = "Images/checkbox.png";
                    cbList[i].checkFlag = false;
                }
                btnSelectAll.Style = this.FindResource("checkbox_uncheck") as Style;
                btnSelectAll.Tag = "0";
                operateFiles.Clear();
            }
            else
            {
                // operateFiles is cleared before refilling, so rows that were already selected are
                // not added twice.
                operateFiles.Clear();
                for (int i = 0; i < cbList.Count; i++)
                {
                    cbList[i].OperateImg = "Images/checkbox_Click.png";
                    cbList[i].checkFlag = true;
                    operateFiles.Add(new FileInfo
                    {
                        FileID = cbList[i].FileID,
                        FilePath = cbList[i].FilePath,
                        FileName = cbList[i].FileName,
                        FileSize = cbList[i].FileSize,
                        FileType = cbList[i].FileType
                    });
                }
                btnSelectAll.Style = this.FindResource("checkbox_checked") as Style;
                btnSelectAll.Tag = "1";
            }
            // The event is marked handled so the click does not bubble up to ancestor handlers.
            e.Handled = true;
        }
    }
}
