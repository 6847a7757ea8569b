/*
 * Runs a download queue one file at a time, using shared static state. InsertFileInfo and
 * ImportCacheFile fill filesList and the running byte totals. Start walks the list and calls
 * DoSend for each INQUEUE entry, then waits for doNext before moving on. DoSend resumes into a
 * .part file beside the target; Success copies that file to the final name and deletes it once
 * doNext is true. Stop, Delete and Error coordinate through the interrupt flag and by aborting
 * PublicClass.downloadReq. Progress derives the percent from the .part length and writes it to the
 * XML cache through DataHandle.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Security.Cryptography;
using System.Threading;

namespace PersonDiskApp
{
    /// <summary>
    /// 样本类-下载模块
    /// </summary>
    public static class Download
    {
        #region 静态成员

        /// <summary>
        /// 文件队列
        /// </summary>
        public static IList<DownloadFile> filesList = new List<DownloadFile>();

        /// <summary>
        /// 队列总文件大小
        /// </summary>
        public static long totalSize = 0;

        /// <summary>
        /// 队列下载文件大小
        /// </summary>
        public static long totalDownSize = 0;

        /// <summary>
        /// 断点续传基础大小
        /// </summary>
        public static long baseSize = 0;

        /// <summary>
        /// 当前文件
        /// </summary>
        public static DownloadFile file = null;

        /// <summary>
        /// 下载线程
        /// </summary>
        public static Thread threadDownload = null;

        /// <summary>
        /// 当前下载状态
        /// </summary>
        public static string downloadState = "IDLE";

        /// <summary>
        /// 执行下一个文件
        /// </summary>
        public static bool doNext = true;

        /// <summary>
        /// 下载：单个队列下载，队列成员可中断
        /// </summary>
        public static int downMode = 1;

        /// <summary>
        /// 中断：强行中断下载进程使用
        /// </summary>
        public static bool interrupt = false;

        #endregion

        #region 主控制

        /// <summary>
        /// 下载进程
        /// </summary>
        /// <param name="obj"></param>
        public static void DownloadMain(object obj)
        {
            // obj's ToString() is taken as the file ID, with "" meaning run the whole queue; a
            // null obj throws here.
            Start(obj.ToString());
        }

        /// <summary>
        /// 启动
        /// </summary>
        /// <param name="fileID">文件信息ID，可空</param>
        public static void Start(string fileID)
        {
            #region 一批文件下载
            // An empty ID runs the whole queue, and any other ID re-queues that one entry.
            if (fileID.Equals(""))
            {
                // Cleared before the run so that the wait after each entry blocks until doNext is
                // set to true again.
                doNext = false;
                // In mode 1, every entry that is not DELETE, SUCCESS or starting with ERROR is
                // reset to INQUEUE. For example, INTERRUPT becomes INQUEUE while ERROR_1 stays.
                if (downMode == 1)
                {
                    foreach (DownloadFile file in filesList)
                    {
                        if (!file.State.Equals("DELETE") && !file.State.Equals("SUCCESS") && !file.State.StartsWith("ERROR"))
                        {
                            file.State = "INQUEUE";
                        }
                    }
                }
                if (filesList.Count != 0)
                {
                    // Count is read again on each pass, so entries appended during the run, as the
                    // single-file branch below does, are still reached.
                    for (int i = 0; i < filesList.Count; i++)
                    {
                        file = filesList[i];
                        downloadState = "DOWNLOADING";
                        // Only INQUEUE entries are sent; other entries still go through the wait
                        // below.
                        if (file.State.Equals("INQUEUE"))
                        {
                            file.State = "SENDING";
                            DoSend();                            
                        }
                        // Polls every 10 ms until doNext becomes true, then clears it for the next
                        // entry. Even a skipped entry waits here, so the loop only advances when
                        // doNext is signalled.
                        while (true)
                        {
                            if (doNext)
                            {
                                break;
                            }
                            Thread.Sleep(10);
                        }
                        doNext = false;
                    }
                    // Runs once the loop has passed every entry.
                    Finished();
                    return;
                }
                else
                {
                    Finished();
                    return;
                }
            }
            #endregion
            #region 添加队列之一
            else
            {
                // Starts as a blank object, so an unknown fileID leaves the copied fields null.
                DownloadFile tempFile = new DownloadFile();
                foreach (DownloadFile file in filesList)
                {
                    if (file.FileID.Equals(fileID))
                    {
                        tempFile = file;
                        file.State = "INQUEUE";
                        break;
                    }
                }
                // During a run, a copy is appended to the end of the list so the running loop
                // reaches it. The original is given a Temp suffix and marked DELETE, so the loop
                // skips it and Finished removes it. The copy does not carry FileType or Time.
                if (!downloadState.Equals("IDLE"))
                {
                    filesList.Add(new DownloadFile
                    {
                        FileID = tempFile.FileID,
                        FileName = tempFile.FileName,
                        FileSize = tempFile.FileSize,
                        DownSize = tempFile.DownSize,
                        FtpPath = tempFile.FtpPath,
                        State = tempFile.State,
                        DirPath = tempFile.DirPath
                    });
                    tempFile.FileID = tempFile.FileID + "Temp";
                    tempFile.State = "DELETE";
                }
                else
                {
                    // When idle, this starts the whole queue; in mode 1 that resets every
                    // unfinished entry to INQUEUE, not only this one.
                    Start("");
                }
            }
            #endregion
        }

        /// <summary>
        /// 中断
        /// </summary>
        /// <param name="fileID">文件ID，可空</param>
        public static void Stop(string fileID)
        {
            #region 中断全部
            if (fileID.Equals(""))
            {
                foreach (DownloadFile file in filesList)
                {
                    // Unlike Start, entries whose state starts with ERROR are also turned into
                    // INTERRUPT here.
                    if (!file.State.Equals("DELETE") && !file.State.Equals("SUCCESS"))
                    {
                        file.State = "INTERRUPT";
                    }
                }
                // interrupt is raised before the abort, so if the aborted request leads to Error,
                // the entry keeps INTERRUPT instead of becoming ERROR.
                if (downloadState == "DOWNLOADING")
                {
                    interrupt = true;
                    try
                    {
                        // Any exception from aborting the request is ignored.
                        if (PublicClass.downloadReq != null) { PublicClass.downloadReq.Abort(); }
                    }
                    catch { }
                }
            }
            #endregion
            #region 中断某文件
            else
            {
                foreach (DownloadFile file in filesList)
                {
                    if (file.FileID.Equals(fileID))
                    {
                        file.State = "INTERRUPT";
                        break;
                    }
                }
                // Only the file currently downloading has a request to abort; a queued entry just
                // changes state.
                if (Download.file != null && Download.file.FileID.Equals(fileID))
                {
                    interrupt = true;
                    try
                    {
                        if (PublicClass.downloadReq != null) { PublicClass.downloadReq.Abort(); }
                    }
                    catch { }
                }
            }
            #endregion            
        }

        /// <summary>
        /// 网盘下载文件队列元素插入
        /// </summary>
        /// <param name="dirPath"></param>
        /// <param name="fileName"></param>
        public static void InsertFileInfo(string dirPath, string fileID, string filePath, string fileName, long fileSize, int fileType)
        {
            DownloadFile lfile = new DownloadFile
            {
                FileID = fileID,
                FileName = fileName,
                FileType = fileType,
                DirPath = dirPath,
                FtpPath = filePath,
                FileSize = fileSize,
                DownSize = 0,
                State = "INQUEUE"
            };
            filesList.Add(lfile);
            // totalSize grows by each added file's size; Delete subtracts the size again.
            totalSize += fileSize;
            // Written to the XML cache at once, so the entry is in the cache file before any
            // download starts.
            DataHandle.StoreDownFile(lfile);
        }

        /// <summary>
        /// 从缓存文件中导入队列
        /// </summary>
        /// <returns></returns>
        public static IList<DownloadFile> ImportCacheFile()
        {
            IList<DownloadFile> cachefiles = DataHandle.GetStoreDownFile();
            if (cachefiles != null)
            {
                for (int i = 0; i < cachefiles.Count; i++)
                {
                    // Entries in INTERRUPT, INQUEUE, SENDING or starting with ERROR are loaded as
                    // INTERRUPT, so none restarts until Start runs; SUCCESS and DELETE entries
                    // stay out of filesList.
                    if (cachefiles[i].State.Equals("INTERRUPT") || cachefiles[i].State.Equals("INQUEUE") || cachefiles[i].State.Equals("SENDING") || cachefiles[i].State.StartsWith("ERROR"))
                    {
                        cachefiles[i].State = "INTERRUPT";
                        filesList.Add(cachefiles[i]);
                        totalSize += cachefiles[i].FileSize;
                        // Already-downloaded bytes count toward totalDownSize, so overall progress
                        // continues from the cached sizes.
                        totalDownSize += cachefiles[i].DownSize;
                    }
                }
            }
            // Returns every cached entry, not only the ones queued, or null when there is no cache
            // file.
            return cachefiles;
        }
        #endregion

        #region 下载控制

        /// <summary>
        /// 文件下载请求
        /// </summary>
        public static void DoSend()
        {
            #region 检测本地磁盘空间是否满足下载文件

            // Stays 0 if no drive name matches, which makes any file with a size above zero fail
            // the space check below.
            long diskLeftSpace = 0;

            // Drive root is built from DirPath's first character; for example D:\dl gives D:\.
            string letter = file.DirPath.Trim().Substring(0, 1) + ":\\";

            foreach (DriveInfo info in DriveInfo.GetDrives())
            {
                if (info.Name == letter)
                {
                    diskLeftSpace = info.TotalFreeSpace;
                }
            }

            // Compares the full file size, not the bytes still missing, so a nearly finished
            // resume still needs room for the whole file.
            if (file.FileSize > diskLeftSpace)
            {
                //设置下载文件状态为磁盘空间不足错误
                file.State = "ERROR_1";
                return;
            }
            #endregion

            // A name that resolves outside DirPath, such as ..\x.txt, marks the entry ERROR
            // without any request being sent.
            if (!IsInDirectory(file.DirPath, file.FileName))
            {
                file.State = "ERROR";
                return;
            }

            // Data goes to name.part; for example DirPath D:\dl and a.txt give D:\dl\a.txt.part.
            string localPath = string.Format("{0}\\{1}.{2}", file.DirPath, file.FileName, "part");

            // The length of an existing part file becomes the resume offset; for example a
            // 1048576-byte part sends offset 1048576, and no part file sends 0.
            long offset = 0;
            if (File.Exists(localPath))
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(localPath);
                try
                {
                    offset = fileInfo.Length;
                }
                catch
                {
                    offset = 0;
                }
            }
            // Parameters are FtpPath|doubly escaped name|offset; a true result leads to Success
            // and false to Error.
            if (PublicClass.HttpGetData("method=downLoadFile&params=" + file.FtpPath + "|" + Uri.EscapeDataString(Uri.EscapeDataString(file.FileName)) + "|" + offset, localPath))
            {
                Success();
            }
            else
            {
                Error();
            }
        }

        /// <summary>
        /// 任务完成处理
        /// </summary>
        public static void Success()
        {
            //更改文件状态
            file.State = "SUCCESS";
            // Splits at the last dot for renaming; for example a.tar.gz gives a.tar and .gz, and a
            // name with no dot gets an empty extension.
            int dotIndex = file.FileName.LastIndexOf(".");
            string tempName = dotIndex >= 0 ? file.FileName.Substring(0, dotIndex) : file.FileName;
            string tempType = dotIndex >= 0 ? file.FileName.Substring(dotIndex) : "";
            string localPath = string.Format("{0}\\{1}.{2}", file.DirPath, file.FileName, "part");
            string newPath = string.Format("{0}\\{1}", file.DirPath, file.FileName);
            Thread.Sleep(100);
            System.IO.FileInfo sourceInfo = new System.IO.FileInfo(localPath);
            try
            {
                // On a clash, the first free name(n).ext is chosen; for example, with a.txt and
                // a(1).txt present, the copy goes to a(2).txt.
                if (File.Exists(newPath))
                {
                    //同名文件重命名
                    int tempNum = 1;
                    while (true)
                    {
                        newPath = string.Format("{0}\\{1}({2}){3}", file.DirPath, tempName, tempNum, tempType);
                        if (!File.Exists(newPath))
                        {
                            break;
                        }
                        tempNum++;
                    }
                }
                // Copy, then wait for doNext, then delete the part, so both files exist until the
                // queue loop signals.
                File.Copy(localPath, newPath);
                while (true)
                {
                    if (doNext)
                    {
                        break;
                    }
                    Thread.Sleep(10);
                }
                File.Delete(localPath);
            }
            catch
            {
                // If the final file exists, the state stays SUCCESS even when deleting the part
                // failed; otherwise the entry becomes ERROR and that state is written to the
                // cache.
                if (!File.Exists(newPath))//未生成下载文件
                {
                    file.State = "ERROR";
                    DataHandle.UpdateStoreDownFile(file.DownSize);
                }
            }
        }

        /// <summary>
        /// 任务失败处理
        /// </summary>
        public static void Error()
        {
            // When Stop or Delete set interrupt, the state they assigned is kept and the flag is
            // cleared for the next file; otherwise the failure marks the entry ERROR.
            if (file != null && !interrupt)
            {
                file.State = "ERROR";
            }
            else
            {
                interrupt = false;
            }
        }

        /// <summary>
        /// 队列元素删除
        /// </summary>
        /// <param name="fileID"></param>
        public static void Delete(string fileID, out string filePath)
        {
            filePath = "";

            #region 删除当前下载文件
            // Only the current file in SENDING state has its request aborted; all other cases go
            // to the list branch.
            if (file != null && file.FileID.Equals(fileID) && file.State.Equals("SENDING"))
            {
                interrupt = true;
                try
                {
                    if (PublicClass.downloadReq != null) { PublicClass.downloadReq.Abort(); }
                }
                catch { }
                file.State = "DELETE";
                // Both totals drop by this file's sizes, so overall progress no longer counts it.
                totalSize -= file.FileSize;
                totalDownSize -= file.DownSize;
                // filePath returns the .part path for the caller to remove, and stays empty when
                // the name resolves outside DirPath.
                if (IsInDirectory(file.DirPath, file.FileName))
                {
                    filePath = string.Format("{0}\\{1}.{2}", file.DirPath, file.FileName, "part");
                }
            }
            #endregion
            #region 删除非当前下载文件
            else
            {
                foreach (DownloadFile file in filesList)
                {
                    if (file.FileID.Equals(fileID))
                    {
                        totalSize -= file.FileSize;
                        totalDownSize -= file.DownSize;
                        if (IsInDirectory(file.DirPath, file.FileName))
                        {
                            filePath = string.Format("{0}\\{1}.{2}", file.DirPath, file.FileName, "part");
                        }
                        // The entry is removed from the list only when idle; during a run it is
                        // marked DELETE so the loop's indexes stay valid, and Finished removes it
                        // later.
                        if (downloadState.Equals("IDLE"))
                        {
                            filesList.Remove(file);
                        }
                        else
                        {
                            file.State = "DELETE";
                        }
                        break;
                    }
                }
            }
            #endregion
            //删除XML数据
            DataHandle.ClearStoreDownFileByID(fileID);
        }

        /// <summary>
        /// 判断文件名拼接后的路径是否位于本地目录内
        /// </summary>
        private static bool IsInDirectory(string dirPath, string fileName)
        {
            try
            {
                // A trailing backslash is forced onto the base, so a sibling such as C:\dl2 does
                // not count as inside C:\dl; for example, dir C:\dl with name ..\x resolves to
                // C:\x and fails.
                string basePath = Path.GetFullPath(dirPath).TrimEnd('\\') + "\\";
                string fullPath = Path.GetFullPath(string.Format("{0}\\{1}", dirPath, fileName));
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // A path that cannot be resolved, such as one with invalid characters, counts as
                // outside.
                return false;
            }
        }

        /// <summary>
        /// 下载队列结束后业务
        /// </summary>
        public static void Finished()
        {
            downloadState = "IDLE";
            // Walks backwards so RemoveAt does not skip entries; INTERRUPT and ERROR entries stay
            // in the list for a later run.
            for (int i = filesList.Count - 1; i >= 0; i--)
            {
                if (filesList[i].State == "SUCCESS" || filesList[i].State == "DELETE")
                {
                    filesList.RemoveAt(i);//队列中已完成元素删除
                }
            }
            // When the run ends, the download thread recorded in threadDownload is aborted, and
            // exceptions from Abort are caught here.
            if (threadDownload != null)
            {
                try
                {
                    threadDownload.Abort();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 下载进度
        /// </summary>
        /// <returns></returns>
        public static double Progress()
        {
            if (file == null)
            {
                return 0;
            }
            string localPath = string.Format("{0}\\{1}.{2}", file.DirPath, file.FileName, "part");
            // A finished file at the final name reports 100 without touching the totals or the
            // cache.
            if (File.Exists(string.Format("{0}\\{1}", file.DirPath, file.FileName)))
            {
                return 100;
            }
            if (!File.Exists(localPath))
            {
                // -1 means there is neither a final file nor a part file yet.
                return -1;
            }
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(localPath);
            // The ratio is rounded to four places, scaled, and capped at 100; for example 3000000
            // of 8000000 bytes gives 0.375, then 37.5. A zero FileSize gives 0.
            double percent = file.FileSize == 0 ? 0 : Math.Min(100, ((double)Math.Round(Convert.ToDecimal(fileInfo.Length) / file.FileSize, 4) * 100));
            //当前文件下载大小 变更 
            totalDownSize = totalDownSize - file.DownSize + fileInfo.Length;
            //当前文件下载大小变更 
            file.DownSize = fileInfo.Length;
            // The old DownSize is swapped for the part length in totalDownSize; for example total
            // 500, DownSize 200 and a 300-byte part give 600. The length is also written to the
            // XML cache, so the saved resume size follows the part file.
            DataHandle.UpdateStoreDownFile(fileInfo.Length);
            return percent;
        }

        #endregion
    }
}
