/*
 * Brings up the main window of a personal cloud-disk client. The constructor closes every other
 * open window and sets the server address, taken from a registry value or else from Setting.ini.
 * It then logs in through the login control and only builds the UI when the login returns 1.
 * Window_Loaded checks the product range and starts the transfer timers. It then restores cached
 * upload and download records into the observable collections that the list views bind to. A
 * window hook catches a registered "TokenExpired" message, stops all transfers through LogoutFunc,
 * hides the window and runs the login again.
 */
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Microsoft.VisualBasic;
using System.Collections;
using System.Windows;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Web.Script.Serialization;
using System;
using Microsoft.Win32.SafeHandles;

using Newtonsoft.Json;

namespace PersonDiskApp
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        #region 全局变量
        /// <summary>
        /// Maps a string to a message id that is the same for every process calling it with that
        /// string, so WndProc can match a message sent from another process by its name.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "RegisterWindowMessage", CharSet = CharSet.Unicode)]
        private static extern uint RegisterWindowMessage(string lpProcName);

        /// <summary>
        /// Login control shared by InitOnlineUser and WndProc; InitDLL must succeed before DoLogin,
        /// and CloseWindow sets this to null.
        /// </summary>
        LgCsLogin.OnlineUser login = new LgCsLogin.OnlineUserClass();

        private Rect rcnormal;                                 //保存窗体大小改变前位置大小

        private static Point startPoint;

        //本地文件列表
        ObservableCollection<FileInfo> cbList = new ObservableCollection<FileInfo>();

        //平铺文件列表
        ObservableCollection<FileInfo> cbTiling = new ObservableCollection<FileInfo>();

        //列表栏路径集合列表
        ObservableCollection<NavTab> navList = new ObservableCollection<NavTab>();

        //上传文件列表（实时显示）
        ObservableCollection<UploadFileInfo> uploadFilesList = new ObservableCollection<UploadFileInfo>();

        //下载文件列表（实时显示）
        ObservableCollection<DownFileInfo> downFilesList = new ObservableCollection<DownFileInfo>();

        //完成文件列表
        ObservableCollection<FinishFileInfo> finishFilesList = new ObservableCollection<FinishFileInfo>();
        
        //传输面板显示/隐藏
        private int evTransport = 1;

        //窗口状态（常规 = 1，最大化 = 2）
        private int windowSizeState = 1;

        //筛选标记（全部=1，图片=2,文档=3,视频=4,音频=5，其他=6）
        private int selectIndex = 1;


        #endregion

        /// <summary>
        /// The order matters: close other windows, resolve the server address, log in, and call
        /// InitializeComponent only when the login result is 1; every other path closes this window
        /// or hands off to SettingWindow first.
        /// </summary>
        public MainWindow()
        {


            try
            {
                //1、关闭已打开的窗体
                int i = Application.Current.Windows.Count;
                // Close removes a window from Application.Current.Windows, so indexes shift while
                // the inner loop runs and a window can be skipped; repeating the pass as many
                // times as there were windows at the start closes the rest. Windows whose Name
                // equals this window's Name are kept.
                for (int j = 0; j < i; j++)
                {
                    for (int k = 0; k < Application.Current.Windows.Count; k++)
                    {
                        if (Application.Current.Windows[k].Name != this.Name)
                        {
                            Application.Current.Windows[k].Close();
                        }
                    }
                }

                //2、获取服务器地址
                string cloudPlatformAddr = PublicClass.GetRegistry("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\LBD\\CDMP", "CloudPlatformAddr");
                // An empty registry value means the address comes from the whole text of
                // Setting.ini, and the flag stays false so the normal close button stays visible.
                if (cloudPlatformAddr.Equals(""))
                {
                    string sVal = System.IO.File.ReadAllText(PublicClass.xmlStorePath + "//Setting.ini");
                    PublicClass.SetServerAddr(sVal);
                    cloudPlatForm_flag = false;
                }
                else
                {
                    if (!cloudPlatformAddr.StartsWith("http://"))
                    {
                        cloudPlatformAddr = "http://" + cloudPlatformAddr;
                    }
                    if(!cloudPlatformAddr.EndsWith("/"))
                    {
                        cloudPlatformAddr = cloudPlatformAddr + "/";
                    }
                    PublicClass.SetServerAddr(cloudPlatformAddr);
                    cloudPlatForm_flag = true;
                }

                //3、登录
                int nResult = InitOnlineUser();
                // Result codes from InitOnlineUser: 1 logged in, 0 login refused, -1 no login
                // server address, -2 InitDLL failed, any other value (-3) an exception.
                if (nResult != 1)
                {
                    if (nResult == 0)//登录异常
                    {
                        CloseWindow();
                    }
                    else if (nResult == -1)//平台地址问题
                    {
                        // For -1, boolIsInit is set to true before SettingWindow opens; for -2 it
                        // is false. The -1 path also closes through Close rather than CloseWindow,
                        // so the login object is not released there.
                        PublicClass.boolIsInit = true;
                        SettingWindow setWindow = new SettingWindow();
                        setWindow.Show();
                        this.Close();
                    }
                    else if (nResult == -2)//初始化错误
                    {
                        PublicClass.boolIsInit = false;
                        System.Windows.MessageBox.Show("服务器地址配置不正确，请核实后重新配置。", "温馨提示");
                        SettingWindow setWindow = new SettingWindow();
                        setWindow.Show();
                        CloseWindow();
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("系统异常，请联系管理员。", "温馨提示");
                        CloseWindow();
                    }
                    // Leaving here skips InitializeComponent, so the window's controls are never
                    // created on any failed login.
                    return;
                }
                InitializeComponent();
            }
            catch (Exception)
            {
                // Any exception above, for example a missing Setting.ini when the registry value
                // is empty, ends up showing SettingWindow with boolIsInit set to true.
                PublicClass.boolIsInit = true;
                SettingWindow setWindow = new SettingWindow();
                setWindow.Show();
                this.Close();
            }
           
        }

        #region 界面加载

        /// <summary>
        /// 初始化登录控件
        /// </summary>
        /// <returns></returns>
        private int InitOnlineUser()
        {
            try
            {
                // Read after the constructor has called SetServerAddr; an empty value returns -1
                // before the login control is touched.
                string sPlatUrl = PublicClass.strLoginServer;
                if (string.IsNullOrEmpty(sPlatUrl))
                {
                    return -1;
                }
                string sModuleID = "261";   //应用标识码
                string sSlogan = "登录个人网盘"; //程序标语

                // The module id and slogan are passed by ref as the control requires; only a
                // successful InitDLL followed by a successful DoLogin yields 1.
                if (login.InitDLL(ref sPlatUrl, ref sModuleID))
                {
                    if (login.DoLogin(ref sSlogan))
                    {
                        // The global userInfo built here supplies the token, user id, name and
                        // photo that Window_Loaded uses.
                        PublicClass.userInfo = new UserInfo()
                        {
                            UserID = login.UserID,
                            UserName = login.UserName,
                            UserType = login.UserType,
                            UserPhoto = login.PhotoPath,
                            Token = login.Token,
                        };
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return -2;
                }
            }
            catch
            {
                // Any exception from the control maps to -3, which the constructor reports as a
                // general system error.
                return -3;
            }
        }


        /// <summary>
        /// 关闭登录控件
        /// </summary>
        private void CloseWindow()
        {
            // Drops the login reference and forces two full collections with a wait for pending
            // finalizers, so the released login object can be finalized before the window closes.
            // DoEvents pumps pending WinForms messages in the meantime.
            login = null;
            System.GC.Collect();
            System.GC.WaitForFullGCComplete();
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.Windows.Forms.Application.DoEvents();
            this.Close();
        }


        /// <summary>
        /// 主界面加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //1.1、 校验产品使用范围
            string url = "method=GetProductUseRange&token=" + PublicClass.userInfo.Token;
            // CommonRequest's result replaces the empty list; the first item's Error value 0 means
            // the product info request succeeded.
            IList<ProductBaseInfo> list = new List<ProductBaseInfo>();
            list = DataHandle.CommonRequest<ProductBaseInfo>(url);
            if (list[0].Error == 0)
            {
                // When PlatVersion is "4", only users whose UserType is 1 may continue.
                if (list[0].PlatVersion == "4" && PublicClass.userInfo.UserType != 1)
                {
                    System.Windows.MessageBox.Show("您没有权限使用，如需使用，请联系管理员。", "温馨提示");
                    CloseWindow();
                }
            }
            else
            {
                System.Windows.MessageBox.Show("获取产品基础信息失败，请检查网络后重新尝试!","温馨提示");
                CloseWindow();
            }
            //1.2、云平台版本界面特殊处理
            if(cloudPlatForm_flag)
            {
                //关闭按钮不显示
                btnClose.Visibility=System.Windows.Visibility.Hidden;
                //最大化按钮位置设置
                Canvas.SetRight(btnMax, 10);
                //还原按钮位置设置
                Canvas.SetRight(btnRoll, 10);
                //最小化按钮位置设置
                Canvas.SetRight(btnMin, 34);
            }
            //2、初始化定时器
            uploadTimer.Tick += new EventHandler(UploadTimer_Tick);
            // TimeSpan(days, hours, minutes, seconds, milliseconds), so both timers tick every 5
            // ms on the UI dispatcher.
            uploadTimer.Interval = new TimeSpan(0, 0, 0, 0, 5);
            uploadTimer.Start();

            downTimer.Tick += new EventHandler(DownloadTimer_Tick);
            downTimer.Interval = new TimeSpan(0, 0, 0, 0, 5);
            downTimer.Start();

            // PhotoPath must be an absolute URI string; otherwise the Uri constructor throws.
            imgUserPhoto.Source = new BitmapImage(new Uri(PublicClass.userInfo.UserPhoto));
            lbUserName.Content = PublicClass.userInfo.UserName;

            //3、设置位置、添加操作记录
            PublicClass.strXmlUpload = PublicClass.userInfo.UserID + "_Upload.xml";
            // File names are built per user, e.g. user id "42" gives "42_Upload.xml" and
            // "42_Download.xml"; they are set before the cache imports in steps 5 and 6.
            PublicClass.strXmlDownload = PublicClass.userInfo.UserID + "_Download.xml";

            InitFormPosition();
            // First navigation record: step 1, type 1, root folder (empty id), all file types
            // (-1), page 1, current showMode and no path tabs; it is stored in opTrack and step is
            // set to 1.
            OperateTrack track = new OperateTrack()
            {
                Step = 1,
                Type = 1,
                FolderID = "",
                FileType = -1,
                SearchContent = "",
                PageIndex = 1,
                Mode = showMode,
                NavList = null
            };
            PublicClass.opTrack.Add(track);
            PublicClass.step = 1;

            //4.1、获取用户使用容量信息
            if (!InitCapacity())
            {
                // A capacity failure is logged (PrevWriteErrorLog then WriteErrorLog) and returns
                // early, so the cached transfers are not restored and the list views are never
                // bound.
                PublicClass.PrevWriteErrorLog("用户使用容量数据异常，初始化失败！");
                PublicClass.WriteErrorLog();
                return;
            }
            //4.2、获取云盘文件
            if (!InitFileList(1, PublicClass.folderID, 0))
            {
                PublicClass.PrevWriteErrorLog("用户资料数据异常，初始化失败！");
                PublicClass.WriteErrorLog();
                return;
            }
            //5、导入上传传输缓存数据
            IList<UploadFile> uploadFileList = Upload.ImportCacheFile();
            // A null or empty cache skips the restore, and the totals and "start all" button keep
            // their initial state.
            if (uploadFileList != null && uploadFileList.Count != 0)
            {
                string iconUrl = "";
                int type = 0;
                foreach (UploadFile item in uploadFileList)
                {
                    iconUrl = "";
                    // GetFileType sorts the suffix into groups 1 to 5; group 5 is split further by
                    // extension, and any other value leaves iconUrl empty.
                    type = Upload.GetFileType(item.Suffix);
                    switch (type)
                    {
                        case 1://其他文档类
                            iconUrl = "/Images/doc_30.png";
                            break;
                        case 2://视频类
                            iconUrl = "/Images/video_30.png";
                            break;
                        case 3://音频类
                            iconUrl = "/Images/music_30.png";
                            break;
                        case 4://照片类
                            iconUrl = "/Images/picture_30.png";
                            break;
                        case 5:
                            // Takes the text after the last dot, lowercased, e.g. "Backup.TAR.GZ"
                            // gives "gz" (zip icon). A name with no dot has LastIndexOf -1, so the
                            // whole name is used as the extension.
                            String endTag = item.FileName.Substring(item.FileName.LastIndexOf(".") + 1, item.FileName.Length - item.FileName.LastIndexOf(".") - 1).ToLower();
                           switch (endTag)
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
                    // Unfinished states (interrupted, queued, uploading or any "ERROR..." state)
                    // are restored as paused rows. The two success states go to the finished list,
                    // and records in any other state are not shown.
                    if (item.State.Equals("INTERRUPT") || item.State.Equals("INQUEUE") || item.State.Equals("UPLOADING") || item.State.StartsWith("ERROR"))
                    {
                        // The size text is uploaded bytes (chunks done × chunkSize) over the first
                        // block's TotalSize, and the row bar is 180 px scaled by Percent/100.
                        UploadFileInfo file = new UploadFileInfo()
                        {
                            FileID = item.FileID,
                            FileName = item.FileName,
                            FilePath = item.FilePath,
                            FileSize = PublicClass.SizeTranslate(item.Chunk * Upload.chunkSize)
                                        + "/" + PublicClass.SizeTranslate(item.Blocks[0].TotalSize),
                            Pid = item.Pid,
                            State = "暂停中...",
                            FileIconUrl = iconUrl,
                            Width = (180 * (item.Percent /  100)).ToString(),
                            IconWidth = "12",
                            OperateImg = "Images/btnPause.png",
                            OperateImgHover = "Images/btnPause_Click.png",
                            OperateTips = "开始"
                        };
                        uploadFilesList.Add(file);
                    }
                    else if (item.State.Equals("STORE-SUCCESS") || item.State.Equals("UPLOAD-SUCCESS"))
                    {
                        FinishFileInfo file = new FinishFileInfo()
                        {
                            FileIconUrl = iconUrl,
                            FileID = item.FileID,
                            FileName = item.FileName,
                            FilePath = item.Pid,
                            FileSize = PublicClass.SizeTranslate(item.Blocks[0].TotalSize),
                            TypeContent = "上传完成",
                            TypeIconUrl = "/Images/imgUploadBg.png",
                            UpdateTime = item.Time
                        };
                        finishFilesList.Add(file);
                        // The finished-count label is kept as integer text and incremented once
                        // per restored finished item; non-numeric text would make Convert.ToInt32
                        // throw.
                        tbFileCount.Text = (Convert.ToInt32(tbFileCount.Text) + 1).ToString();
                    }
                }
                // A zero total avoids dividing by zero. Otherwise the ratio is rounded to 4
                // places, e.g. 1 of 3 bytes gives 0.3333, shown as "33.33%" with a bar 620 ×
                // 0.3333 ≈ 206.6 px wide.
                if (Upload.totalSize == 0)
                {
                    totalUploadPercent.Text = "0.00%";
                    totalUploadProgress.Width = 0;
                }
                else
                {
                    double allUploadSizePercent = Convert.ToDouble(Math.Round(Convert.ToDecimal(Upload.totalUploadSize) / Upload.totalSize, 4));
                    totalUploadPercent.Text = (allUploadSizePercent * 100).ToString() + "%";
                    totalUploadProgress.Width = 620 * allUploadSizePercent;
                    TextBlock tb = GetChildObject<TextBlock>(btnAllOperate_Upload, "tb");
                    // Restored uploads are all paused, so the batch button is switched to its
                    // "start all" state (Tag "0").
                    btnAllOperate_Upload.Tag = "0";
                    tb.Text = "全部开始";
                }
            }
            //6、导入下载传输缓存数据
            IList<DownloadFile> downloadFileList = Download.ImportCacheFile();
            if (downloadFileList != null && downloadFileList.Count != 0)
            {
                string iconUrl = "";
                int type = 0;
                foreach (DownloadFile item in downloadFileList)
                {
                    iconUrl = "";
                    // Download records keep their own FileType, so the icon comes from it instead
                    // of from a suffix lookup.
                    type = item.FileType;
                    switch (type)
                    {
                        case 1://其他文档类
                            iconUrl = "/Images/doc_30.png";
                            break;
                        case 2://视频类
                            iconUrl = "/Images/video_30.png";
                            break;
                        case 3://音频类
                            iconUrl = "/Images/music_30.png";
                            break;
                        case 4://照片类
                            iconUrl = "/Images/picture_30.png";
                            break;
                        case 5:
                            String endTag = item.FileName.Substring(item.FileName.LastIndexOf(".") + 1, item.FileName.Length - item.FileName.LastIndexOf(".") - 1).ToLower();
                            switch (endTag)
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
                    // Same split as for uploads, but the active download state is "SENDING" and
                    // the only finished state is "SUCCESS".
                    if (item.State.Equals("INTERRUPT") || item.State.Equals("INQUEUE") || item.State.Equals("SENDING") || item.State.StartsWith("ERROR"))
                    {
                        // The bar width is guarded for FileSize 0; otherwise it is 180 ×
                        // DownSize/FileSize rounded to 4 places, e.g. 50 of 200 gives 45.
                        DownFileInfo file = new DownFileInfo()
                        {
                            FileID = item.FileID,
                            FileName = item.FileName,
                            FileSize = PublicClass.SizeTranslate(item.DownSize)
                                        + "/" + PublicClass.SizeTranslate(item.FileSize),
                            FileIconUrl = iconUrl,
                            DirPath = item.DirPath,
                            State = "暂停中...",
                            Width = (item.FileSize == 0 ? 0 : 180 * (Math.Round(Convert.ToDecimal(item.DownSize) / item.FileSize, 4))).ToString(),
                            IconWidth = "12",
                            OperateImg = "Images/btnPause.png",
                            OperateImgHover = "Images/btnPause_Click.png",
                            OperateTips="开始"
                        };
                        downFilesList.Add(file);
                    }
                    else if (item.State.Equals("SUCCESS"))
                    {
                        FinishFileInfo file = new FinishFileInfo()
                        {
                            FileIconUrl = iconUrl,
                            FileID = item.FileID,
                            FileName = item.FileName,
                            FilePath = item.DirPath,
                            FileSize = PublicClass.SizeTranslate(item.FileSize),
                            TypeContent = "下载完成",
                            TypeIconUrl = "/Images/btnDownLIst.png",
                            UpdateTime = item.Time
                        };
                        finishFilesList.Add(file);
                        tbFileCount.Text = (Convert.ToInt32(tbFileCount.Text) + 1).ToString();
                    }
                }
                if (Download.totalSize == 0)
                {
                    tbDownPercent.Text = "0.00%";
                    totalDownProgress.Width = 0;
                }
                else
                {
                    // Here the percentage is scaled by 100 first and divided back for the width,
                    // e.g. 0.25 gives "25%" and 155 px.
                    double allDownSizePercent = Convert.ToDouble(Math.Round(Convert.ToDecimal(Download.totalDownSize) / Download.totalSize, 4)) * 100;
                    tbDownPercent.Text = allDownSizePercent.ToString() + "%";
                    totalDownProgress.Width =620 * (allDownSizePercent / 100);
                    TextBlock tb = GetChildObject<TextBlock>(btnAllOperate_Down, "tb");
                    btnAllOperate_Down.Tag = "0";
                    tb.Text = "全部开始";
                }
            }
            //初始化传输列表个数与宽度
            Label label = GetChildObject<Label>(btnShowP, "transportText");
            // The button width grows with the digit count: 0 gives plain text at 100; 1–9 gives
            // 116; 10–99 gives 122; 100–999 gives 130; 1000 or more shows "999+" at 140. For
            // example, 25 pending shows "传输列表(25)" at 122.
            int transportCount = uploadFilesList.Count + downFilesList.Count;
            if (transportCount == 0)
            {
                label.Content = "传输列表";
                btnShowP.Width = 100;
            }
            if (transportCount > 0 && transportCount < 10)
            {
                label.Content = "传输列表(" + transportCount + ")";
                btnShowP.Width = 116;
            }
            if (transportCount >= 10 && transportCount < 100)
            {
                label.Content = "传输列表(" + transportCount + ")";
                btnShowP.Width = 122;
            }
            if (transportCount >= 100 && transportCount < 1000)
            {
                label.Content = "传输列表(" + transportCount + ")";
                btnShowP.Width = 130;
            }
            if (transportCount >= 1000)
            {
                label.Content = "传输列表(999+)";
                btnShowP.Width = 140;
            }

            //数据绑定
            listPath.ItemsSource = navList;
            // Bound after the collections are filled; later Add and Remove calls update the views
            // through ObservableCollection notifications. An empty upload list hides the header
            // and list and shows the "no upload tasks" tip.
            lvUploadFiles.ItemsSource = uploadFilesList;
            if (uploadFilesList.Count == 0)
            {
                noTransferTips.Visibility = Visibility.Visible;
                noContentTipsWord.Text = "当前没有上传任务～";
                bdUploadHead.Visibility=Visibility.Hidden;
                lvUploadFiles.Visibility=Visibility.Hidden;
            }
            lvDownFiles.ItemsSource = downFilesList;
            lvFinishFiles.ItemsSource = finishFilesList;
        }

        /// <summary>
        /// UI权限过滤
        /// </summary>
        public void InitUIPIFilter()
        {
            try
            {
                // Adds drag-drop and copy-data messages to the process message filter, so they can
                // still reach the window from lower-integrity processes when the app runs
                // elevated. A failure is only logged.
                Win32.ChangeWindowMessageFilter(Win32.WM_DROPFILES, Win32.MSGFLT_ADD);
                Win32.ChangeWindowMessageFilter(Win32.WM_COPYDATA, Win32.MSGFLT_ADD);
                Win32.ChangeWindowMessageFilter(Win32.WM_COPYGLOBALDATA, Win32.MSGFLT_ADD);
            }
            catch (Exception ex)
            {
                PublicClass.PrevWriteErrorLog(ex.ToString(), PublicClass.GetCurFileName(), PublicClass.GetCurLineNum());
                PublicClass.WriteErrorLog();
            }
        }

        /// <summary>
        /// 初始化句柄
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The base call comes first because the HwndSource exists only after the handle is
            // created; without the hook, WndProc would never see the token message.
            base.OnSourceInitialized(e);

            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                //注册程序打开时监视事件
                source.AddHook(new HwndSourceHook(WndProc));
            }
        }

        /// <summary>
        /// 窗口事件处理
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            //令牌过期
            if (msg == ((int)RegisterWindowMessage("TokenExpired")))
            {
                // RegisterWindowMessage returns the same id on every call for "TokenExpired".
                // Transfers are stopped and the window hidden before the modal notice, so no
                // upload or download runs with the expired token.
                LogoutFunc();
                mbWindow = new MessageBoxWindow();
                mbWindow.winWidth = 420;
                mbWindow.tipsType = 2;
                // The icon path is built from the executable's folder, so the image has to ship in
                // an Images folder beside the executable.
                mbWindow.tipsIconUrl = string.Format("{0}\\Images\\errorTipsIcon.png",System.Windows.Forms.Application.StartupPath);
                mbWindow.tipsContent = "与服务器断开链接，请重新登录！";
                mbWindow.InitFormContent();
                mbWindow.Owner = this;
                mbWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // ShowDialog blocks until the notice is dismissed, and only then does the login
                // control open.
                mbWindow.ShowDialog();
                //打开登录窗口
                string sPlatUrl = PublicClass.strLoginServer;
                string sModuleID = "261";   //应用标识码
                string sSlogan = "登录个人网盘"; //程序标语
                // Same InitDLL then DoLogin sequence as InitOnlineUser. Success refreshes userInfo
                // (new token) and shows the window LogoutFunc hid; either failure closes through
                // CloseWindow.
                if (login.InitDLL(ref sPlatUrl, ref sModuleID))
                {
                    if (login.DoLogin(ref sSlogan))
                    {
                        PublicClass.userInfo = new UserInfo()
                        {
                            UserID = login.UserID,
                            UserName = login.UserName,
                            UserType = login.UserType,
                            UserPhoto = login.PhotoPath,
                            Token = login.Token
                        };
                        this.Show();
                    }
                    else
                    {
                        CloseWindow();
                    }
                }
                else
                {
                    CloseWindow();
                }

            }
            // The return is zero and handled is never set, so every message, including the token
            // one, still goes on to normal processing.
            return IntPtr.Zero;
        }

        /// <summary>
        /// 权限信息失效，数据保存，函数退出到云盘状态
        /// </summary>
        private void LogoutFunc()
        {
            // A single try covers all the stop steps. An exception silently skips the remaining
            // steps, but the window is still hidden after the catch.
            try
            {
                //终止上传线程
                if (Upload.threadUpload != null)
                {
                    // The upload file stream is released before the thread is aborted, so the
                    // abort does not leave the file held open.
                    if (Upload.stream != null)
                    {
                        Upload.stream.Dispose();
                        Upload.stream.Close();
                    }
                    // Thread.Abort raises a ThreadAbortException inside the upload thread.
                    Upload.threadUpload.Abort();
                }
                //终止上传请求
                if (PublicClass.uploadReq != null)
                {
                    PublicClass.uploadReq.Abort();
                }
                //终止下载线程
                if (Download.threadDownload != null)
                {
                    Download.threadDownload.Abort();
                }
                // Both states are reset to "IDLE" once their threads are stopped, before the
                // requests are aborted and the stores rewritten.
                Upload.uploadState = "IDLE";
                Download.downloadState = "IDLE";
                //终止下载请求
                if (PublicClass.downloadReq != null)
                {
                    PublicClass.downloadReq.Abort();
                }

                //4、按照当前的状态，更改为等待状态，并更新存储xml  把上传文件的列表中播送状态更改为继续，在存储
                if (uploadFilesList.Count > 0)
                {
                    // The stored upload and download records are rewritten only when their list
                    // has rows.
                    DataHandle.UpdateStoreUploadFileByLogout();
                }
                if (downFilesList.Count > 0)
                {
                    DataHandle.UpdateStoreDownFileByLogout();
                }
            }
            catch
            {
            }
            //隐藏
            Hide();
        }
        #endregion

    }
}
