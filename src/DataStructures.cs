namespace PersonDiskApp
{
    #region 资源应用入口地址
    /// <summary>
    /// Unlike the Main* types, the error is a string here, not an int code.
    /// </summary>
    public class ResHttpServerAddr
    {
        public string error { get; set; }
        public string data { get; set; }
    }
    #endregion

    #region 产品基础信息（易班支持）
    public class ProductBaseInfo
    {
        /// <summary>
        /// 返回错误 1：异常
        /// </summary>
        public int Error { get; set; }
        /// <summary>
        /// 产品名称
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// 使用范围
        /// </summary>
        public int UseRange { get; set; }
        /// <summary>
        /// 平台版本
        /// </summary>
        public string PlatVersion { get; set; }
    }
    #endregion

    #region 容量数据
    public class MainCapacity
    {
        /// <summary>
        /// 返回错误 1：any 2：网盘容量为0
        /// </summary>
        public int Error { get; set; }
        /// <summary>
        /// May be null or empty; check it before indexing.
        /// </summary>
        public DetailCapacity[] Data { set; get; }
    }
    public class DetailCapacity
    {
        /// <summary>
        /// 总容量
        /// </summary>
        public long TotalCapacity { get; set; }
        /// <summary>
        /// 已使用容量
        /// </summary>
        public long UseCapacity { get; set; }
        /// <summary>
        /// 有效日期年份
        /// </summary>
        public string Year { get; set; }
    }
    #endregion

    #region 文件信息 - 根目录开始 栏目列表
    public class MainFileInfo
    {
        /// <summary>
        /// 返回错误 1：any
        /// </summary>
        public int Error { get; set; }
        /// <summary>
        /// 资源数量
        /// </summary>
        public int TotalFileCount { get; set; }
        public DetailFileInfo[] Data { get; set; }
    }
    public class DetailFileInfo
    {
        /// <summary>
        /// 文件类型 必填
        /// </summary>
        public FileInfo[] FolderList { get; set; }
        /// <summary>
        /// 文件类型 非必填
        /// </summary>
        public FileInfo[] FileList { get; set; }
    }
    #endregion
    #region 资源列表
    /// <summary>
    /// KindCode返回错误： 0：传入文件类型错误 1：获取资源列表失败 2：不可用的StatusCode 3：CreateType参数有误 4: 排序类型有误
    /// </summary>
    public class MainResInfo
    {
        /// <summary>
        /// 返回错误码 1：any 2：栏目编码错误
        /// </summary>
        public int Error { get; set; }
        /// <summary>
        /// 资源数量
        /// </summary>
        public int TotalFileCount { get; set; }
        public FileInfo[] Data { get; set; }
    }
    #endregion
    #region 文件夹信息
    /// <summary>
    /// This name shadows System.IO.FileInfo inside this namespace, which is why the download code
    /// spells out System.IO.FileInfo.
    /// </summary>
    public class FileInfo : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// 文件ID
        /// </summary>
        public string FileID { set; get; }
        /// <summary>
        /// 文件名称
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 属性栏目 文件名称（用于界面显示折行判断）
        /// </summary>
        public string CutFileName { get; set; }
        /// <summary>
        /// 文件类型
        /// </summary>
        public int FileType { get; set; }
        /// <summary>
        /// 文件图标
        /// </summary>
        public string FileIconUrl { get; set; }
        /// <summary>
        /// 文件大小 字节数
        /// </summary>
        public long FileSize { get; set; }
        /// <summary>
        /// 字符形大小
        /// </summary>
        public string StrFileSize { get; set; }
        /// <summary>
        /// 文件在服务器保存路径
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// 文件夹下载时文件在计算机存储路径
        /// </summary>
        public string FileDelPath { get; set; }
        /// <summary>
        /// 父级ID
        /// </summary>
        public string PID { get; set; }
        public string UpdateTime { get; set; }
        public string UserID { get; set; }
        /// <summary>
        /// 文字截取长度
        /// </summary>
        public double WrapWidth { get; set; }
        public double WordWidth { get; set; }
        /// <summary>
        /// Writing this field directly skips PropertyChanged. Only the OperateImg setter notifies
        /// the view.
        /// </summary>
        public string operateImg { get; set; }
        /// <summary>
        /// 操作图标
        /// </summary>
        public string OperateImg
        {
            get { return this.operateImg; }
            set
            {
                this.operateImg = value;
                if (PropertyChanged != null)
                {
                    // The string must match the property name exactly, or bindings on OperateImg
                    // are not refreshed.
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("OperateImg"));
                }
            }
        }
        /// <summary>
        /// Neither this nor any other property except OperateImg raises PropertyChanged, so a
        /// change here does not refresh bound views.
        /// </summary>
        public bool checkFlag { get; set; }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 复制（列表视图与平铺视图各用一份，图标不同）
        /// </summary>
        public FileInfo Copy()
        {
            // Shallow copy: the PropertyChanged delegate is copied too, so the copy starts with
            // the original's subscribers, and they receive the copy as sender.
            return (FileInfo)this.MemberwiseClone();
        }
    }
    #endregion

    #region 获取拖拽进入文件
    public class DropFileInfo
    {
        public string FileID { get; set; }
        public string FileName { get; set; }
        public int FileType { get; set; }
        public long FileSize { get; set; }
        public string FilePath { get; set; }
        public string PID { get; set; }
        public string DownPath { get; set; }
    }
    #endregion

    #region 公共操作请求返回
    /// <summary>
    /// 返回错误码
    /// </summary>
    public class MainOperate
    {
        /// <summary>
        /// 错误码 1：any
        /// </summary>
        public int Error { get; set; }
        /// <summary>
        /// 操作信息
        /// </summary>
        public OperateRet[] Data { get; set; }
    }
    public class OperateRet
    {
        /// <summary>
        /// 操作结果 正数1成功否则返回失败原因
        /// </summary>
        public int Result { get; set; }
        /// <summary>
        /// 创建新文件夹返回的文件夹ID
        /// </summary>
        public string FolderID { get; set; }
        /// <summary>
        /// 新建/重命名失败-返回的文件名 重命名成功-返回原文件名
        /// </summary>
        public string Name { get; set; }
    }
    #endregion
    #region 文件夹信息
    public class MainFolderInfo
    {
        /// <summary>
        /// 返回错误 1：any
        /// </summary>
        public int Error { get; set; }
        public DetailFolderInfo[] Data { get; set; }
    }
    public class DetailFolderInfo
    {
        /// <summary>
        /// 文件ID
        /// </summary>
        public string FileID { set; get; }
        /// <summary>
        /// 文件名称
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 父级ID
        /// </summary>
        public string PID { get; set; }
        public string UpdateTime { get; set; }
        /// <summary>
        /// 0：无子文件夹
        /// </summary>
        public int HasChild { get; set; }
    }
    #endregion
    #region 上传返回结果
    /// <summary>
    /// Result is a string here, unlike the int codes elsewhere.
    /// </summary>
    public class UploadResult
    {
        public string Result { get; set; }
        public string Message { get; set; }
        public string FilePath { get; set; }
    }
    #endregion

    #region 导航文件夹
    /// <summary>
    /// The transfer list reads only the first returned instance and its Data array, after checking
    /// both for null and empty.
    /// </summary>
    public class MainNavFolder
    {
        /// <summary>
        /// 返回错误 1：any 
        /// </summary>
        public int Error { get; set; }
        /// <summary>
        /// 文件夹信息
        /// </summary>
        public NavFolder[] Data { get; set; }
    }
    public class NavFolder
    {
        /// <summary>
        /// 文件夹ID
        /// </summary>
        public string FolderID { get; set; }
        /// <summary>
        /// 文件夹名称
        /// </summary>
        public string FolderName { get; set; }
    } 
    #endregion
}
