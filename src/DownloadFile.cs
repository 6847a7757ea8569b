namespace PersonDiskApp
{
    /// <summary>
    /// 下载文件对象类
    /// </summary>
    public class DownloadFile
    {
        /// <summary>
        /// 文件唯一ID
        /// </summary>
        public string FileID { get; set; }

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 文件类型
        /// </summary>
        public int FileType { get; set; }

        /// <summary>
        /// 本地目录
        /// </summary>
        public string DirPath { get; set; }

        /// <summary>
        /// FTP目录
        /// </summary>
        public string FtpPath { get; set; }

        /// <summary>
        /// 文件已下载大小
        /// </summary>
        public long DownSize { get; set; }

        /// <summary>
        /// 总大小
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// 文件下载状态
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// 文件加入队列时间
        /// </summary>
        public string Time { get; set; }
    }
}
