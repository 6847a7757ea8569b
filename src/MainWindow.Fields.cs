/*
 * Declares the callback delegate types and the shared state of the main window: static lists,
 * timers, the message and dialog window references, and the row-data classes its list views bind
 * to. UploadFileInfo and DownFileInfo raise PropertyChanged from their capitalised setters, so a
 * bound row redraws when its size, progress width, state or operate button changes. ObjElem pairs
 * a file ID with one row's TextBlocks, Border and Button, and the upload and download lists of
 * these sit beside the two DispatcherTimers that monitor transfers. Because every field here is
 * static, all MainWindow instances share the same lists, timers and dialogs.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.IO;
using IWshRuntimeLibrary;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Web.Script.Serialization;
using System.Web;
using Newtonsoft.Json;
using ListViewLayoutManager;
using System.Windows.Interop;
using System.ComponentModel;
using PersonDiskApp;

namespace PersonDiskApp
{
    /// <summary>
    /// Callback signatures with plain string arguments; DeleteHandler and TransferHandler take
    /// their IDs in a single string named fileIDs, so caller and handler must agree on how several
    /// IDs are packed into it.
    /// </summary>
    public delegate void UpdateFolderHandler(string folderID, string folderName);
    public delegate void UpdateFileHandler(string fileID, string fileName);
    public delegate void DeleteHandler(string fileIDs);
    public delegate void TransferHandler(string fileIDs, string folderID);
    public delegate void CreateFolderHandler(string folderName);
    public delegate void LogoutHandler();
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Public and static, so this one list is shared by every MainWindow instance and reachable
        /// from any other class.
        /// </summary>
        public static IList<FileInfo> operateFiles = new List<FileInfo>();//操作的文件
        /// <summary>
        /// The parameterless DispatcherTimer constructor binds to the dispatcher of the thread that
        /// runs this static initializer, so its Tick events are raised on that thread.
        /// </summary>
        private static System.Windows.Threading.DispatcherTimer uploadTimer = new System.Windows.Threading.DispatcherTimer();//上传监测 计时器
        private static System.Windows.Threading.DispatcherTimer downTimer = new System.Windows.Threading.DispatcherTimer();//下载监测 计时器

        private static IList<ObjElem> uploadElem = new List<ObjElem>();//上传元素 用于实时刷新上传文件的状态 大小 进度条
        private static IList<ObjElem> downElem = new List<ObjElem>();//下载元素 用于实时刷新下载文件的状态 大小 进度条

        private static MessageBoxWindow mbWindow = null;//提示消息窗口
        /// <summary>
        /// -1 means no upload row is showing its delete buttons; any other value is a row position,
        /// so an index kept after the list changes would refer to whatever row now sits there.
        /// </summary>
        private static int delIndex_UploadList = -1;//上传列表删除标识 用于记住当点击删除时 listview显示的三个按钮栏
        private static int delIndex_DownList = -1;//下载列表删除标识
        /// <summary>
        /// Starts false; the two values choose between the two pages named in its comment.
        /// </summary>
        private static bool cloudPlatForm_flag = false;//版块切换时 记录跳哪个窗口 文件或目录首页
        //数据类型定义

        public class UploadFileInfo : INotifyPropertyChanged
        {            
            public string FileID { set; get; }
            public string FileName { set; get; }
            public string FileIconUrl { set; get; }

            /// <summary>
            /// fileSize is a public field backing FileSize; assigning it directly changes the value
            /// without raising PropertyChanged, so a bound view keeps showing the old size.
            /// </summary>
            public string fileSize;
            public string FileSize
            {
                set {
                    fileSize = value;
                    // The string given to PropertyChangedEventArgs must match the property name
                    // exactly or bindings on FileSize will not refresh; the null check skips
                    // raising when nothing has subscribed.
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("FileSize")); }
                }
                get { return fileSize;}
            }
            
            /// <summary>
            /// width is itself an auto-property, so Width wraps a second property rather than a
            /// field; only writes through Width notify the view, and the same holds for iconWidth,
            /// state, operateImg, operateImgHover and operateTips.
            /// </summary>
            public string width { set; get; }
            public string Width
            {
                set
                {
                    width = value;
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("Width")); }
                }
                get { return width; }
            }
            
            public string iconWidth { set; get; }
            public string IconWidth
            {
                set
                {
                    iconWidth = value;
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("IconWidth")); }
                }
                get { return iconWidth; }
            }

            public string state { set; get; }
            public string State
            {
                set
                {
                    state = value;
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("State")); }
                }
                get { return state; }
            }
            
            /// <summary>
            /// FilePath and Pid, like FileID, FileName and FileIconUrl, raise no notification, so
            /// changing them after the row is bound does not update the view.
            /// </summary>
            public string FilePath { set; get; }
            
            public string Pid { set; get; }
            
            public string operateImg { set; get; }
            public string OperateImg
            {
                set
                {
                    operateImg = value;
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("OperateImg")); }
                }
                get { return operateImg; }
            }
            
            public string operateImgHover { set; get; }
            public string OperateImgHover
            {
                set
                {
                    operateImgHover = value;
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("OperateImgHover")); }
                }
                get { return operateImgHover; }
            }

            public string operateTips { set; get; }
            public string OperateTips
            {
                set
                {
                    operateTips = value;
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("OperateTips")); }
                }
                get { return operateTips; }
            }
            /// <summary>
            /// Raised by the capitalised setters with their own property names; a WPF binding
            /// subscribes when an instance is used as a data item.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

        }
        /// <summary>
        /// Same shape as UploadFileInfo but with DirPath in place of FilePath and Pid, and with
        /// fileSize as an auto-property instead of a field; here too only the capitalised setters
        /// notify.
        /// </summary>
        public class DownFileInfo : INotifyPropertyChanged
        {
            public string FileID { set; get; }
            public string FileName { set; get; }
            public string FileIconUrl { set; get; }
            public string fileSize { set; get; }
            public string FileSize
            {
                set
                {
                    fileSize = value;
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("FileSize")); }
                }
                get { return fileSize; }
            }

            public string width { set; get; }
            public string Width
            {
                set
                {
                    width = value;
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("Width")); }
                }
                get { return width; }
            }

            public string iconWidth { set; get; }
            public string IconWidth
            {
                set
                {
                    iconWidth = value;
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("IconWidth")); }
                }
                get { return iconWidth; }
            }

            public string state { set; get; }
            public string State
            {
                set
                {
                    state = value;
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("State")); }
                }
                get { return state; }
            }
            
            /// <summary>
            /// DirPath has no notification, so a change to it after binding is not shown.
            /// </summary>
            public string DirPath { set; get; }
            public string operateImg { set; get; }

            public string OperateImg
            {
                set
                {
                    operateImg = value;
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("OperateImg")); }
                }
                get { return operateImg; }
            }
             public string operateImgHover { set; get; }
            public string OperateImgHover
            {
                set
                {
                    operateImgHover = value;
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("OperateImgHover")); }
                }
                get { return operateImgHover; }
            }
             public string operateTips { set; get; }

             public string OperateTips
            {
                set
                {
                    operateTips = value;
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("OperateTips")); }
                }
                get { return operateTips; }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>
        /// Does not implement INotifyPropertyChanged, so a bound view shows the values present when
        /// it binds and later assignments are not pushed to it.
        /// </summary>
        public class FinishFileInfo
        {
            public string FileID { set; get; }
            public string FileName { set; get; }
            public string FileIconUrl { set; get; }
            public string FileSize { set; get; }
            public string TypeIconUrl { set; get; }
            public string TypeContent { set; get; }

            public string UpdateTime { set; get; }

            public string FilePath { set; get; }          

        }
        
        /// <summary>
        /// Pairs a FileID with one row's controls so code holding that ID can reach them directly;
        /// these are WPF elements, so they must be accessed on the UI thread that owns them.
        /// </summary>
        public class ObjElem
        {
            public string FileID { set; get; }
            public TextBlock SizeElem { set; get; }
            public TextBlock StateElem { set; get; }
            public System.Windows.Controls.Border ProgressElem { set; get; }
            public System.Windows.Controls.Button OperateElem { set; get; }
        }
        /// <summary>
        /// The dialog references start as null and are static, so each holds at most one window
        /// shared across instances; t_dialogs and pre_dialogs are public, so other classes can read
        /// or replace them as well.
        /// </summary>
        private static CreateFolderWindow dialogs = null;
        private static UpdateFolderWindow u_folder_dialogs = null;
        private static UpdateFileWindow u_file_dialogs = null;
        public static TransferWindow t_dialogs = null;
        public static PreViewWindow pre_dialogs=null;
    }
}
