/*
 * Loads the cloud-disk listing and the storage-usage figures from the server, and drives the main
 * window's frame: maximize, restore, minimize, close, drag, and the switch between the file view
 * and the transfer view. InitFileList first makes sure the login session is alive, either by
 * re-logging in or by forcing a fresh login. It then sends a GetFileList, Query or GetFileByType
 * request through DataHandle.CommonRequest and turns each returned entry into two bound items: a
 * small-icon copy for the list view and the original with a large icon for the tiled view.
 * showMode picks which of the two views is shown. The maximize handler saves the normal bounds in
 * rcnormal for the restore handler and sets windowSizeState, which lets a double-click toggle
 * between the two states.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.FileIO;

//获取专属登录对象
using LgCsLogin;
using ListViewLayoutManager;

namespace PersonDiskApp
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// View mode read by InitFileList when it settles visibility: 1 shows filesListView, any
        /// other value shows filesTilingView. cbList and cbTiling are both filled on every load
        /// whatever this value is; it only decides which view becomes visible.
        /// </summary>
        private int showMode = 1;                   //1列表，2平铺

        #region 初始化对象与页面加载数据
        /// <summary>
        /// 初始化列表
        /// </summary>
        /// <param name="type">请求方式：1=文件；2=文件类型</param>
        /// <returns></returns>
        public bool InitFileList(int type, string folderID, int fileType)
        {
            //--正常步骤 1、检查登录信息
            if (!login.OnlineUserCheck())
            {
                // The session check failed. A silent ReLogin is tried first; on success the shared
                // PublicClass.userInfo is rebuilt from the login object, so the Token used in the
                // requests below is the fresh one.
                if (login.ReLogin())
                {
                    PublicClass.userInfo = new UserInfo()
                    {
                        UserID = login.UserID,
                        UserName = login.UserName,
                        UserType = login.UserType,
                        UserPhoto = login.PhotoPath,
                        Token = login.Token
                    };
                }
                else
                {
                    //注销退出封装
                    LogoutFunc();

                    // ReLogin failed too, so after LogoutFunc the user is told the server link was
                    // lost. ShowDialog blocks here, so the fresh login below only starts once this
                    // message is dismissed.
                    mbWindow = new MessageBoxWindow();
                    mbWindow.winWidth = 420;
                    mbWindow.tipsType = 2;
                    // The icon path is built from the WinForms startup folder, so the Images
                    // folder is looked up next to the executable.
                    mbWindow.tipsIconUrl = string.Format("{0}\\Images\\errorTipsIcon.png", System.Windows.Forms.Application.StartupPath);
                    mbWindow.tipsContent = "与服务器断开链接，请重新登录！";
                    mbWindow.InitFormContent();
                    mbWindow.Owner = this;
                    mbWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    mbWindow.ShowDialog();

                    #region 再次尝试登录专属服务器
                    // Full login from scratch. The server name is copied into a local before being
                    // passed by ref, so anything InitDLL writes back lands in the local and
                    // PublicClass.strLoginServer is left as it was.
                    string loginServerName = PublicClass.strLoginServer;
                    string modularId = "261";
                    string subsystemName = "登录个人网盘";

                    // InitDLL must succeed before DoLogin is tried; a failure at either step
                    // closes the window and InitFileList returns false without touching the lists.
                    if (login.InitDLL(ref loginServerName, ref modularId))
                    {
                        if (login.DoLogin(ref subsystemName))
                        {
                            PublicClass.userInfo = new UserInfo()
                            {
                                UserID = login.UserID,
                                UserName = login.UserName,
                                UserType = login.UserType,
                                UserPhoto = login.PhotoPath,
                                Token = login.Token
                            };
                            // Login succeeded: userInfo is replaced as in the ReLogin branch and
                            // the window is shown again. Execution then falls through to load the
                            // list with the new token.
                            this.Show();
                        }
                        else
                        {
                            CloseWindow();
                            return false;
                        }
                    }
                    else
                    {
                        CloseWindow();
                        return false;
                    }
                    #endregion
                }
            }

            //2、请求列表数据源
            cbList.Clear();
            // Both collections are emptied before the request, so entries from the previous folder
            // can't mix with the new ones, even when the response fails or is empty. cbList feeds
            // filesListView and cbTiling feeds filesTilingView.
            cbTiling.Clear();
            // strRequest first holds the request string. Once the request has been sent, it is
            // reused inside the loops for the small (30) icon path, while strTiling holds the
            // matching large (60) icon path.
            string strRequest = "";
            string strTiling = "";
            // Width reported by ListViewLayoutManager. It is copied onto every item as WrapWidth
            // and, less 160, as WordWidth; e.g. a width of 600 gives a WordWidth of 440.
            double listViewWidth = ListViewLayoutManager.ListViewLayoutManager.len;

            // Any exception inside the try is logged and turns into a false return, and the
            // ItemsSource assignment at the end is then skipped. Causes include a response with no
            // element at index 0 and an UpdateTime that Convert.ToDateTime can't parse.
            try
            {
                // type 1 lists a folder or search results; any other value lists the files of one
                // category through GetFileByType with useRange=1.
                if (type == 1)   //文件列表
                {
                    // getMode 1 always requests the folder contents; otherwise the search box
                    // decides between a folder request and a Query.
                    if (PublicClass.getMode == 1)   //常规请求
                    {
                        #region 参数说明
                        //method=GetFileList 【获取列表接口名】
                        //token=<token>	【加密的token值】
                        //flag=2	【统一标识】
                        //params=0|1|10|1|3                    【参数:(folderId|PageIndex|PageSize|SortFlag|SortValue)】                   
                        #endregion
                        strRequest = "method=GetFileList&token=" + PublicClass.userInfo.Token + "&flag=2&params=" + folderID + "|" + PublicClass.pageIndex + "|" + PublicClass.pageSize + "|" + PublicClass.sortFlag + "|" + PublicClass.sortValue;
                    }
                    else    //查询请求
                    {
                        #region 参数说明
                        //method=Query                  【查询接口名】
                        //token=<token>      【加密的token值】
                        //flag=2                            【统一标识】
                        //params=1|||test|5|6|1|3           【参数:(useRange|fileType|resourceId|(fileName|PageIndex|PageSize|SortFlag|SortValue)请求URLEncoder编码】
                        //useRange:1=查询网盘;2=查询资源库
                        //fileType: 0=非过滤查询;1=文档;2=视频;3=音频;4=图片;5=压缩包;6=其他
                        //resourceId：0=所有资料库||其他资料库ID
                        #endregion
                        if (tbSearch.Text.Equals("") || tbSearch.Text.Equals("搜索我的网盘文件"))
                        {
                            // Search mode, but the box is empty or still shows its placeholder
                            // hint: fall back to the same folder request as getMode 1 instead of
                            // querying with the hint text.
                            strRequest = "method=GetFileList&token=" + PublicClass.userInfo.Token + "&flag=2&params=" + folderID + "|" + PublicClass.pageIndex + "|" + PublicClass.pageSize + "|" + PublicClass.sortFlag + "|" + PublicClass.sortValue;
                        }
                        else
                        {
                            // params starts with 1|||, which is useRange 1 with fileType and
                            // resourceId left empty, followed by the escaped search text and the
                            // paging and sort values. EscapeDataString keeps characters such as &
                            // or spaces in the text from splitting the request string; e.g. a&b is
                            // sent as a%26b.
                            strRequest = "method=Query&token=" + PublicClass.userInfo.Token + "&flag=2&params=1|||" + System.Uri.EscapeDataString(tbSearch.Text) + "|" + PublicClass.pageIndex + "|" + PublicClass.pageSize + "|" + PublicClass.sortFlag + "|" + PublicClass.sortValue;
                        }
                    }

                    IList<MainFileInfo> mfList = new List<MainFileInfo>();

                    // The empty list created above is replaced by this result. Only
                    // mfList[0].Data[0] is read afterwards, so the response must hold at least one
                    // element with at least one Data entry; otherwise the index throws and the
                    // catch returns false.
                    mfList = DataHandle.CommonRequest<MainFileInfo>(strRequest);
                    // A non-zero Error skips all the processing below. The emptied collections and
                    // the current view visibility are left as they are, and the method still
                    // returns true.
                    if (mfList[0].Error == 0)
                    {
                        // Folders are added first, so they come before files in both collections
                        // and therefore in both views.
                        if (mfList[0].Data[0].FolderList != null)
                        {
                            //文件夹
                            foreach (FileInfo item in mfList[0].Data[0].FolderList)
                            {
                                // Names arrive URL-encoded and are decoded before they are
                                // truncated or used for the extension; e.g. My%20Docs becomes My
                                // Docs.
                                item.FileName = System.Uri.UnescapeDataString(item.FileName);
                                // Folders have no size to show, so -- is used; files below get
                                // their text from SizeTranslate.
                                item.StrFileSize = "--";
                                item.WrapWidth = listViewWidth;
                                item.WordWidth = listViewWidth - 160.0;

                                #region 文件名截取
                                // Names over 8 characters keep their first 8 and get ... appended;
                                // e.g. Quarterly report (16 characters) becomes Quarterl..., while
                                // a name of exactly 8 characters is kept whole.
                                if (item.FileName.Length > 8)
                                {
                                    item.CutFileName = item.FileName.Substring(0, 8) + "...";
                                }
                                else
                                {
                                    item.CutFileName = item.FileName;
                                }
                                #endregion

                                // Every item starts unchecked with the empty checkbox image,
                                // because the items are rebuilt from the response on each load.
                                item.OperateImg = "Images/checkbox.png";
                                item.checkFlag = false;
                                // UpdateTime is a string on the item. It is parsed with the
                                // current culture and rewritten as yyyy-MM-dd HH:mm, dropping the
                                // seconds; a value that can't be parsed throws into the catch.
                                item.UpdateTime = Convert.ToDateTime(item.UpdateTime).ToString("yyyy-MM-dd HH:mm");
                                // The same FileInfo goes into both views with different icons. A
                                // Copy carrying the 30 icon is added to cbList, then the original
                                // is switched to the 60 icon and added to cbTiling. Adding the
                                // original to both would leave the two views sharing one
                                // FileIconUrl.
                                item.FileIconUrl = "/Images/folder_30.png";
                                cbList.Add(item.Copy());
                                item.FileIconUrl = "/Images/folder_60.png";
                                cbTiling.Add(item);
                            }
                        }
                        if (mfList[0].Data[0].FileList != null)
                        {
                            //文件
                            foreach (FileInfo item in mfList[0].Data[0].FileList)
                            {
                                item.FileName = System.Uri.UnescapeDataString(item.FileName);
                                item.StrFileSize = PublicClass.SizeTranslate(item.FileSize);
                                item.WrapWidth = listViewWidth;
                                item.WordWidth = listViewWidth - 160.0;

                                #region 文件名截取
                                if (item.FileName.Length > 8)
                                {
                                    item.CutFileName = item.FileName.Substring(0, 8) + "...";
                                }
                                else
                                {
                                    item.CutFileName = item.FileName;
                                }
                                #endregion

                                item.OperateImg = "Images/checkbox.png";
                                item.checkFlag = false;
                                item.UpdateTime = Convert.ToDateTime(item.UpdateTime).ToString("yyyy-MM-dd HH:mm");

                                #region 文件ICON区分--分类判断
                                // lastFileName is only computed for type 1 (documents) and type 5
                                // (archives), where the extension refines the icon; the other
                                // types map straight to a fixed icon pair.
                                string lastFileName = "";

                                switch (item.FileType)
                                {
                                    case 1:
                                        // The extension is the text after the last dot. E.g. for
                                        // Plan.DOCX, LastIndexOf gives 4, so Substring(5, 9-4-1=4)
                                        // returns DOCX. With no dot, LastIndexOf is -1 and the
                                        // whole name is taken, so a name such as README falls to
                                        // the default doc icon.
                                        lastFileName = item.FileName.Substring(item.FileName.LastIndexOf(".") + 1, (item.FileName.Length - item.FileName.LastIndexOf(".") - 1));

                                        // The comparison uses the lowered extension, so PDF and
                                        // pdf match alike; any unlisted document extension gets
                                        // the generic doc icon.
                                        switch (lastFileName.ToLower())
                                        {
                                            case "doc":
                                            case "docx":
                                                strRequest = "/Images/word_30.png";
                                                strTiling = "/Images/word_60.png";
                                                break;
                                            case "txt":
                                                strRequest = "/Images/txt_30.png";
                                                strTiling = "/Images/txt_60.png";
                                                break;
                                            case "pdf":
                                                strRequest = "/Images/pdf_30.png";
                                                strTiling = "/Images/pdf_60.png";
                                                break;
                                            case "ppt":
                                            case "pptx":
                                                strRequest = "/Images/ppt_30.png";
                                                strTiling = "/Images/ppt_60.png";
                                                break;
                                            case "xls":
                                            case "xlsx":
                                                strRequest = "/Images/excel_30.png";
                                                strTiling = "/Images/excel_60.png";
                                                break;
                                            default:
                                                strRequest = "/Images/doc_30.png";
                                                strTiling = "/Images/doc_60.png";
                                                break;
                                        }
                                        break;
                                    case 2:
                                        strRequest = "/Images/video_30.png";
                                        strTiling = "/Images/video_60.png";
                                        break;
                                    case 3:
                                        strRequest = "/Images/music_30.png";
                                        strTiling = "/Images/music_60.png";
                                        break;
                                    case 4:
                                        strRequest = "/Images/picture_30.png";
                                        strTiling = "/Images/picture_60.png";
                                        break;
                                    case 5: //压缩包
                                        // Only the last extension counts: archive.tar.gz yields gz
                                        // and gets the zip icon. A type-5 file with an unlisted
                                        // extension gets the other icon instead of the zip one.
                                        lastFileName = item.FileName.Substring(item.FileName.LastIndexOf(".") + 1, (item.FileName.Length - item.FileName.LastIndexOf(".") - 1));
                                        
                                        switch (lastFileName.ToLower())
                                        {
                                            case "rar":
                                            case "zip":
                                            case "arj":
                                            case "7z":
                                            case "bz2":
                                            case "gz":
                                            case "jar":
                                            case "lz":
                                            case "lzh":
                                            case "tar":
                                            case "uue":
                                            case "xz":
                                            case "z":
                                            case "zipx":
                                            case "iso":
                                            case "ace":
                                            case "cab":
                                            case "001":
                                                strRequest = "/Images/zip_30.png";
                                                strTiling = "/Images/zip_60.png";
                                                break;
                                            default:
                                                strRequest = "/Images/orther_30.png";
                                                strTiling = "/Images/orther_60.png";
                                                break;
                                        }
                                        break;
                                    // Types outside 1 to 5, such as 6 or any unknown value, get
                                    // the other icon pair.
                                    default:
                                        strRequest = "/Images/orther_30.png";
                                        strTiling = "/Images/orther_60.png";
                                        break;
                                }
                                #endregion

                                // strRequest and strTiling now hold the icon paths picked above.
                                // The copy-then-reassign order is the same as for folders, so the
                                // list and tiled views keep separate icon values.
                                item.FileIconUrl = strRequest;
                                cbList.Add(item.Copy());
                                item.FileIconUrl = strTiling;
                                cbTiling.Add(item);
                            }

                            // This check runs only when FileList is non-null, and it looks at
                            // files alone. The block after it recomputes all three visibilities
                            // from cbList and cbTiling, which include folders, and that later
                            // result is what stays on screen.
                            if (mfList[0].Data[0].FileList.Length == 0)
                            {
                                filesListView.Visibility = System.Windows.Visibility.Collapsed;
                                filesTilingView.Visibility = System.Windows.Visibility.Collapsed;
                                noContentTips.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                if (showMode == 1)
                                {
                                    filesListView.Visibility = System.Windows.Visibility.Visible;
                                    filesTilingView.Visibility = System.Windows.Visibility.Collapsed;
                                }
                                else
                                {
                                    filesListView.Visibility = System.Windows.Visibility.Collapsed;
                                    filesTilingView.Visibility = System.Windows.Visibility.Visible;
                                }
                                noContentTips.Visibility = System.Windows.Visibility.Collapsed;
                            }
                        }

                        // Final visibility for type 1: the view matching showMode is shown when
                        // its collection holds any folder or file; otherwise only noContentTips is
                        // shown. Both collections receive every item, so their counts are equal
                        // here.
                        if(showMode==1)
                        {
                            if (cbList.Count != 0)
                            {
                                filesListView.Visibility = System.Windows.Visibility.Visible;
                                filesTilingView.Visibility = System.Windows.Visibility.Collapsed;
                                noContentTips.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            else
                            {
                                filesListView.Visibility = System.Windows.Visibility.Collapsed;
                                filesTilingView.Visibility = System.Windows.Visibility.Collapsed;
                                noContentTips.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                        else
                        {
                            if (cbTiling.Count != 0)
                            {
                                filesListView.Visibility = System.Windows.Visibility.Collapsed;
                                filesTilingView.Visibility = System.Windows.Visibility.Visible;
                                noContentTips.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            else
                            {
                                filesListView.Visibility = System.Windows.Visibility.Collapsed;
                                filesTilingView.Visibility = System.Windows.Visibility.Collapsed;
                                noContentTips.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                    }
                }
                else    //文件类型列表
                {
                    #region 参数说明
                    //method=GetFileByType
                    //token=<token>
                    //flag=2
                    //useRange=1	【|=1网盘,=2资料库】
                    //params=0|5|7	【参数：(fileType|PageIndex|PageSize|SortFlag|SortValue),fileType：：0=全部，1=文档,2=视频,3=音频,4=图片，5=压缩包，6=其他】
                    #endregion
                    strRequest = "method=GetFileByType&token=" + PublicClass.userInfo.Token + "&flag=2&useRange=1&params=" + fileType + "|" + PublicClass.pageIndex + "|" + PublicClass.pageSize + "|" + PublicClass.sortFlag + "|" + PublicClass.sortValue;
                    IList<MainResInfo> miList = new List<MainResInfo>();

                    // GetFileByType returns the items directly in Data, not in separate folder and
                    // file lists, so no folders appear in this mode. miList[0] must exist or the
                    // catch returns false.
                    miList = DataHandle.CommonRequest<MainResInfo>(strRequest);
                    // This branch needs Error 0 and a non-null Data; anything else shows only the
                    // no-content tip.
                    if (miList[0].Error == 0 && miList[0].Data != null)
                    {
                        // Same per-item steps as the file loop above: decode, size text, widths,
                        // truncation, unchecked state, time format and icon choice. A change to
                        // this logic has to be repeated in the loops above.
                        foreach (FileInfo item in miList[0].Data)
                        {
                            item.StrFileSize = PublicClass.SizeTranslate(item.FileSize);
                            item.FileName = System.Uri.UnescapeDataString(item.FileName);
                            item.WrapWidth = listViewWidth;
                            item.WordWidth = listViewWidth - 160.0;

                            #region 文件名截取
                            if (item.FileName.Length > 8)
                            {
                                item.CutFileName = item.FileName.Substring(0, 8) + "...";
                            }
                            else
                            {
                                item.CutFileName = item.FileName;
                            }
                            #endregion

                            item.OperateImg = "Images/checkbox.png";
                            item.checkFlag = false;
                            item.UpdateTime = Convert.ToDateTime(item.UpdateTime).ToString("yyyy-MM-dd HH:mm");

                            #region 文件ICON区分--分类判断
                            string lastFileName = "";

                            switch (item.FileType)
                            {
                                case 1:
                                    lastFileName = item.FileName.Substring(item.FileName.LastIndexOf(".") + 1, (item.FileName.Length - item.FileName.LastIndexOf(".") - 1));

                                    switch (lastFileName.ToLower())
                                    {
                                        case "doc":
                                        case "docx":
                                            strRequest = "/Images/word_30.png";
                                            strTiling = "/Images/word_60.png";
                                            break;
                                        case "txt":
                                            strRequest = "/Images/txt_30.png";
                                            strTiling = "/Images/txt_60.png";
                                            break;
                                        case "pdf":
                                            strRequest = "/Images/pdf_30.png";
                                            strTiling = "/Images/pdf_60.png";
                                            break;
                                        case "ppt":
                                        case "pptx":
                                            strRequest = "/Images/ppt_30.png";
                                            strTiling = "/Images/ppt_60.png";
                                            break;
                                        case "xls":
                                        case "xlsx":
                                            strRequest = "/Images/excel_30.png";
                                            strTiling = "/Images/excel_60.png";
                                            break;
                                        default:
                                            strRequest = "/Images/doc_30.png";
                                            strTiling = "/Images/doc_60.png";
                                            break;
                                    }
                                    break;
                                case 2:
                                    strRequest = "/Images/video_30.png";
                                    strTiling = "/Images/video_60.png";
                                    break;
                                case 3:
                                    strRequest = "/Images/music_30.png";
                                    strTiling = "/Images/music_60.png";
                                    break;
                                case 4:
                                    strRequest = "/Images/picture_30.png";
                                    strTiling = "/Images/picture_60.png";
                                    break;
                                case 5: //压缩包
                                    lastFileName = item.FileName.Substring(item.FileName.LastIndexOf(".") + 1, (item.FileName.Length - item.FileName.LastIndexOf(".") - 1));
                                    switch (lastFileName.ToLower())
                                    {
                                        case "rar":
                                        case "zip":
                                        case "arj":
                                        case "7z":
                                        case "bz2":
                                        case "gz":
                                        case "jar":
                                        case "lz":
                                        case "lzh":
                                        case "tar":
                                        case "uue":
                                        case "xz":
                                        case "z":
                                        case "zipx":
                                        case "iso":
                                        case "ace":
                                        case "cab":
                                        case "001":
                                            strRequest = "/Images/zip_30.png";
                                            strTiling = "/Images/zip_60.png";
                                            break;
                                        default:
                                            strRequest = "/Images/orther_30.png";
                                            strTiling = "/Images/orther_60.png";
                                            break;
                                    }
                                    break;
                                default:
                                    strRequest = "/Images/orther_30.png";
                                    strTiling = "/Images/orther_60.png";
                                    break;
                            }
                            #endregion

                            item.FileIconUrl = strRequest;
                            cbList.Add(item.Copy());
                            item.FileIconUrl = strTiling;
                            cbTiling.Add(item);
                        }
                        // Unlike type 1, visibility here is decided by Data.Length alone, which
                        // equals the item count because nothing else is added.
                        if (miList[0].Data.Length == 0)
                        {
                            filesListView.Visibility = System.Windows.Visibility.Collapsed;
                            filesTilingView.Visibility = System.Windows.Visibility.Collapsed;
                            noContentTips.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            if (showMode == 1)
                            {
                                filesListView.Visibility = System.Windows.Visibility.Visible;
                                filesTilingView.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            else
                            {
                                filesListView.Visibility = System.Windows.Visibility.Collapsed;
                                filesTilingView.Visibility = System.Windows.Visibility.Visible;
                            }
                            noContentTips.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        // Reached on a non-zero Error or a null Data; both views are hidden and
                        // the tip is shown.
                        filesListView.Visibility = System.Windows.Visibility.Collapsed;
                        filesTilingView.Visibility = System.Windows.Visibility.Collapsed;
                        noContentTips.Visibility = System.Windows.Visibility.Visible;
                    }
                }

                //绑定
                filesListView.ItemsSource = cbList;
                // Both views are rebound to the freshly filled collections on every load that
                // reaches this point; showMode has already decided which of them is visible.
                filesTilingView.ItemsSource = cbTiling;

                // true means the request and item building finished, even when the server reported
                // an error or returned nothing.
                return true;
            }
            catch (Exception ex)
            {
                // The exception is recorded with PrevWriteErrorLog and then written out by
                // WriteErrorLog; the caller only sees false.
                PublicClass.PrevWriteErrorLog(ex);
                PublicClass.WriteErrorLog();
                return false;
            }
        }

        /// <summary>
        /// 初始化界面位置
        /// </summary>
        public void InitFormPosition()
        {
            // Centres the window in the work area, which is the screen minus the taskbar; e.g. a
            // 1000x700 window on a 1920x1040 work area gets Left 460 and Top 170.
            this.Left = (SystemParameters.WorkArea.Width - this.Width) / 2;
            this.Top = (SystemParameters.WorkArea.Height - this.Height) / 2;
        }

        /// <summary>
        /// 初始化用户空间
        /// </summary>
        /// <returns></returns>
        public bool InitCapacity()
        {
            try
            {
                string strRequest = "method=GetCapacityForCS&token=" + PublicClass.userInfo.Token;
                #region 参数说明
                //method=getCapacityForCS 【接口名】
                //token=<token>  【加密的token值】
                #endregion

                IList<MainCapacity> mcaList = new List<MainCapacity>();

                mcaList = DataHandle.CommonRequest<MainCapacity>(strRequest);
                // As in InitFileList, only element 0 of the response and of its Data are read.
                long totalCapacity = mcaList[0].Data[0].TotalCapacity;
                long userCapacity = mcaList[0].Data[0].UseCapacity;
                // Upload.overage is set before the bar is computed, so it is already updated even
                // if a later step throws.
                Upload.overage = totalCapacity - userCapacity; //剩余空间
                // Bar width = 180 x used/total rounded to 2 decimals, capped at 180. E.g. 3 GB
                // used of 10 GB gives 0.30 x 180 = 54, and usage over the quota still draws a full
                // bar of 180. The division is in decimal, so a total of 0 throws
                // DivideByZeroException and the method returns false.
                bSpace.Width = Math.Min(Convert.ToDouble(180 * Math.Round((Convert.ToDecimal(userCapacity) / totalCapacity), 2)), 180);  //这里的180为margin-left:-190px（title的宽度） + margin-left:170px（space的宽度）+ margin-right:20px（space右边界）的宽度
                // The label shows used/total through SizeTranslate, the same size formatter the
                // file list uses.
                lbSpace.Content = PublicClass.SizeTranslate(userCapacity) + "/" + PublicClass.SizeTranslate(totalCapacity);
                lbCopyright.Content = "Copyright 2000-" + mcaList[0].Data[0].Year + " EXAMPLESOFT All Rights Reserved.";
                return true;
            }
            catch (Exception e)
            {
                // Unlike InitFileList, which logs the exception object, this call passes the
                // message together with the values from GetCurFileName and GetCurLineNum.
                PublicClass.PrevWriteErrorLog(e.Message, PublicClass.GetCurFileName(), PublicClass.GetCurLineNum());
                PublicClass.WriteErrorLog();
                return false;
            }
        }
        #endregion

        #region 头部视图按钮事件  最大化/恢复/最小化/关闭
        /// <summary>
        /// 点退出/保存用户名和密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Close asks for confirmation first, using a fresh OK/Cancel dialog for each click so
            // HandleLogout handlers don't pile up on one instance. This handler neither logs out
            // nor closes; that happens only if the dialog raises HandleLogout, which runs
            // DoLogout: LogoutFunc, then login.Logout, then CloseWindow.
            mbWindow = new MessageBoxWindow();
            mbWindow.winWidth = 360;
            mbWindow.tipsType = (int)MessageBoxType.SureAndCancel;
            mbWindow.evType = "logout";
            mbWindow.tipsIconUrl = string.Format("{0}\\Images\\errorTipsIcon.png", System.Windows.Forms.Application.StartupPath);
            mbWindow.tipsContent = "是否注销登录并关闭程序？";
            mbWindow.InitFormContent();
            mbWindow.HandleLogout += DoLogout;  //绑定注销事件
            mbWindow.Owner = this;
            mbWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            mbWindow.ShowDialog();
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        public void DoLogout()
        {
            //注销退出封装
            LogoutFunc();

            //调用接口安全退出
            login.Logout();

            //注销成功
            CloseWindow();
        }
        

        /// <summary>
        /// 最大化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            // The normal bounds are saved before anything is resized; btnRoll_Click restores
            // exactly this rectangle.
            rcnormal = new Rect(this.Left, this.Top, this.Width, this.Height);
            // Maximizing is done by hand, sizing the window to the work area at 0,0 instead of
            // setting WindowState, so the taskbar stays uncovered.
            this.Width = SystemParameters.WorkArea.Width;
            this.Height = SystemParameters.WorkArea.Height;
            this.Top = 0;
            this.Left = 0;
            // The border goes to 1 here and back to 10 on restore. The layout below adds 18 where
            // btnRoll_Click subtracts 18, so the two handlers mirror each other and must be
            // changed in step.
            this.BorderThickness = new Thickness(1);
            btnMax.Visibility = System.Windows.Visibility.Hidden;
            btnRoll.Visibility = System.Windows.Visibility.Visible;

            #region 最大化解决布局问题
            // Child sizes are set explicitly from gMain's ActualWidth and ActualHeight. With a
            // gMain.ActualWidth of 1200: bPath = 1200*0.66+18 = 810, listPath = 792-130+18 = 680,
            // filesListView width = 1200-185+18 = 1033.
            bdHeader.Width = this.gMain.ActualWidth + 18;
            bPath.Width = this.gMain.ActualWidth * 0.66 + 18;//路径导航区。默认路径导航总长400（包括箭头）,最大化状态下：路径导航区*0.66====gMain.ActualWidth*0.66
            listPath.Width = this.gMain.ActualWidth * 0.66 - 130 + 18; //路径导航-130（130表示大文件默认图标+上传图标+箭头）
            // navMaxItemCount must be set before ReloadNavList, so the path navigation is rebuilt
            // for 8 entries instead of 4.
            PublicClass.navMaxItemCount = 8;                                         //重置导航总条数
            ReloadNavList();                                                         //重新加载导航数据

            // filesListView, filesTilingView and noContentTips get the same width; for the height,
            // noContentTips takes 185 off where the two lists take 34.
            this.filesListView.Width = this.gMain.ActualWidth - 185 + 18;  //185==左侧（110）折叠菜单（左：20，右：55）
            this.filesListView.Height = this.gMain.ActualHeight - 34 + 18;
            this.filesTilingView.Width = this.gMain.ActualWidth - 185 + 18;  //185==左侧（110）折叠菜单（左：20，右：55）
            this.filesTilingView.Height = this.gMain.ActualHeight - 34 + 18;
            this.noContentTips.Width = this.gMain.ActualWidth - 185 + 18;
            this.noContentTips.Height = this.gMain.ActualHeight - 185 + 18;
            this.bLeft.Height = this.gMain.ActualHeight - 34 + 18;
            this.bdTransport.Width = this.gMain.ActualWidth + 18;
            this.bdTransport.Height = this.gMain.ActualHeight - 34 + 18;
            #endregion

            // windowSizeState 2 marks the maximized state for the double-click handler.
            windowSizeState = 2;
        }

        /// <summary>
        /// 最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            //登录窗口状态：隐藏，显示到任务栏服务
            this.WindowState = WindowState.Minimized;
            // With no taskbar button, the minimized window can't be brought back from the taskbar.
            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// 恢复
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRoll_Click(object sender, RoutedEventArgs e)
        {
            // Restores the rectangle saved by btnMax_Click and thickens the border back to 10.
            this.Left = rcnormal.Left;
            this.Top = rcnormal.Top;
            this.Width = rcnormal.Width;
            this.Height = rcnormal.Height;
            this.BorderThickness = new Thickness(10);
            btnMax.Visibility = System.Windows.Visibility.Visible;
            btnRoll.Visibility = System.Windows.Visibility.Hidden;

            #region 恢复解决布局问题
            // Mirror of the maximize layout using -18; e.g. a gMain.ActualWidth of 1200 gives
            // filesListView 1200-185-18 = 997. The path area returns to fixed widths of 530 and
            // 400, and navMaxItemCount returns to 4 before ReloadNavList.
            bdHeader.Width = this.gMain.ActualWidth - 18;
            bPath.Width = 530;                                                      //路径导航（默认路径可放4条）
            listPath.Width = 400;
            PublicClass.navMaxItemCount = 4;                                        //重置导航总条数
            ReloadNavList();                                                        //重新加载导航数据

            this.filesListView.Width = this.gMain.ActualWidth - 185 - 18;  //185==左侧（110）折叠菜单（左：20，右：55）
            this.filesListView.Height = this.gMain.ActualHeight - 34 - 18;
            this.filesTilingView.Width = this.gMain.ActualWidth - 185 - 18;  //185==左侧（110）折叠菜单（左：20，右：55）
            this.filesTilingView.Height = this.gMain.ActualHeight - 34 - 18;
            this.noContentTips.Width = this.gMain.ActualWidth - 185 - 18;
            this.noContentTips.Height = this.gMain.ActualHeight - 185 - 18;
            this.bLeft.Height = this.gMain.ActualHeight - 34 - 18;
            this.bdTransport.Width = this.gMain.ActualWidth - 18;
            this.bdTransport.Height = this.gMain.ActualHeight - 34 - 18;
            #endregion

            // Back to state 1, so the next double-click maximizes.
            windowSizeState = 1;
        }


        /// <summary>
        /// 全屏无边框窗口事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click toggles between the states: state 1 calls the maximize handler and
            // state 2 the restore handler. Both are called with a null sender and null args, which
            // works because neither handler reads them. Single clicks do nothing here.
            if (e.ClickCount == 2 && windowSizeState == 1)   //最小状态下双击界面
            {
                btnMax_Click(null, null);
                return;
            }
            else if (e.ClickCount == 2 && windowSizeState == 2)  //最大状态下双击界面
            {
                btnRoll_Click(null, null);
                return;
            }
        }
        #endregion

        #region 中间列表视图事件

        /// <summary>
        /// 显示传输列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnShowP_Click(object sender, RoutedEventArgs e)
        {
            // Switching to the transfer view swaps the show and hide buttons, hides the file grid
            // and empties operateFiles, dropping any pending file selection.
            btnShowP.Visibility = System.Windows.Visibility.Hidden;
            btnHideP.Visibility = System.Windows.Visibility.Visible;
            //显示传输视图
            gFileList.Visibility = System.Windows.Visibility.Hidden;
            gTransView.Visibility = System.Windows.Visibility.Visible;
            //清空待操作集合
            operateFiles.Clear();

            //判断传输状态
            switch (evTransport)
            {
                // evTransport picks the list to check: 1 and 2 both use the upload list, 3 the
                // download list, and 4 or any other value the finished/history list. An empty list
                // shows noTransferTips with a matching message and hides that list and its header.
                case 1: //上传
                case 2: //上传完成
                    if (uploadFilesList.Count == 0)
                    {
                        noTransferTips.Visibility = System.Windows.Visibility.Visible;
                        noContentTipsWord.Text = "当前没有上传任务～";
                        bdUploadHead.Visibility = System.Windows.Visibility.Collapsed;
                        lvUploadFiles.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        noTransferTips.Visibility = System.Windows.Visibility.Collapsed;
                        bdUploadHead.Visibility = System.Windows.Visibility.Visible;
                        lvUploadFiles.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
                case 3: //下载                   
                    if (downFilesList.Count == 0)
                    {
                        noTransferTips.Visibility = System.Windows.Visibility.Visible;
                        noContentTipsWord.Text = "当前没有下载任务～";
                        bdDownHead.Visibility = System.Windows.Visibility.Collapsed;
                        lvDownFiles.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        noTransferTips.Visibility = System.Windows.Visibility.Collapsed;
                        bdDownHead.Visibility = System.Windows.Visibility.Visible;
                        lvDownFiles.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
                case 4: //上传/下载历史
                default:
                    if (finishFilesList.Count == 0)
                    {
                        noTransferTips.Visibility = System.Windows.Visibility.Visible;
                        noContentTipsWord.Text = "当前没有上传/下载记录～";
                        bdFinishHead.Visibility = System.Windows.Visibility.Collapsed;
                        lvFinishFiles.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        noTransferTips.Visibility = System.Windows.Visibility.Collapsed;
                        bdFinishHead.Visibility = System.Windows.Visibility.Visible;
                        lvFinishFiles.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
            }
        }


        /// <summary>
        /// 隐藏传输列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnHideP_Click(object sender, RoutedEventArgs e)
        {
            // Back to the file view: the grid is shown and CommonReload(2) runs. evTransport is
            // reset to 1, so the next opening of the transfer view starts on uploads.
            btnShowP.Visibility = System.Windows.Visibility.Visible;
            btnHideP.Visibility = System.Windows.Visibility.Hidden;
            gFileList.Visibility = System.Windows.Visibility.Visible;
            gTransView.Visibility = System.Windows.Visibility.Hidden;
            CommonReload(2);

            evTransport = 1;   //传输界面状态(默认上传-1)
        }


        /// <summary>
        /// 文件列表滚动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void scrollChanged_FilesList(object sender, ScrollChangedEventArgs e)
        {
        }

        private void scrollChanged_UploadFilesList(object sender, ScrollChangedEventArgs e)
        {
        }

        private void scrollChanged_DownFilesList(object sender, ScrollChangedEventArgs e)
        {
        }
        #endregion

        #region 实现窗口拖拽
        /// <summary>
        /// 鼠标左键松开
        /// </summary>
        private void Grid_MouseUp(object sender, MouseEventArgs e)
        {
            // Resets the cursor that was changed to SizeAll during dragging.
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// 鼠标移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            #region 窗口拖动
            // DragMove is only called while the left button is down, because WPF throws if it is
            // called otherwise. It returns once the button is released.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                //形状改变
                this.Cursor = Cursors.SizeAll;
                //拖动窗体
                this.DragMove();
            }
            else
            {
                // Moving the mouse without a pressed button puts the arrow cursor back.
                this.Cursor = Cursors.Arrow;
            }
            #endregion
        }
        #endregion
    }
}
