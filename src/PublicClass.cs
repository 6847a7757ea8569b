/*
 * Holds the client's shared static state and the helpers that use it. SetServerAddr resolves the
 * server addresses once; after that, paging and sort settings, a navigation history stack and a
 * breadcrumb list drive the requests. HttpPostData, HttpGetData and HttpPostRequest talk to
 * strHttpServer, while HttpPostResponse and the two-argument HttpGetResponse talk to
 * strMainServer, so SetServerAddr must succeed before any of them are called. Logging takes two
 * calls: a PrevWriteErrorLog overload puts text into strErrorContent, then WriteErrorLog prepends
 * it to a daily file under xmlStorePath. Win32 wraps user32 calls that read the Explorer folder
 * path under a drop point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Xml;
using System.Windows;
using System.Threading;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Diagnostics;

namespace PersonDiskApp
{
    /// <summary>
    /// Every member is static, so the fields act as process-wide state shared by all windows and
    /// threads, and only the log write is guarded by a lock.
    /// </summary>
    public static class PublicClass
    {
        /// <summary>
        /// Filled by SetServerAddr from the first subsystem entry, and left empty when the server
        /// returns no entries.
        /// </summary>
        public static string addrPersonalDiskWS = "";
        public static string addrResHttpServer = "";
        public static bool isSetting = false;
        public static bool boolIsInit = true;
        /// <summary>
        /// 登录服务器
        /// </summary>
        public static string strLoginServer = "";
        /// <summary>
        /// 文件转发服务器，处理业务逻辑
        /// </summary>
        public static string strMainServer = "";
        /// <summary>
        /// 文件处理服务器
        /// </summary>
        public static string strHttpServer = "";
        /// <summary>
        /// 基础地址
        /// </summary>
        public static string baseUrl = "";

        /// <summary>
        /// Uses the common application data folder plus a PersonDiskApp subfolder. It falls back to
        /// the executable's folder only when the system returns no path for that special folder.
        /// Error logs are written beneath this path.
        /// </summary>
        public static string xmlStorePath = string.IsNullOrEmpty(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)) ? System.Windows.Forms.Application.StartupPath : Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PersonDiskApp";
        public static string strXmlUpload = "Upload.xml";
        public static string strXmlDownload = "Download.xml";
        public static UserInfo userInfo = null;
        /// <summary>
        /// 栈顶的位置（先进后出）
        /// </summary>
        public static int step = 0;
        /// <summary>
        /// History of browsing operations; step marks how many entries are current, and
        /// DealOperateOrder trims everything past it.
        /// </summary>
        public static IList<OperateTrack> opTrack = new List<OperateTrack>();
        public static IList<NavTab> navList = new List<NavTab>();
        /// <summary>
        /// 检查客户端是否有更新的开关
        /// </summary>
        public static bool updateSwitch = false;
        /// <summary>
        /// 日志的内容
        /// </summary>
        public static string strErrorContent = "";
        /// <summary>
        /// 同一进程的设定写锁（Singleton）
        /// </summary>
        public static object writeLock = new object();
        /// <summary>
        /// Separate lock objects for the upload and download record files, distinct from writeLock,
        /// which serialises only the error log.
        /// </summary>
        public static object uploadXmlLock = new object();
        public static object downXmlLock = new object();
        /// <summary>
        /// 每次请求的页码
        /// </summary>
        public static int pageIndex = 1;
        /// <summary>
        /// 每次数据请求的资源数
        /// </summary>
        public static int pageSize = int.MaxValue;
        /// <summary>
        /// 排序字段
        /// </summary>
        public static string sortFlag = "UpdateTime";
        /// <summary>
        /// 排序方式
        /// </summary>
        public static string sortValue = "DESC";
        /// <summary>
        /// 文件夹ID
        /// </summary>
        public static string folderID = "";
        /// <summary>
        /// 资源类型
        /// </summary>
        public static int fileType = 0;
        /// <summary>
        /// Starts as an empty array rather than null, so code can read its length before any IDs
        /// are assigned.
        /// </summary>
        public static string[] folderIDs = new string[0];
        /// <summary>
        /// 0共享，1个人
        /// </summary>
        public static int getMode = 1;
        /// <summary>
        /// NavTab控制序号
        /// </summary>
        public static int navTabIndex = 0;
        /// <summary>
        /// 最大显示项数
        /// </summary>
        public static int navMaxItemCount = 4;
        /// <summary>
        /// 上传WebRequest
        /// </summary>
        public static HttpWebRequest uploadReq = null;
        /// <summary>
        /// 下载WebRequest
        /// </summary>
        public static HttpWebRequest downloadReq = null;
        public static string dropWindowsPath = "";
        public static int uploadCount_limit = 200;

        /// <summary>
        /// Writes a .lnk file through the Windows Script Host COM object. Any exception, including
        /// a missing COM class or an unwritable folder, is swallowed, so the caller gets no sign
        /// that it failed.
        /// </summary>
        public static void CreateShortcut(string directory, string shortcutName, string targetPath,
            string description = null, string iconLocation = null)
        {
            try
            {

                // Creates the folder first because shortcut.Save cannot create missing
                // directories.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                string shortcutPath = Path.Combine(directory, string.Format("{0}.lnk", shortcutName));

                // The object is created from a fixed COM class ID rather than through a direct
                // reference, then cast to the WshShell interface.
                IWshRuntimeLibrary.WshShell shell = (IWshRuntimeLibrary.WshShell)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutPath);//创建快捷方式对象  
                shortcut.TargetPath = targetPath;//指定目标路径  
                // The working directory is the target's own folder, so the shortcut launches the
                // program relative to where it is installed.
                shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);//设置起始位置  
                shortcut.WindowStyle = 1;//设置运行方式，默认为常规窗口  
                shortcut.Description = description;//设置备注  
                // When no icon is given, the target file itself supplies the icon.
                shortcut.IconLocation = string.IsNullOrWhiteSpace(iconLocation) ? targetPath : iconLocation;//设置图标路径  
                shortcut.Save();//保存快捷方式  

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 获取资源文件服务器地址、文件处理服务器地址、业务服务器地址
        /// </summary>
        /// <param name="baseAddr">登录服务器的地址</param>
        public static void SetServerAddr(string baseAddr)
        {
            #region 获取资源文件服务器、业务服务器地址
            XmlDocument doc = new XmlDocument();
            // Asks the login service for its address as XML. The text content is an encoded string
            // that LgMgr_ParamDecrypt turns into pipe-separated parts. This method catches
            // nothing, so if the request returns an empty string, LoadXml throws to the caller.
            doc.LoadXml(HttpGetResponse(baseAddr + "Base/WS/Service_Basic.asmx/WS_G_GetLoginServer"));
            string[] ipPort = LgMgr_ParamDecrypt(doc.InnerText).Split('|');
            strLoginServer = "http://";
            for (int i = 0; i < ipPort.Length; i++)
            {
                strLoginServer += ipPort[i] + (i == 0 ? ":" : "/");
            }
            // Normalises the ending so there is exactly one trailing slash even when only one or
            // two parts arrived.
            strLoginServer = strLoginServer.TrimEnd('/') + "/";
            // The subsystem lookup is sent as a query string whose access_token is the MD5 hash of
            // the same app id. The JSON reply is mapped onto SubsystemInfoResponse.
            SubsystemInfoResponse<List<SubsystemInfo>> subSystemInfo = JsonConvert.DeserializeObject<SubsystemInfoResponse<List<SubsystemInfo>>>(HttpGetResponse(baseAddr + "BaseApi/Global/GetSubSystemsMainServerBySubjectID?appid=261&access_token=" + norraren.cp.basic.sysbaseclass.CP_MD5Helper.GetMd5Hash("261") + "&sysIDs=261"));
            if (subSystemInfo.ErrCode == 0)
            {
                // strMainServer is built even when addrPersonalDiskWS stays empty, which leaves it
                // as a relative path.
                addrPersonalDiskWS = (subSystemInfo.Data.Count > 0) ? subSystemInfo.Data[0].WebSvrAddr : "";
                strMainServer = addrPersonalDiskWS.TrimEnd('/') + "/SysMgr/PersonDisk/Api/Service_PersonDisk.ashx";
                // The file-processing server's address comes from the business server, so this
                // call depends on addrPersonalDiskWS resolved just above.
                ResHttpServerAddr resHttpServerAddr = JsonConvert.DeserializeObject<ResHttpServerAddr>(HttpGetResponse(addrPersonalDiskWS.TrimEnd('/') + "/SysMgr/PersonDisk/Api/Service_PersonDisk.ashx?method=GetResHttpServerAddr&token=self"));
                // strHttpServer is set only when the reply's error field is exactly "0"; otherwise
                // it keeps its previous value.
                if (resHttpServerAddr.error == "0")
                {
                    addrResHttpServer = resHttpServerAddr.data;
                    strHttpServer = resHttpServerAddr.data.TrimEnd('/') + "/WebUploadHandler.ashx";
                }
            }
            #endregion
        }

        /// <summary>  
        /// 通过GET方式向指定服务器发送请求并获取响应  
        /// </summary>  
        /// <param name="strHttpUrl">主机地址</param>  
        /// <returns></returns>  
        public static string HttpGetResponse(string strHttpUrl)
        {
            // This overload takes a full URL and reports every failure as an empty string without
            // logging, unlike the strMainServer overload below.
            HttpWebRequest request = WebRequest.Create(strHttpUrl) as HttpWebRequest;
            String response = "";
            if (request == null)
                return "";
            request.Method = "Get";
            // The timeout is 60000 ms, so a silent server blocks the calling thread for up to a
            // minute.
            request.Timeout = 60000;
            HttpWebResponse webResponse = null;
            try
            {
                webResponse = (HttpWebResponse)request.GetResponse();
                StreamReader reader = new StreamReader(webResponse.GetResponseStream(), System.Text.Encoding.UTF8);
                response = reader.ReadToEnd();
                reader.Close();
                webResponse.Close();
            }
            catch
            {
                if (webResponse != null)
                    webResponse.Close();
                // Any network, HTTP status or read error ends up here, because GetResponse throws
                // for non-success status codes.
                return "";
            }
            return response;
        }

        /// <summary>
        /// Decodes the text format returned by the login service. The first two characters are
        /// single digits: a width and a position in the remaining text. The digits at that position
        /// give the number of output characters. The last 2×count characters hold one pair per
        /// output character: a digit count and an offset. Any parse or range error yields an empty
        /// string instead of an exception.
        /// </summary>
        public static string LgMgr_ParamDecrypt(string EncryptStr)
        {
            string result = "";
            string tmp = "";
            // Whitespace-only input returns an empty string before any parsing.
            if (("" == EncryptStr.Trim())) return result;
            try
            {
                // Both header values are single decimal digits, so the width and position each lie
                // between 0 and 9.
                int Digit = Convert.ToInt32(EncryptStr.Substring(0, 1)), Loc = Convert.ToInt32(EncryptStr.Substring(1, 1)), Pos, Offset;
                StringBuilder strSource = new StringBuilder(), strX = new StringBuilder();
                // For example, a header of 2 and 3 means the two characters at index 3 of the
                // remainder hold the output length.
                tmp = strSource.Append(EncryptStr.Substring(2)).ToString().Substring(Loc, Digit);
                Pos = Convert.ToInt32(tmp);
                tmp = strSource.ToString();
                // Rebuilds strSource without the length digits by joining the text before and
                // after them, so the number stream starts at index 0.
                strSource.Remove(0, tmp.Length);
                strSource.Append(tmp.Substring(0, Loc));
                strSource.Append(tmp.Substring(Loc + Digit));
                tmp = strSource.ToString();
                // strX takes the trailing pairs. strSource still ends with them, but the loop only
                // consumes from the front, so they are never read as character codes.
                strX.Append(tmp.Substring(tmp.Length - Pos * 2));
                StringBuilder codeStr = new StringBuilder();
                for (Loc = 0; Loc < Pos; Loc++)
                {
                    Digit = Convert.ToInt32(strX.ToString().Substring(0, 1));
                    Offset = Convert.ToInt32(strX.ToString().Substring(1, 1));
                    strX.Remove(0, 2);
                    // A pair of 3 and 1 reads the next three digits as a number and subtracts 1 to
                    // get the character code. Those digits are then removed so the next pair
                    // starts at the front.
                    codeStr.Append((char)(Convert.ToInt32(strSource.ToString().Substring(0, Digit)) - Offset));
                    strSource.Remove(0, Digit);
                }
                result = codeStr.ToString();
            }
            catch
            {
                // A malformed header, a length beyond the text, or non-digit characters all arrive
                // here.
                result = "";
            }
            return result;
        }

        /// <summary>
        /// 写错误日志
        /// </summary>
        public static void WriteErrorLog()
        {
            // Nothing is written until a PrevWriteErrorLog overload has filled strErrorContent.
            if (strErrorContent.Equals(""))
            {
                return;
            }
            // The lock serialises writers inside this process only, and the read, prepend and
            // rewrite sequence below relies on it.
            lock (writeLock)
            {
                string strPath = string.Format("{0}\\Error_logs", xmlStorePath);
                if (!Directory.Exists(strPath))
                {
                    try
                    {
                        Directory.CreateDirectory(strPath);
                    }
                    catch { }
                }
                // One file per day, named from the current date, so entries from different days
                // never share a file.
                string fname = string.Format("{0}\\Error_logs\\ErrorTxt_{1}.txt", xmlStorePath, DateTime.Now.ToString("yyyyMMdd"));
                // A timestamp header is added here. The field itself is modified, so if the write
                // fails, a later retry carries a second timestamp.
                strErrorContent = "\r\n" + DateTime.Now.ToString() + "\r\n" + strErrorContent;
                FileStream fs = null;
                try
                {
                    fs = new FileStream(fname, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                    byte[] data = Encoding.Default.GetBytes(strErrorContent);
                    // The buffer holds the new entry followed by the existing file contents, so
                    // the newest entry ends up at the top of the file.
                    byte[] buffer = new byte[data.Length + fs.Length];
                    Array.Copy(data, 0, buffer, 0, data.Length);
                    try
                    {
                        // Reads the old contents in place after the new bytes. A read failure is
                        // ignored, which leaves zeros in that part of the buffer.
                        fs.Read(buffer, data.Length, Convert.ToInt32(fs.Length));
                    }
                    catch { }
                    // Rewinds and overwrites from the start. The file only grows, because the
                    // buffer is at least as long as the old contents.
                    fs.Seek(0, SeekOrigin.Begin);
                    fs.Write(buffer, 0, buffer.Length);
                    fs.Close();
                    // Cleared only after a successful write, so a failed write keeps the message
                    // for the next call.
                    strErrorContent = "";
                }
                catch
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Each overload replaces strErrorContent rather than appending, so two calls before
        /// WriteErrorLog keep only the second message.
        /// </summary>
        public static void PrevWriteErrorLog(string strErrorMsg, string ICurFileName, string ICurLineNumber)
        {
            strErrorContent = string.Format("{0}\r\n文件名：{1}\r\n行号：{2}\r\n", strErrorMsg, ICurFileName, ICurLineNumber);
        }

        /// <summary>
        /// Records only the exception's message and source, not its stack trace.
        /// </summary>
        public static void PrevWriteErrorLog(Exception ex)
        {
            strErrorContent = string.Format("异常内容：\r\n{0}\r\n异常起源：{1}\r\n", ex.Message, ex.Source);
        }

        public static void PrevWriteErrorLog(string strErrorMsg)
        {
            strErrorContent = string.Format("出错内容：{0}\r\n", strErrorMsg);
        }

        public static string GetCurFileName()
        {
            // Skipping one frame drops this helper's own frame, so frame 0 is the caller. The file
            // name and line are available only when debug symbols are present.
            StackFrame st = new StackTrace(1, true).GetFrame(0);
            return st.GetFileName();
        }

        public static string GetCurLineNum()
        {
            StackFrame st = new StackTrace(1, true).GetFrame(0);
            return st.GetFileLineNumber().ToString();
        }

        /// <summary>
        /// Uploads the chunk currently held in Upload.block as multipart form data and reports the
        /// server's parsed reply through ret. It returns true for "true" and "pass" replies. It
        /// also sets Upload.speed in bytes per second, or 0 when no data was counted.
        /// </summary>
        public static bool HttpPostData(out UploadResult ret)
        {
            byte[] bytes = Upload.block.Byte;
            ret = new UploadResult();
            // The boundary comes from the current tick count in hex, so it changes on each call.
            string boundary = "---------------" + DateTime.Now.Ticks.ToString("x");
            byte[] beginBoundary = Encoding.ASCII.GetBytes("--" + boundary + "\r\n");
            byte[] endBoundary = Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");
            // The file part gets a fresh GUID as its file name; the real name travels separately
            // in the name field.
            string fileHead = string.Format("Content-Disposition:form-data;name=\"file\";filename=\"{0}\"\r\nContent-Type:application/octet-stream\r\n\r\n", Guid.NewGuid().ToString());
            byte[] fileHeadBytes = Encoding.UTF8.GetBytes(fileHead);
            // Every field starts with CRLF and a boundary line, and that CRLF also closes the part
            // before it, so the fields must be written after the raw chunk bytes.
            string resultInfoTemplate = "\r\n--" + boundary + "\r\nContent-Disposition:form-data;name=\"{0}\"\r\n\r\n{1}";
            byte[] methodBytes = Encoding.UTF8.GetBytes(string.Format(resultInfoTemplate, "method", "doUpload"));
            byte[] useridBytes = Encoding.UTF8.GetBytes(string.Format(resultInfoTemplate, "userid", userInfo.UserID));
            byte[] guidBytes = Encoding.UTF8.GetBytes(string.Format(resultInfoTemplate, "Guid", Upload.file.FileID));
            byte[] isPausedBytes = Encoding.UTF8.GetBytes(string.Format(resultInfoTemplate, "isPaused", "1"));
            // The chunk size is sent in megabytes, for example 2097152 bytes becomes 2.
            byte[] chunkSizeBytes = Encoding.UTF8.GetBytes(string.Format(resultInfoTemplate, "chunkSize", Upload.chunkSize / 1024 / 1024));
            byte[] nameBytes = Encoding.UTF8.GetBytes(string.Format(resultInfoTemplate, "name", Upload.file.FileName));
            byte[] chunkBytes = Encoding.UTF8.GetBytes(string.Format(resultInfoTemplate, "chunk", Upload.block.Chunk));
            byte[] chunksBytes = Encoding.UTF8.GetBytes(string.Format(resultInfoTemplate, "chunks", Upload.block.Chunks));
            MemoryStream ms = new MemoryStream();
            ms.Write(beginBoundary, 0, beginBoundary.Length);
            ms.Write(fileHeadBytes, 0, fileHeadBytes.Length);
            // The raw block bytes go straight after the file header, with no encoding.
            ms.Write(bytes, 0, bytes.Length);
            ms.Write(methodBytes, 0, methodBytes.Length);
            ms.Write(useridBytes, 0, useridBytes.Length);
            ms.Write(guidBytes, 0, guidBytes.Length);
            ms.Write(isPausedBytes, 0, isPausedBytes.Length);
            ms.Write(chunkSizeBytes, 0, chunkSizeBytes.Length);
            ms.Write(nameBytes, 0, nameBytes.Length);
            ms.Write(chunkBytes, 0, chunkBytes.Length);
            ms.Write(chunksBytes, 0, chunksBytes.Length);
            ms.Write(endBoundary, 0, endBoundary.Length);
            ms.Position = 0;
            byte[] byteData = new byte[ms.Length];
            ms.Read(byteData, 0, byteData.Length);
            ms.Close();

            // Timing starts before the request is created, so connection setup counts toward the
            // measured speed.
            DateTime start = DateTime.Now;

            // The request is stored in the shared static field rather than a local, so any code
            // holding the class can reach and abort it.
            uploadReq = WebRequest.Create(strHttpServer) as HttpWebRequest;
            if (uploadReq == null)
            {
                PublicClass.PrevWriteErrorLog("创建HttpWebRequest失败，请核对请求地址是否正确！");
                PublicClass.WriteErrorLog();
                ret.Message = "创建HttpWebRequest失败，请核对请求地址是否正确！";
                return false;
            }
            try
            {
                uploadReq.Method = "Post";
                uploadReq.Timeout = Upload.timeout;
                uploadReq.ContentType = "multipart/form-data;boundary=" + boundary;
                // ContentLength must be set to the exact body size before GetRequestStream, or the
                // write fails.
                uploadReq.ContentLength = byteData.Length;
                Stream requestStream = uploadReq.GetRequestStream();
                requestStream.Write(byteData, 0, byteData.Length);
                requestStream.Close();
                string rawJson = "";
                HttpWebResponse response = uploadReq.GetResponse() as HttpWebResponse;
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("utf-8")))
                {
                    // The reply is a single JSON object. Wrapping it in brackets lets
                    // JsonStringToList read it as a one-element list.
                    rawJson = "[" + reader.ReadToEnd() + "]";
                }
                response.Close();
                uploadReq.Abort();
                // Type 2 selects JavaScriptSerializer. If parsing fails it returns null, and
                // result[0] throws into the catch below.
                IList<UploadResult> result = JsonStringToList<UploadResult>(rawJson, 2);
                DateTime end = DateTime.Now;
                ret = result[0];
                switch (result[0].Result)
                {
                    case "true":
                        TimeSpan timeUsed = end - start;
                        long responseSize;
                        // Counts the smaller of the configured chunk size and the current block's
                        // span. For example, with a 2097152-byte chunk size and a final block of
                        // 500000 bytes sent in 0.5 s, speed becomes 1000000 bytes per second.
                        if (Upload.chunkSize > Upload.file.Blocks[Upload.file.Chunk].EndSize - Upload.file.Blocks[Upload.file.Chunk].StartSize)
                            responseSize = Upload.file.Blocks[Upload.file.Chunk].EndSize - Upload.file.Blocks[Upload.file.Chunk].StartSize;
                        else
                            responseSize = Upload.chunkSize;
                        Upload.speed = (long)(responseSize / timeUsed.TotalSeconds);
                        return true;
                    // "pass" is treated as success but moves no data, so the speed is reported as
                    // zero.
                    case "pass":
                        Upload.speed = 0;
                        return true;
                    case "false":
                        Upload.speed = 0;
                        response.Close();
                        return false;
                    default:
                        Upload.speed = 0;
                        response.Close();
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Also reached when GetResponse throws for a non-success HTTP status, so
                // ret.Message then carries that error text.
                PublicClass.PrevWriteErrorLog(ex.Message, PublicClass.GetCurFileName(), PublicClass.GetCurLineNum());
                PublicClass.WriteErrorLog();
                if (uploadReq != null)
                {
                    uploadReq.Abort();
                }
                ret.Message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 分块续传
        /// </summary>
        /// <param name="strParams"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool HttpGetData(string strParams, string filePath)
        {
            // Downloads whatever range strParams asks for and appends it to filePath, so repeated
            // calls continue a partly written file.
            downloadReq = WebRequest.Create(strHttpServer + "?" + strParams) as HttpWebRequest;
            if (downloadReq == null)
            {
                PublicClass.PrevWriteErrorLog("创建HttpWebRequest失败，请核对请求地址是否正确！");
                PublicClass.WriteErrorLog();
                return false;
            }
            downloadReq.Method = "Get";
            // The request is kept in the shared downloadReq field, so other code can reach and
            // abort it.
            downloadReq.KeepAlive = true;
            downloadReq.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)";
            HttpWebResponse webResponse = null;
            FileStream fstream = null;
            try
            {
                webResponse = downloadReq.GetResponse() as HttpWebResponse;
                // Append mode means a failed or repeated call can leave duplicate or partial bytes
                // at the end of the file. The caller has to track offsets.
                fstream = new FileStream(filePath, FileMode.Append, FileAccess.Write);
                Stream responseStream = webResponse.GetResponseStream();
                int readCount;
                do
                {
                    // Reads in 2 MB blocks (2097152 bytes). The final pass reads 0 bytes, writes
                    // nothing and ends the loop.
                    byte[] bytes = new byte[2097152];
                    readCount = responseStream.Read(bytes, 0, 2097152);
                    fstream.Write(bytes, 0, readCount);
                } while (readCount > 0);
                responseStream.Close();
                fstream.Close();
                responseStream.Dispose();
                fstream.Dispose();
                webResponse.Close();
            }
            catch (Exception ex)
            {
                PublicClass.PrevWriteErrorLog(ex.Message, PublicClass.GetCurFileName(), PublicClass.GetCurLineNum());
                PublicClass.WriteErrorLog();
                if (fstream != null)
                {
                    fstream.Close();
                    fstream.Dispose();
                }
                if (webResponse != null)
                {
                    webResponse.Close();
                }
                if (downloadReq != null)
                {
                    downloadReq.Abort();
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Posts a form body with method, token and params to the business server and returns the
        /// raw reply text. The values are written into the body exactly as passed in, with no URL
        /// encoding. On failure ret is empty and the error is logged.
        /// </summary>
        public static bool HttpPostResponse(string strMethod, string token, string strParams, out string ret)
        {
            HttpWebRequest request = WebRequest.Create(strMainServer) as HttpWebRequest;
            if (request == null)
            {
                PublicClass.PrevWriteErrorLog("创建HttpWebRequest失败，请核对请求地址是否正确！");
                PublicClass.WriteErrorLog();
                ret = "";
                return false;
            }
            request.Method = "Post";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Timeout = 60000;

            //创建Post请求的参数
            StringBuilder paramsSB = new StringBuilder();
            paramsSB.AppendFormat("{0}={1}", "method", strMethod);
            paramsSB.AppendFormat("&{0}={1}", "token", token);
            paramsSB.AppendFormat("&{0}={1}", "params", strParams);
            byte[] paramsData = Encoding.UTF8.GetBytes(paramsSB.ToString());
            request.ContentLength = paramsData.Length;
            Stream writer = null;
            HttpWebResponse response = null;
            try
            {
                // The using block disposes the stream even if Write throws; the explicit Close
                // inside it is redundant but harmless.
                using (writer = request.GetRequestStream())
                {
                    writer.Write(paramsData, 0, paramsData.Length);
                    writer.Close();
                }
                response = request.GetResponse() as HttpWebResponse;
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("utf-8")))
                {
                    ret = reader.ReadToEnd();
                }
                response.Close();
            }
            catch (Exception ex)
            {
                PublicClass.PrevWriteErrorLog(ex.Message, PublicClass.GetCurFileName(), PublicClass.GetCurLineNum());
                PublicClass.WriteErrorLog();
                ret = "";
                if (writer != null)
                {
                    writer.Close();
                }
                if (response != null)
                {
                    response.Close();
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same contract as the POST version, except that strParams must already be a complete
        /// query string for strMainServer.
        /// </summary>
        public static bool HttpGetResponse(string strParams, out string ret)
        {
            HttpWebRequest request = WebRequest.Create(strMainServer + "?" + strParams) as HttpWebRequest;
            if (request == null)
            {
                PublicClass.PrevWriteErrorLog("创建HttpWebRequest失败，请核对请求地址是否正确！");
                PublicClass.WriteErrorLog();
                ret = "";
                return false;
            }
            request.Method = "Get";
            request.Timeout = 60000;
            HttpWebResponse webResponse = null;
            try
            {
                webResponse = (HttpWebResponse)request.GetResponse();
                StreamReader reader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8);
                ret = reader.ReadToEnd();
                reader.Close();
                webResponse.Close();
            }
            catch (Exception ex)
            {
                PublicClass.PrevWriteErrorLog(ex.Message, PublicClass.GetCurFileName(), PublicClass.GetCurLineNum());
                PublicClass.WriteErrorLog();
                ret = "";
                if (webResponse != null)
                    webResponse.Close();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends a form post to the file server and discards the reply. The caller gets no result,
        /// and failures are only logged.
        /// </summary>
        public static void HttpPostRequest(string strMethod, string strParams)
        {
            HttpWebRequest request = WebRequest.Create(strHttpServer) as HttpWebRequest;
            if (request == null)
            {
                PublicClass.PrevWriteErrorLog("创建HttpWebRequest失败，请核对请求地址是否正确！");
                PublicClass.WriteErrorLog();
            }
            request.Method = "Post";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Timeout = 60000;

            //创建Post请求的参数
            StringBuilder paramsSB = new StringBuilder();
            paramsSB.AppendFormat("{0}={1}", "method", strMethod);
            paramsSB.AppendFormat("&{0}={1}", "params", strParams);
            byte[] paramsData = Encoding.UTF8.GetBytes(paramsSB.ToString());
            request.ContentLength = paramsData.Length;
            Stream writer = null;
            HttpWebResponse response = null;
            try
            {
                using (writer = request.GetRequestStream())
                {
                    writer.Write(paramsData, 0, paramsData.Length);
                    writer.Close();
                }
                response = request.GetResponse() as HttpWebResponse;
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("utf-8")))
                {
                    // The body is read to the end and dropped, which completes the exchange before
                    // the response is closed.
                    reader.ReadToEnd();
                }
                response.Close();
            }
            catch (Exception ex)
            {
                PublicClass.PrevWriteErrorLog(ex.Message, PublicClass.GetCurFileName(), PublicClass.GetCurLineNum());
                PublicClass.WriteErrorLog();
                if (writer != null)
                {
                    writer.Close();
                }
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// A type of 1 uses Newtonsoft to read a JSON array. Any other value uses
        /// JavaScriptSerializer. Either way, a parse failure is printed to the console and returns
        /// null, so callers must check before indexing.
        /// </summary>
        public static IList<T> JsonStringToList<T>(string strJson, int type)
        {
            try
            {
                if (type == 1)
                {
                    return JsonConvert.DeserializeObject<T[]>(strJson);
                }
                else
                {
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    return js.Deserialize<IList<T>>(strJson);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Divides by 1024 while the value is strictly greater than 1024, rounding to two decimals
        /// at each step. For example, 1536 becomes "1.5K", while exactly 1024 stays "1024B".
        /// </summary>
        public static string SizeTranslate(decimal size)
        {
            string[] unit = { "B", "K", "M", "G", "TB" };
            int n = 0;
            while (size > 1024)
            {
                size = Math.Round(size / 1024m, 2);
                n++;
            }
            return size + unit[n];
        }

        /// <summary>
        /// Reads a string value under HKEY_LOCAL_MACHINE and returns an empty string when the key
        /// is missing or the read fails, logging both cases.
        /// </summary>
        public static string GetRegistry(string StrPath, string StrKeyName)
        {
            RegistryKey oRegistryKey = null;
            try
            {
                oRegistryKey = Registry.LocalMachine.OpenSubKey(StrPath);
                // If the key cannot be opened under SOFTWARE, it retries under the 32-bit view.
                if (oRegistryKey == null && StrPath.StartsWith("SOFTWARE"))
                {
                    // Substring(8) removes the eight-character "SOFTWARE" prefix, so
                    // "SOFTWARE\App" becomes "SOFTWARE\Wow6432Node\App".
                    string newKey = "SOFTWARE\\Wow6432Node" + StrPath.Substring(8);
                    oRegistryKey = Registry.LocalMachine.OpenSubKey(newKey);
                }
                if (oRegistryKey != null)
                {
                    // A missing value makes GetValue return null, and ToString then throws into
                    // the catch, which logs it and returns an empty string.
                    string strRes = oRegistryKey.GetValue(StrKeyName).ToString();
                    oRegistryKey.Close();
                    oRegistryKey = null;
                    return strRes;
                }
                else
                {
                    PublicClass.PrevWriteErrorLog(string.Format("注册表键（{0}）不存在或无法打开", StrPath), PublicClass.GetCurFileName(), PublicClass.GetCurLineNum());
                    PublicClass.WriteErrorLog();
                }
            }
            catch (Exception ex)
            {
                PublicClass.PrevWriteErrorLog(ex);
                PublicClass.WriteErrorLog();
            }
            finally
            {
                // The key is set to null after each close, so this final block never closes it
                // twice.
                if (oRegistryKey != null)
                {
                    oRegistryKey.Close();
                    oRegistryKey = null;
                }
            }
            return "";
        }

        /// <summary>
        /// 处理栈内后退情况
        /// </summary>
        public static void DealOperateOrder()
        {
            // After the user steps back, step is smaller than the list size. Removing from the end
            // down to index step keeps exactly step entries, so a new action drops the forward
            // history.
            if (step != opTrack.Count)
            {
                for (int i = opTrack.Count - 1; i >= step; i--)
                {
                    opTrack.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Appends one snapshot of the browsing state. The caller's myNavList reference is stored
        /// as is, without being copied.
        /// </summary>
        public static void AddOperateTrack(int step, int type, string folderID, int fileType, string searchContent, int pageIndex, int mode, IList<NavTab> myNavList)
        {
            OperateTrack ot = new OperateTrack { Step = step, Type = type, FolderID = folderID, FileType = fileType,
                SearchContent = searchContent, PageIndex = pageIndex, Mode = mode, NavList = myNavList };
            opTrack.Add(ot);
        }

        public static void AddNavTab(string folderID, string folderName)
        {
            // The tab takes the current navTabIndex, which this method does not advance, so the
            // caller must update the counter itself.
            NavTab nt = new NavTab { FolderID = folderID, FolderName = folderName, ToolTips = folderName, Index = navTabIndex };
            navList.Add(nt);
        }

        /// <summary>
        /// Keeps tabs 0 through index and removes every later one. The next tab index then becomes
        /// index + 1; for example, index 1 leaves two tabs and sets navTabIndex to 2.
        /// </summary>
        public static void DelNavTab(int index)
        {
            navTabIndex = index + 1;
            for (int i = navList.Count - 1; i > index; i--)
            {
                navList.RemoveAt(i);
            }
        }

        /// <summary>
        /// 数据转换处理
        /// </summary>
        /// <param name="sInput">需要进行防止注入攻击的字符串</param>
        /// <returns></returns>
        public static string SqlQueryStrConver(string sInput)
        {
            // Prepares text for a SQL LIKE pattern: null or empty input gives an empty string, and
            // other input is trimmed.
            if (string.IsNullOrEmpty(sInput))
            {
                return string.Empty;
            }
            string sOutput = sInput.Trim();
            // Single quotes are doubled so they stay inside a string literal.
            sOutput = sOutput.Replace("'", "''");
            // "[" is replaced before "_" and "%", so the brackets added for those two are not
            // escaped again. For example, "a_b'" becomes "a[_]b''".
            sOutput = sOutput.Replace("[", "[[]");
            sOutput = sOutput.Replace("_", "[_]");
            sOutput = sOutput.Replace("%", "[%]");
            return sOutput;
        }

        /// <summary>
        /// The object parameter matches ParameterizedThreadStart. The argument is a pipe-separated
        /// path list, and a trailing pipe is dropped so the last element is not empty.
        /// </summary>
        public static void DeleteLocalTempFile(object obj)
        {
            string paths = obj.ToString();
            paths = paths.EndsWith("|") ? paths.Substring(0, paths.Length - 1) : paths;
            string[] pathArray = paths.Split('|');
            // Walks the paths from last to first, moving on only when a file is gone, deleted, or
            // abandoned.
            int i = pathArray.Length - 1;
            int tries = 0;
            while (i >= 0)
            {
                // The 10 ms pause on every pass, including paths that are missing, spaces out the
                // retries on locked files.
                Thread.Sleep(10);
                if (File.Exists(pathArray[i]))
                {
                    try
                    {
                        File.Delete(pathArray[i]);
                        i--;
                    }
                    catch
                    {
                        // The tries counter is never reset, so it counts failures across all paths
                        // rather than per file.
                        if (++tries % 500 == 0)//约5秒仍被占用，放弃该文件
                        {
                            i--;
                        }
                    }
                }
                else
                {
                    i--;
                }
            }
        }
    }

    #region 拖拽
    /// <summary>
    /// Holds the user32 imports and window-class checks used to find the Explorer folder where a
    /// dragged item was dropped.
    /// </summary>
    public static class Win32
    {
        /// <summary>
        /// Message IDs for ChangeWindowMessageFilter; MSGFLT_ADD allows the listed message to pass
        /// the filter.
        /// </summary>
        public const uint WM_DROPFILES = 0x233;
        public const uint WM_COPYDATA = 0x4A;
        public const uint WM_COPYGLOBALDATA = 0x49;
        public const uint MSGFLT_ADD = 1;//permit

        [DllImport("User32.dll")]
        static extern IntPtr WindowFromPoint(System.Drawing.Point p);
        [DllImport("User32.dll")]
        static extern void GetClassName(IntPtr hwnd, StringBuilder sb, int nMaxCount);
        [DllImport("User32.dll")]
        static extern void GetWindowText(IntPtr handle, StringBuilder text, int MaxLen);
        [DllImport("user32.dll")]
        static extern IntPtr GetActiveWindow();
        [DllImport("user32.dll")]
        static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);
        [DllImport("user32.dll")]
        static extern IntPtr GetParent(IntPtr hwnd);
        [DllImport("user32.dll")]
        static extern IntPtr GetWindow(IntPtr hwnd, int uCmd);
        public enum UCmd
        {
            GW_HWNDFIRST = 0,
            GW_HWNDLAST = 1,
            GW_HWNDNEXT = 2,
            GW_HWNDPREV = 3,
            GW_OWNER = 4,
            GW_CHILD = 5
        }
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr ChangeWindowMessageFilter(uint message, uint dwFlag);

        /// <summary>
        /// Returns the folder text of the Explorer window under screen point p. It returns an empty
        /// string when the window is neither an Explorer view nor the desktop.
        /// </summary>
        public static string GetDropUrl(System.Drawing.Point p)
        {
            StringBuilder windowText = new StringBuilder(256);
            StringBuilder className = new StringBuilder(256);
            // Starts from the window under the point and checks its parent for the shell view
            // class.
            IntPtr pointWindow = WindowFromPoint(p);
            IntPtr curWindow = GetParent(pointWindow);
            GetClassName(curWindow, className, 50);
            if (className.ToString().Equals("SHELLDLL_DefView"))
            {
                curWindow = GetParent(curWindow);
                GetClassName(curWindow, className, 50);
                // A WorkerW grandparent means the drop landed on the desktop, so the text is read
                // from that window.
                if (className.ToString().Equals("WorkerW"))
                {
                    GetWindowText(curWindow, windowText, 256);
                }
                else
                {
                    // Otherwise it climbs six parents up from the hit window and then searches
                    // back down for the address bar.
                    curWindow = pointWindow;
                    for (int i = 0; i < 6; i++)
                    {
                        curWindow = GetParent(curWindow);
                    }
                    // Each level's child list is searched for the next class name. If a level has
                    // no match, curWindow stays put and the next name is searched among the same
                    // children.
                    string[] classChain = new string[6]
                    {
                    "WorkerW",
                    "ReBarWindow32",
                    "Address Band Root",
                    "msctls_progress32",
                    "Breadcrumb Parent",
                    "ToolbarWindow32"
                    };
                    for (int j = 0; j < 6; j++)
                    {
                        // Walks sibling windows from the first child using GW_HWNDNEXT, stopping
                        // at a null handle or the first matching class.
                        for (IntPtr window = GetWindow(curWindow, (int)UCmd.GW_CHILD); window != IntPtr.Zero; window = GetWindow(window, (int)UCmd.GW_HWNDNEXT))
                        {
                            GetClassName(window, className, 50);
                            if (className.ToString().Equals(classChain[j]))
                            {
                                curWindow = window;
                                break;
                            }
                        }
                    }
                    GetWindowText(curWindow, windowText, 256);
                }
            }
            else
            {
                // Covers the case where the hit window is itself the shell view.
                GetClassName(pointWindow, className, 50);
                if (className.ToString().Equals("SHELLDLL_DefView"))
                {
                    GetWindowText(pointWindow, windowText, 256);
                }
            }
            if (windowText.ToString() != "")
            {
                // Non-empty text loses its first three characters before it is returned. Text
                // shorter than three characters would throw here.
                return windowText.ToString().Substring(3);
            }
            return windowText.ToString();
        }
    }
    #endregion
}
