/*
 * Queues local files, splits them into 2 MB chunks and uploads them one chunk at a time in a
 * single pass, keeping all state in static fields shared with the UI and other classes.
 * InsertQueued and ImportCacheFile fill filesList, expanding dropped folders through
 * GetDropEnterFilesPath and slicing each file with CutFile. StartUpload then walks the list, reads
 * each chunk from the shared stream with GetChunk, posts it with DoSend and retries failures;
 * after the last chunk UploadSuccess records the file. Each entry's State string drives the flow,
 * since pause, delete and errors set it from other calls and it is checked between chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using System.Windows.Threading;
using System.Threading;
using System.Windows;

namespace PersonDiskApp
{
    public static class Upload
    {
        //文件上传列表
        public static IList<UploadFile> filesList = new List<UploadFile>();
        //上传总大小
        public static long totalSize = 0;
        //已上传总大小
        public static long totalUploadSize = 0;
        //剩余空间
        public static long overage = 0;
        /// <summary>
        /// The entry currently being sent; DelUploadFile and Loop read it, and nothing here clears
        /// it when a pass ends.
        /// </summary>
        public static UploadFile file = null;
        //分块大小
        public static int chunkSize =2 * 1024 * 1024;// 2097152;
        //上传状态 IDLE:空闲 UPLOADING:上传中
        public static string uploadState = "IDLE";
        /// <summary>
        /// The chunk whose bytes are loaded; its Byte buffer is cleared after each successful send.
        /// </summary>
        public static ChunkInfo block = null;
        /// <summary>
        /// One read stream is shared for the current file; it is disposed before the next file is
        /// opened and when an upload stops or fails.
        /// </summary>
        public static FileStream stream = null;
        //上传重试次数
        public static int retryCount = 1;
        //请求超时时间
        public static int timeout = 2 * 60 * 1000;
        public static Thread threadUpload = null;
        /// <summary>
        /// start and end bound the progress animation in bytes: Loop moves start toward end, and
        /// UpdateProgress widens the range to each sent chunk.
        /// </summary>
        public static long start = 0L;
        public static long end = 0L;
        /// <summary>
        /// Bytes Loop advances per call, 204,800 here; it is set to 0 when a file finishes, fails
        /// or is deleted.
        /// </summary>
        public static long speed = 200 * 1024L;
        /// <summary>
        /// Handshake flag: after each file the pass polls every 10 ms until it becomes true, then
        /// clears it again.
        /// </summary>
        public static bool doNext = true;
        //上传方式 是否下载合并上传 1:合并 2:不合并
        public static int uploadMode = 1;
        public static bool isCutDown = false;
        #region 上传文件
        public static void UploadMain(object obj)
        {
            StartUpload(obj.ToString());
        }

        public static void StartUpload(string fileID)
        {
            // An empty ID runs a full pass over the queue; any other ID requeues just that entry.
            if (fileID.Equals(""))
            {
                doNext = false;
                //开始上传
                if (uploadMode == 1)
                {
                    // In merged mode every unfinished entry, paused ones included, is marked
                    // INQUEUE so the pass resumes them; in other modes INTERRUPT entries stay
                    // paused and are skipped below.
                    foreach (UploadFile item in filesList)
                    {
                        if (!item.State.Equals("DELETE") && !item.State.Equals("STORE-SUCCESS") && !item.State.Equals("UPLOAD-SUCCESS") && !item.State.StartsWith("ERROR"))
                        {
                            item.State = "INQUEUE";
                        }
                    }
                }

                // filesList.Count is reread on each iteration, so entries appended during the
                // pass, such as a file resumed by ID, are still reached.
                for (int i = 0; i < filesList.Count; i++)
                {
                    bool isContinue = true;
                    uploadState = "UPLOADING";
                    file = filesList[i];
                    // Skipped entries set uploadState to WAITING, but the next iteration sets
                    // UPLOADING again, so after the loop it reads WAITING when the last entry
                    // visited was skipped.
                    if (file.State.Equals("INTERRUPT") || file.State.Equals("DELETE") || file.State.StartsWith("ERROR"))
                    {
                        //暂停 or 删除 or 异常
                        uploadState = "WAITING";
                        continue;
                    }
                    if (!File.Exists(file.FilePath))
                    {
                        //文件不存在
                        file.State = "ERROR_1";
                        UploadError();
                        continue;
                    }
                    // Chunks 0 in the first block marks a file CutFile could not open, so the file
                    // is cut again to pick up its current size and lock state; failing again gives
                    // ERROR_5.
                    if (file.Blocks[0].Chunks == 0)//刷新获取文件大小
                    {
                        IList<ChunkInfo> b = CutFile(file.FilePath);
                        if (b[0].Chunks == 0)
                        {
                            file.State = "ERROR_5";
                            UploadError();
                            continue;
                        }
                        file.Blocks = b;
                    }
                    // BeforeSend compares the whole file size, not the bytes still to send, with
                    // overage.
                    if (!BeforeSend())//空间不足
                    {
                        //空间不足
                        file.State = "ERROR_2";
                        UploadError();
                        continue;
                    }
                    IList<ChunkInfo> blocks = file.Blocks;
                    // Index to resume from: 0 for a new file, or for a paused file the chunk that
                    // was being sent when it stopped.
                    int Chunk = file.Chunk;
                    start = blocks[Chunk].StartSize;
                    end = blocks[Chunk].EndSize;
                    if (stream != null)
                    {
                        stream.Dispose();
                        stream.Close();
                    }
                    stream = new FileStream(file.FilePath, FileMode.Open, FileAccess.Read);
                    UploadResult ret = new UploadResult();
                    for (int j = Chunk; j < blocks.Count; j++)
                    {
                        // State is rechecked before every chunk because pause and delete change it
                        // from other calls; on a stop the stream is closed and any pending request
                        // in PublicClass.uploadReq is aborted.
                        if (file.State.Equals("INTERRUPT") || file.State.Equals("DELETE") || file.State.StartsWith("ERROR"))
                        {//暂停 or 删除 or 异常
                            try
                            {
                                if (stream != null)
                                {
                                    stream.Dispose();
                                    stream.Close();

                                }
                                if (PublicClass.uploadReq != null)
                                {
                                    PublicClass.uploadReq.Abort();
                                }
                            }
                            catch { }
                            break;
                        }
                        file.State = "UPLOADING";
                        file.Chunk = j;
                        // GetChunk fills blocks[j] itself and returns it, so block and blocks[j]
                        // are the same object.
                        block = GetChunk(blocks[j]);
                        if (DoSend(out ret))
                        {
                            UpdateProgress();
                            // The chunk buffer is dropped once sent so finished chunks do not stay
                            // in memory.
                            block.Byte = null;
                            // The last chunk is the one whose index equals Chunks - 1, e.g. chunk
                            // 2 of 3; the FilePath in its response is passed to UploadSuccess with
                            // the file's total size.
                            if (block.Chunk == block.Chunks - 1)
                            {
                                speed = 0;
                                //最后一块 更新数据库上传成功
                                DataHandle.UpdateStoreUploadFile((file.Chunks - 1).ToString(), "100", "UPLOAD-SUCCESS");

                                file.State = "UPLOAD-SUCCESS";
                                UploadSuccess(file.Suffix, ret.FilePath, block.TotalSize);
                                break;
                            }
                            DataHandle.UpdateStoreUploadFile("", "", "");
                        }
                        else
                        {//上传失败重试
                            // With retryCount 1 a failed chunk gets one more attempt, two in all;
                            // if the last retry fails the file becomes ERROR_3 and its remaining
                            // chunks are abandoned.
                            for (int r = 0; r < retryCount; r++)
                            {
                                if (DoSend(out ret))
                                {
                                    UpdateProgress();
                                    block.Byte = null;
                                    if (block.Chunk == block.Chunks - 1)
                                    {
                                        speed = 0;
                                        //最后一块 更新数据库上传成功
                                        DataHandle.UpdateStoreUploadFile((file.Chunks - 1).ToString(), "100", "UPLOAD-SUCCESS");
                                        file.State = "UPLOAD-SUCCESS";
                                        UploadSuccess(file.Suffix, ret.FilePath, block.TotalSize);
                                        break;
                                    }
                                    DataHandle.UpdateStoreUploadFile("", "", "");
                                    break;//成功后跳出尝试
                                }
                                else
                                {
                                    if (r == retryCount - 1)//重试次数做多的时候
                                    {
                                        speed = 0;
                                        isContinue = false;
                                        file.State = "ERROR_3";
                                        UploadError();
                                    }
                                }
                            }
                        }
                        if (!isContinue)
                        {
                            break;
                        }
                    }
                    //判断是否分块存储成功
                    while (true)
                    {
                        // Waits before moving to the next file until doNext turns true, then
                        // clears it for the next handshake.
                        if (doNext) { break; }
                        Thread.Sleep(10);//延迟10毫秒
                    }
                    doNext = false;
                }
                if (uploadState.Equals("WAITING"))
                {
                    UploadFinished();
                }
            }
            else
            {
                // If no entry matches the ID, item stays a blank UploadFile.
                UploadFile item = new UploadFile();
                foreach (UploadFile f in filesList)
                {
                    if (f.FileID.Equals(fileID))
                    {
                        item = f;
                        item.State = "INQUEUE";
                        break;
                    }
                }
                // While a pass runs, the entry is appended again as a copy so the running loop
                // reaches it; the original is renamed with a Temp suffix and marked DELETE so the
                // loop skips it and UploadFinished removes it.
                if (uploadState.Equals("UPLOADING"))
                {
                    //不会在此种情况下添加一个同样的文件
                    filesList.Add(new UploadFile
                    {
                        FileID = item.FileID,
                        FileName = item.FileName,
                        FilePath = item.FilePath,
                        Percent = item.Percent,
                        Blocks = item.Blocks,
                        Chunk = item.Chunk,
                        Chunks = item.Chunks,
                        Suffix = item.Suffix,
                        State = item.State,
                        Pid = item.Pid
                    });
                    item.FileID += "Temp";
                    item.State = "DELETE";
                }
                else
                {
                    // With no pass running, a full pass starts on the calling thread.
                    StartUpload("");
                }
            }
        }

        public static bool BeforeSend()
        {
            // A file exactly the size of overage is still allowed.
            if (file.Blocks[0].TotalSize > overage)
            {
                return false;
            }
            return true;
        }
        public static bool DoSend(out UploadResult ret)
        {
            // Returns the result of PublicClass.HttpPostData and passes its UploadResult out
            // through ret.
            return PublicClass.HttpPostData(out ret);
        }

        #endregion
        #region 文件操作

        /// <summary>
        /// 写入上传文件
        /// </summary>
        /// <param name="filesPath"></param>
        public static IList<UploadFile> InsertQueued(string[] filesPath)
        {
            IList<UploadFile> retList = new List<UploadFile>();
            // Moving IDLE to QUEUE marks that files are waiting; any other state is left as it is.
            if (uploadState == "IDLE")
            {
                uploadState = "QUEUE";
            }
            IList<DropFileRelation> drop = new List<DropFileRelation>();
            for (int i = 0; i < filesPath.Length; i++)
            {
                // A folder path is expanded recursively, creating its server folders as it goes; a
                // plain file goes into the current folder PublicClass.folderID.
                if (Directory.Exists(filesPath[i]))
                {
                    IList<DropFileRelation> temp = GetDropEnterFilesPath(filesPath[i], PublicClass.folderID);
                    for (int j = 0; j < temp.Count; j++)
                    {
                        drop.Add(new DropFileRelation { File = temp[j].File, Pid = temp[j].Pid });
                    }
                }
                if (File.Exists(filesPath[i]))
                {
                    System.IO.FileInfo f = new System.IO.FileInfo(filesPath[i]);
                    drop.Add(new DropFileRelation { File = f, Pid = PublicClass.folderID });
                }
            }
            for (int i = 0; i < drop.Count; i++)
            {
                IList<ChunkInfo> block = CutFile(drop[i].File.FullName);
                // Suffix is the text after the last dot, so report.tar.gz gives gz; a name with no
                // dot yields the whole name because LastIndexOf returns -1.
                UploadFile temp = new UploadFile
                {
                    FileID = Guid.NewGuid().ToString(),
                    FileName = drop[i].File.Name,
                    FilePath = drop[i].File.FullName,
                    Percent = 0,
                    Suffix = drop[i].File.Name.Substring(drop[i].File.Name.LastIndexOf(".") + 1, (drop[i].File.Name.Length - drop[i].File.Name.LastIndexOf(".") - 1)),
                    Chunk = 0,
                    Chunks = Convert.ToInt32(drop[i].File.Length / chunkSize) + 1,
                    Blocks = block,
                    State = "INQUEUE",
                    Pid = drop[i].Pid
                };
                // Each new entry goes into both the shared queue and the returned list, is counted
                // in totalSize and is stored through DataHandle, which ImportCacheFile reads back.
                filesList.Add(temp);
                retList.Add(temp);
                totalSize += drop[i].File.Length;
                //添加到待上传文件库 DataHandle
                DataHandle.StoreUploadFile(temp);
            }
            return retList;
        }
        /// <summary>
        /// 导入缓存待上传文件
        /// </summary>
        public static IList<UploadFile> ImportCacheFile()
        {
            IList<UploadFile> temp = DataHandle.GetStoreUploadFile();
            IList<UploadFile> ret = new List<UploadFile>();
            if (temp != null)
            {
                for (int i = 0; i < temp.Count; i++)
                {
                    IList<ChunkInfo> block = CutFile(temp[i].FilePath);
                    // CutFile returns null when the file no longer exists, so such stored entries
                    // are left out of both results.
                    if (block != null)
                    {
                        ret.Add(temp[i]);
                        System.IO.FileInfo f = new System.IO.FileInfo(temp[i].FilePath);
                        // Unfinished entries are queued again but as INTERRUPT, so they wait for
                        // an explicit resume; finished ones are only returned.
                        if (temp[i].State.Equals("INTERRUPT") || temp[i].State.Equals("INQUEUE") || temp[i].State.Equals("UPLOADING") || temp[i].State.StartsWith("ERROR"))
                        {
                            UploadFile item = new UploadFile
                            {
                                FileID = temp[i].FileID,
                                FileName = f.Name,
                                FilePath = temp[i].FilePath,
                                Percent = temp[i].Percent,
                                Suffix = temp[i].Suffix,
                                Chunk = temp[i].Chunk,
                                Chunks = Convert.ToInt32(f.Length / chunkSize) + 1,
                                Blocks = block,
                                State = "INTERRUPT",
                                Pid = temp[i].Pid,
                                Time = temp[i].Time
                            };
                            filesList.Add(item);
                            totalSize += f.Length;
                            // Bytes already sent are estimated from the stored percent: 10,000,000
                            // bytes at 25 gives 2,500,000.
                            totalUploadSize += (long)(f.Length * (temp[i].Percent / 100));
                        }
                        // Returned entries are refreshed from disk with the current name, chunk
                        // count and blocks.
                        temp[i].FileName = f.Name;
                        temp[i].Chunks = Convert.ToInt32(f.Length / chunkSize) + 1;
                        temp[i].Blocks = block;
                    }
                }
            }//end
            return ret;
        }
        /// <summary>
        /// 拖拽进入文件夹
        /// </summary>
        /// <param name="dirPath"></param>
        /// <param name="pid"></param>
        /// <returns></returns>
        public static IList<DropFileRelation> GetDropEnterFilesPath(string dirPath, string pid)
        {
            IList<DropFileRelation> ret = new List<DropFileRelation>();
            if (Directory.Exists(dirPath))
            {
                DirectoryInfo dir = new DirectoryInfo(dirPath);
                string newID = Guid.NewGuid().ToString();
                string retID = string.Empty;
                // Server folder names are cut to their first 20 characters and URI-escaped twice
                // before CreateFolderInfo.
                string folderName = dir.Name.Length > 20 ? dir.Name.Substring(0, 20) : dir.Name;
                int flag = DataHandle.CreateFolderInfo(pid, Uri.EscapeDataString(Uri.EscapeDataString(folderName)), newID, out retID);
                // Flag 1 places children under the newly generated newID, flag 2 under the ID
                // returned in retID; any other flag leaves them under the parent pid.
                if (flag == 1)
                {
                    pid = newID;
                }
                else if (flag == 2)
                {
                    pid = retID;
                }
                foreach (System.IO.FileInfo fi in dir.GetFiles())
                {
                    System.IO.FileInfo fInfo = new System.IO.FileInfo(fi.FullName);
                    // Hidden files are skipped; subfolders are not filtered this way and are all
                    // recursed into, each under this folder's ID.
                    if ((fInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                    {
                        ret.Add(new DropFileRelation { File = fi, Pid = pid });
                    }
                }
                foreach (DirectoryInfo di in dir.GetDirectories())
                {
                    IList<DropFileRelation> temp = GetDropEnterFilesPath(di.FullName, pid);
                    for (int i = 0; i < temp.Count; i++)
                    {
                        ret.Add(new DropFileRelation { File = temp[i].File, Pid = temp[i].Pid });
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// 获取分块信息
        /// </summary>
        /// <param name="_block"></param>
        /// <returns></returns>
        public static ChunkInfo GetChunk(ChunkInfo _block)
        {
            // Seeks the shared stream to the chunk start and reads ByteLength bytes, at most
            // chunkSize, so the int cast holds; stream must already be open on this chunk's file.
            byte[] fileBytes = new byte[_block.ByteLength];
            stream.Seek(_block.StartSize, SeekOrigin.Begin);
            stream.Read(fileBytes, 0, (int)_block.ByteLength);
            _block.Byte = fileBytes;
            fileBytes = null;
            return _block;
        }
        /// <summary>
        /// 指定文件截取文件（将文件切分成多块数据）
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static IList<ChunkInfo> CutFile(string filePath)
        {
            IList<ChunkInfo> ret = new List<ChunkInfo>();
            if (File.Exists(filePath))
            {
                System.IO.FileInfo f = new System.IO.FileInfo(filePath);
                try
                {
                    // A trial open detects a file that cannot be read; its placeholder block with
                    // Chunks 0 is then first in the list, which StartUpload checks as b[0].Chunks.
                    FileStream fTemp = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                    fTemp.Close();
                    fTemp.Dispose();
                }
                catch//文件占用
                {
                    ret.Add(new ChunkInfo
                    {
                        Chunk = 0,
                        Chunks = 0,
                        StartSize = 0,
                        EndSize = 0,
                        TotalSize = 0,
                        Byte = null,
                        ByteLength = 0
                    });
                }
                long len = f.Length;
                if (len > chunkSize)
                {
                    //本次上传的总块数
                    int index_TotalTime = (int)((len + chunkSize - 1) / chunkSize);
                    //本次的结束点
                    long index_endPoint = 0;
                    //按照每一片的大小分块上传
                    long blockSize = chunkSize;
                    for (int i = 0; i < index_TotalTime; i++)
                    {
                        // Only the last chunk is shorter: for 5,000,000 bytes it starts at
                        // 4,194,304, ends at 5,000,000 and is 805,696 bytes long.
                        if (i == (index_TotalTime - 1))
                        {
                            blockSize = index_endPoint + chunkSize > len ? len - index_endPoint : chunkSize;
                        }
                        ChunkInfo block = new ChunkInfo
                        {
                            Chunk = i,
                            Chunks = index_TotalTime,
                            StartSize = index_endPoint,
                            EndSize = index_endPoint + chunkSize > len ? len : index_endPoint + chunkSize,
                            TotalSize = len,
                            Byte = null,
                            ByteLength = blockSize
                        };
                        index_endPoint += chunkSize;
                        ret.Add(block);
                    }
                }
                else
                {
                    // Files up to chunkSize, empty ones included, become one chunk covering the
                    // whole file.
                    ChunkInfo block = new ChunkInfo
                    {
                        Chunk = 0,
                        Chunks = 1,
                        StartSize = 0,
                        EndSize = len,
                        TotalSize = len,
                        Byte = null,
                        ByteLength = len
                    };
                    ret.Add(block);
                }
                return ret;
            }
            return null;
        }
        /// <summary>
        /// 暂停所有
        /// </summary>
        public static void StopUpload()
        {
            for (int i = filesList.Count - 1; i >= 0; i--)
            {
                // Every entry not stored, uploaded or errored becomes INTERRUPT; the running pass
                // sees this before its next chunk and stops.
                if (filesList[i].State != "STORE-SUCCESS"
                    && filesList[i].State != "UPLOAD-SUCCESS"
                    && !filesList[i].State.StartsWith("ERROR"))
                {
                    filesList[i].State = "INTERRUPT";
                }
            }
        }
        /// <summary>
        /// 暂停单个
        /// </summary>
        /// <param name="fileID"></param>
        public static void StopUpload(string fileID)
        {
            foreach (UploadFile item in filesList)
            {
                // Only the first entry with this ID is paused.
                if (item.FileID.Equals(fileID))
                {
                    item.State = "INTERRUPT";
                    break;
                }
            }
        }
        /// <summary>
        /// 上传成功
        /// </summary>
        /// <param name="suffix"></param>
        /// <param name="filePath"></param>
        /// <param name="fileSize"></param>
        public static void UploadSuccess(string suffix, string filePath, long fileSize)
        {
            int iFileType = GetFileType(suffix);
            //上传成功后 写入数据库信息
            if (DataHandle.InsertFileInfo(file.FileName, file.Pid, iFileType, filePath, fileSize) == 1)
            {
                file.State = "STORE-SUCCESS";
                overage -= file.Blocks[0].TotalSize;
                PublicClass.updateSwitch = true;
            }
            else
            {
                file.State = "ERROR_4";
                UploadError();
            }
        }
        /// <summary>
        /// 获取文件类型
        /// </summary>
        /// <param name="suffix"></param>
        /// <returns></returns>
        public static int GetFileType(string suffix)
        {
            int iFileType = 0;
            // Matching ignores case, so MP4 gives 2. Results are 1 documents, 2 video, 3 audio, 4
            // images and 5 anything else, an empty suffix included.
            switch (suffix.ToLower())
            {
                case "mp3":
                case "aac":
                case "wav":
                case "cda":
                case "flac":
                case "m4a":
                case "mid":
                case "mka":
                case "mp2":
                case "mpa":
                case "mpc":
                case "ape":
                case "ofr":
                case "ogg":
                case "ra":
                case "wv":
                case "tta":
                case "ac3":
                case "dts":
                case "wma":
                case "midi":
                    iFileType = 3;
                    break;//音频类型
                case "txt":
                case "xml":
                case "html":
                case "sql":
                case "pdf":
                case "doc":
                case "docx":
                case "xls":
                case "xlsx":
                case "ppt":
                case "pptx":
                case "rtf":
                case "pps":
                case "wps":
                case "wpd":
                case "htm":
                case "chm":
                case "hlp":
                case "lit":
                case "wdl":
                case "ceb":
                case "abm":
                    iFileType = 1;
                    break;//文档类型
                case "avi":
                case "asf":
                case "wmv":
                case "avs":
                case "flv":
                case "mkv":
                case "mov":
                case "3gp":
                case "mp4":
                case "mpg":
                case "mpeg":
                case "dat":
                case "ogm":
                case "vob":
                case "rm":
                case "rmvb":
                case "ts":
                case "tp":
                case "ifo":
                case "nsv":
                case "m4v":
                case "m3u8":
                case "3gpp":
                case "3gpp2":
                case "divx":
                case "f4v":
                case "ram":
                case "v8":
                case "swf":
                case "m2v":
                case "asx":
                case "ndivx":
                case "xvid":
                    iFileType = 2;
                    break;//视频类型
                case "jpeg":
                case "jpg":
                case "tiff":
                case "raw":
                case "bmp":
                case "gif":
                case "png":
                    iFileType = 4;
                    break;//图片类型
                default:
                    iFileType = 5;
                    break;//其它类型
            }
            return iFileType;
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="fileID"></param>
        public static void DelUploadFile(string fileID, out string suffix)
        {
            suffix = "";
            // Deleting the file in progress only marks it DELETE, so the running pass stops at its
            // next chunk check; other entries leave the list at once, and the break right after
            // Remove keeps the foreach from going on over the changed list.
            if (file != null && file.FileID.Equals(fileID))
            {
                speed = 0;
                file.State = "DELETE";
                totalSize -= file.Blocks[0].TotalSize;
                // Counted progress drops by the current chunk's start offset, the bytes before the
                // chunk being sent.
                totalUploadSize -= file.Blocks[file.Chunk].StartSize;
                suffix = file.Suffix;
            }
            else
            {
                foreach (UploadFile item in filesList)
                {
                    if (item.FileID.Equals(fileID))
                    {
                        totalSize -= item.Blocks[0].TotalSize;
                        totalUploadSize -= item.Blocks[item.Chunk].StartSize;
                        suffix = item.Suffix;

                        filesList.Remove(item);
                        break;
                    }
                }
            }
            // The stored record is cleared in both cases, even when no entry matched.
            DataHandle.ClearStoreUploadFileByID(fileID);
        }

        #endregion

        #region 上传异常
        public static void UploadFinished()
        {
            uploadState = "IDLE";
            // Backward iteration keeps RemoveAt from shifting entries not yet visited; stored and
            // deleted entries leave the queue.
            for (int i = filesList.Count - 1; i >= 0; i--)
            {
                if (filesList[i].State == "STORE-SUCCESS" || filesList[i].State == "DELETE")
                {
                    filesList.RemoveAt(i);
                }
            }
            if (stream != null)
            {
                stream.Dispose();
                stream.Close();
            }
            if (threadUpload != null)
            {
                try
                {
                    // The worker thread is aborted with any exception ignored.
                    threadUpload.Abort();
                }
                catch { }
            }
            if (PublicClass.uploadReq != null)
            {
                try
                {
                    PublicClass.uploadReq.Abort();
                }
                catch { }
            }
        }
        /// <summary>
        /// 上传出错
        /// </summary>
        public static void UploadError()
        {
            DataHandle.UpdateStoreUploadFile("", "", "");
            if (stream != null)
            {
                stream.Dispose();
                stream.Close();
            }
            if (PublicClass.uploadReq != null)
            {
                try
                {
                    PublicClass.uploadReq.Abort();//取消Http请求
                }
                catch { }
            }
            // As at the end of each file in StartUpload, waits for doNext and clears it, so the
            // pass goes on to the next entry only after the handshake.
            while (true)
            {
                if (doNext) { break; }
                Thread.Sleep(10);//延迟10毫秒
            }
            doNext = false;
        }

        public static void UpdateProgress()
        {
            // Widens the range to the chunk just sent: start drops to the lower of its value and
            // the chunk start, end rises to the chunk end, so Loop keeps advancing up to the last
            // sent byte.
            start = Math.Min(start, block.StartSize);//2.0.0.9 修复上传成功进度条不动后进度条从0开始跑
            end = Math.Max(end, block.EndSize);
        }
        public static double Loop()
        {
            if (file == null)
            {
                return 0.0;
            }
            if (file.State.Equals("STORE-SUCCESS"))
            {
                file.Percent = 100;
            }
            else
            {
                // start moves by speed per call but never past end: with start 4,000,000, end
                // 4,194,304 and speed 204,800 it steps 194,304 to end, and the same step is added
                // to totalUploadSize.
                if ((start + speed) >= end)
                {
                    long increment = end - start;
                    start += increment;
                    totalUploadSize += increment;
                }
                else
                {
                    start += speed;
                    totalUploadSize += speed;
                }
                double p = 0.0;
                try
                {
                    // Percent is start over the file total, rounded to four decimals: 1,048,576 of
                    // 5,000,000 gives 0.2097, shown as 20.97. A zero total throws on the decimal
                    // division and p stays 0.
                    p = Convert.ToDouble(Math.Round(Convert.ToDecimal(start) / block.TotalSize, 4)) * 100;
                }
                catch { }
                // Until the file is stored, the percent is capped at 99.99 and never moves
                // backwards.
                file.Percent = Math.Min(99.99, Math.Max(p, file.Percent));
            }
            return file.Percent;
        }
        #endregion
    }
}
