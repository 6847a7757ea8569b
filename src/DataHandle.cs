/*
 * Talks to the server for folder and file operations and keeps two local XML queue files, one for
 * uploads and one for downloads. Each folder or file operation joins its arguments with '|' into
 * one parameter string and posts it with the current user's token. The reply text is wrapped in
 * brackets and parsed as a list, and the method returns the first Data item's Result, or -1 when
 * the request fails. Each queue method loads the whole XML file, edits LogData elements whose
 * param children carry Key/Value pairs, and saves the file back. It does this while holding the
 * lock object for that file (uploadXmlLock or downXmlLock), so load-edit-save cycles on one file
 * do not interleave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Windows;

namespace PersonDiskApp
{
    public static class DataHandle
    {
        /// <summary>
        /// 通用处理-get请求
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strParams"></param>
        /// <returns></returns>
        public static IList<T> CommonRequest<T>(string strParams)
        {
            string result = "";
            //1--http请求
            if (!PublicClass.HttpGetResponse(strParams, out result))
            {
                // A failed request gives null rather than an empty list, so every caller tests for
                // null before indexing into the result.
                return null;
            }
            // The reply is wrapped in brackets so a single JSON object parses as a one-element
            // list; for example {"Data":[...]} becomes [{"Data":[...]}], and the callers then read
            // list[0].
            result = "[" + result + "]";
            return PublicClass.JsonStringToList<T>(result, 1);
        }

        /// <summary>
        /// 通用处理-post请求
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strMethod"></param>
        /// <param name="token"></param>
        /// <param name="strParams"></param>
        /// <returns></returns>
        public static IList<T> CommonPostRequest<T>(string strMethod, string token, string strParams)
        {
            string result = "";
            //1--http请求
            if (!PublicClass.HttpPostResponse(strMethod, token, strParams, out result))
            {
                // As with the GET helper, a failed request gives null; the callers below map that
                // to -1.
                return null;
            }
            //2--json解析
            result = "[" + result + "]";
            // Same bracket wrapping as the GET helper, so one reply object becomes list[0].
            return PublicClass.JsonStringToList<T>(result, 1);
        }


        /// <summary>
        /// 新建文件夹
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="folderName"></param>
        /// <param name="folderID"></param>
        /// <param name="outFolderID"></param>
        /// <returns></returns>
        public static int CreateFolderInfo(string pid, string folderName, string folderID, out string outFolderID)
        {
            // Cleared first so the out value is defined even when the request fails and -1 is
            // returned.
            outFolderID = "";
            // Fields go in fixed order pid|folderName|folderID; for example pid "0", name "Docs"
            // and an empty folderID give "0|Docs|". A '|' inside the folder name would add an
            // extra field, because the name is not escaped here.
            string strParams = pid + "|" + folderName + "|" + folderID;
            IList<MainOperate> list = new List<MainOperate>();
            // The empty list from the line above is replaced by the request result, which is null
            // when the request failed.
            list = DataHandle.CommonPostRequest<MainOperate>("CreateFolder", PublicClass.userInfo.Token, strParams);
            if (list != null)
            {
                // On a non-null reply, the first Data entry of the first parsed object supplies
                // both the new folder's ID and the status code that is returned.
                outFolderID = list[0].Data[0].FolderID;
                return list[0].Data[0].Result;
            }
            else
            {
                // -1 means the HTTP request itself failed, as opposed to a Result code sent back
                // by the server.
                return -1;
            }
        }

        /// <summary>
        /// 修改文件夹名称
        /// </summary>
        /// <param name="folderID"></param>
        /// <param name="newFolderName"></param>
        /// <returns></returns>
        public static int UpdateFolderName(string folderID, string newFolderName)
        {
            // Sent as folderID|newFolderName, with the name not escaped.
            string strParams = folderID + "|" + newFolderName;
            IList<MainOperate> list = new List<MainOperate>();
            list = DataHandle.CommonPostRequest<MainOperate>("EditFolderName", PublicClass.userInfo.Token, strParams);
            if (list != null)
            {
                // The server's Result is passed straight back to the caller; -1 below means the
                // request failed.
                return list[0].Data[0].Result;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="fileInfos"></param>
        /// <returns></returns>
        public static int DeleteFile(string fileInfos)
        {
            IList<MainOperate> list = new List<MainOperate>();
            // fileInfos is posted unchanged, so the caller must already have built the parameter
            // string in the form that DeleteFileForCS expects.
            list = DataHandle.CommonPostRequest<MainOperate>("DeleteFileForCS", PublicClass.userInfo.Token, fileInfos);
            if (list != null)
            {
                return list[0].Data[0].Result;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// 上传按钮-新增上传文件信息
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="folderID"></param>
        /// <returns></returns>
        public static int InsertFileInfo(string fileName, string folderID, int fileType, string filePath, decimal fileSize)
        {
            // The file name is percent-escaped twice. A space becomes %20 and then %2520, because
            // the second pass escapes the % itself. The other fields go unescaped, with fileSize
            // in its default decimal text, giving name|folderID|fileType|filePath|fileSize.
            string strParams = Uri.EscapeDataString(Uri.EscapeDataString(fileName)) + "|" + folderID + "|" + fileType + "|" + filePath + "|" + fileSize;
            IList<MainOperate> list = new List<MainOperate>();
            list = DataHandle.CommonPostRequest<MainOperate>("InsertFileInfo", PublicClass.userInfo.Token, strParams);
            if (list != null)
            {
                return list[0].Data[0].Result;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// 修正文件信息
        /// </summary>
        /// <param name="fileID"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static int UpdateFileInfo(string fileID, string fileName)
        {
            // Unlike InsertFileInfo, the new name is sent unescaped, as fileID|fileName.
            string strParams = fileID + "|" + fileName;
            IList<MainOperate> list = new List<MainOperate>();
            list = DataHandle.CommonPostRequest<MainOperate>("EditFileName", PublicClass.userInfo.Token, strParams);
            if (list != null)
            {
                return list[0].Data[0].Result;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// 移动文件
        /// </summary>
        /// <param name="fileIDs"></param>
        /// <param name="folderID"></param>
        /// <returns></returns>
        public static int TransferFile(string fileIDs, string folderID)
        {
            // The folder comes first, then the ID list escaped once. For example, fileIDs "a,b"
            // becomes "a%2Cb" and gives folderID|a%2Cb, so a '|' inside the ID list turns into %7C
            // and cannot split the fields.
            string strParams = folderID + "|" + Uri.EscapeDataString(fileIDs);
            IList<MainOperate> list = new List<MainOperate>();
            list = DataHandle.CommonPostRequest<MainOperate>("TransferForCS", PublicClass.userInfo.Token, strParams);
            if (list != null)
            {
                return list[0].Data[0].Result;
            }
            else
            {
                return -1;
            }
        }



        /// <summary>
        /// 存储到上传队列
        /// </summary>
        /// <param name="file"></param>
        public static void StoreUploadFile(UploadFile file)
        {
            XmlDocument xDoc = new XmlDocument();
            XmlNode node = null;
            // Upload queue file path, built from the store folder and file name joined with a
            // backslash; every upload-queue method below builds the same path, so they all read
            // and write one file.
            string strFile = string.Format("{0}\\{1}", PublicClass.xmlStorePath, PublicClass.strXmlUpload);
            // The existence check, the load and the save all sit inside the lock, so two threads
            // cannot both create a fresh file or overwrite each other's appended entry.
            lock (PublicClass.uploadXmlLock)
            {
                // On first use an empty document is built with an XML declaration and a FileLogs
                // root; later calls load the file and append to its existing root.
                if (!File.Exists(strFile))
                {
                    //不存在 创建
                    XmlDeclaration xDec = xDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                    xDoc.AppendChild(xDec);
                    node = xDoc.CreateNode(XmlNodeType.Element, "FileLogs", "");
                    xDoc.AppendChild(node);
                }
                else
                {
                    //存在 追加
                    xDoc.Load(strFile);
                    node = xDoc.DocumentElement;
                }
                // Each queued upload becomes one LogData element whose Id attribute is the FileID;
                // the update and clear methods below use that Id to find the entry.
                XmlElement xEle = xDoc.CreateElement("LogData");
                xEle.SetAttribute("Id", file.FileID);
                // Params are written in a fixed order: FileID, FilePath, Chunk, Percent, Pid,
                // State, Time, Suffix. GetStoreUploadFile reads them by position and accepts only
                // entries with exactly eight children, so adding, removing or reordering a param
                // here must be matched there.
                XmlElement xEleFileID = xDoc.CreateElement("param");
                xEleFileID.SetAttribute("Value", file.FileID);
                xEleFileID.SetAttribute("Key", "FileID");
                xEle.AppendChild(xEleFileID);
                XmlElement xEleFilePath = xDoc.CreateElement("param");
                xEleFilePath.SetAttribute("Value", file.FilePath);
                xEleFilePath.SetAttribute("Key", "FilePath");
                xEle.AppendChild(xEleFilePath);
                XmlElement xEleChunk = xDoc.CreateElement("param");
                xEleChunk.SetAttribute("Value", file.Chunk.ToString());
                xEleChunk.SetAttribute("Key", "Chunk");
                xEle.AppendChild(xEleChunk);
                XmlElement xElePercent = xDoc.CreateElement("param");
                xElePercent.SetAttribute("Value", file.Percent.ToString());
                xElePercent.SetAttribute("Key", "Percent");
                xEle.AppendChild(xElePercent);
                XmlElement xElePid = xDoc.CreateElement("param");
                xElePid.SetAttribute("Value", file.Pid);
                xElePid.SetAttribute("Key", "Pid");
                xEle.AppendChild(xElePid);
                XmlElement xEleState = xDoc.CreateElement("param");
                xEleState.SetAttribute("Value", file.State);
                xEleState.SetAttribute("Key", "State");
                xEle.AppendChild(xEleState);
                /* 新增上传时间 */
                XmlElement xEleTime = xDoc.CreateElement("param");
                // Only the day is recorded, in yyyy-MM-dd form, not the time of day.
                xEleTime.SetAttribute("Value", DateTime.Now.ToString("yyyy-MM-dd"));
                xEleTime.SetAttribute("Key", "Time");
                xEle.AppendChild(xEleTime);
                XmlElement xEleSuffix = xDoc.CreateElement("param");
                xEleSuffix.SetAttribute("Value", file.Suffix);
                xEleSuffix.SetAttribute("Key", "Suffix");
                xEle.AppendChild(xEleSuffix);
                // The new entry goes at the end of the root, so entries in the file follow the
                // order in which they were stored.
                node.AppendChild(xEle);

                // A failed save is written to the error log and swallowed, so the caller gets no
                // sign that the entry was not kept on disk.
                try
                {
                    xDoc.Save(strFile);
                }
                catch (Exception ex)
                {
                    PublicClass.PrevWriteErrorLog(ex.Message, PublicClass.GetCurFileName(), PublicClass.GetCurLineNum());
                    PublicClass.WriteErrorLog();
                }
            }
        }

        /// <summary>
        /// 获取上传缓存队列
        /// </summary>
        /// <returns></returns>
        public static IList<UploadFile> GetStoreUploadFile()
        {
            IList<UploadFile> files = new List<UploadFile>();
            XmlDocument xDoc = new XmlDocument();
            XmlNode node;// 列表
            string strFile = string.Format("{0}\\{1}", PublicClass.xmlStorePath, PublicClass.strXmlUpload);
            // A missing file gives null, while a file with a root but no valid entries gives an
            // empty list, so callers can tell "no cache" from "empty cache".
            if (!File.Exists(strFile))
            {
                return null;//无缓存队列
            }
            lock (PublicClass.uploadXmlLock)
            {
                try
                {
                    xDoc.Load(strFile);
                    node = xDoc.DocumentElement;
                    // Loops over a copied list because entries may be removed from the live
                    // ChildNodes collection inside the loop.
                    foreach (XmlNode xNode in node.ChildNodes.Cast<XmlNode>().ToList())
                    {
                        XmlNodeList list = xNode.ChildNodes;
                        // Entries without exactly eight params are dropped from the in-memory
                        // document only; this method never saves, so they stay in the file on
                        // disk.
                        if (list.Count != 8)
                        {                       //无效队列
                            node.RemoveChild(xNode);
                            continue;
                        }
                        // Fields are read by position, matching StoreUploadFile's write order:
                        // index 2 is Chunk, 3 Percent, 4 Pid, 5 State, 6 Time and 7 Suffix.
                        // FileName, Blocks and Chunks are not stored, so they come back as "",
                        // null and 0.
                        UploadFile file = new UploadFile
                        {
                            FileID = list[0].Attributes["Value"].Value,
                            FileName = "",
                            FilePath = list[1].Attributes["Value"].Value,
                            Percent = Convert.ToDouble(list[3].Attributes["Value"].Value),
                            Blocks = null,
                            Chunk = Convert.ToInt32(list[2].Attributes["Value"].Value),
                            Chunks = 0,
                            Suffix = list[7].Attributes["Value"].Value,
                            Pid = list[4].Attributes["Value"].Value,
                            State = list[5].Attributes["Value"].Value,
                            Time = list[6].Attributes["Value"].Value
                        };
                        files.Add(file);
                    }
                }
                catch
                {
                    // Any load or conversion failure, such as a non-numeric Chunk, deletes the
                    // whole upload cache file and returns null, so every stored entry is lost, not
                    // only the bad one.
                    File.Delete(strFile);
                    return null;
                }
            }
            return files;
        }

        /// <summary>
        /// 更新上传文件断点信息
        /// </summary>
        /// <param name="chunk"></param>
        /// <param name="percent"></param>
        /// <param name="state"></param>
        public static void UpdateStoreUploadFile(string chunk, string percent, string state)
        {
            // Nothing is updated when no upload is current, because the entry to edit is found
            // through Upload.file.FileID.
            if (Upload.file == null)
            {
                return;
            }
            XmlDocument xDoc = new XmlDocument();
            string strFile = string.Format("{0}\\{1}", PublicClass.xmlStorePath, PublicClass.strXmlUpload);
            if (File.Exists(strFile))
            {
                lock (PublicClass.uploadXmlLock)
                {
                    xDoc.Load(strFile);
                    foreach (XmlNode xNode in xDoc.DocumentElement.ChildNodes)
                    {
                        // Only LogData elements whose Id equals the current upload's FileID are
                        // edited; if several share that Id, all of them are updated.
                        if (Upload.file != null && Upload.file.FileID.Equals(xNode.Attributes["Id"].Value))
                        {
                            foreach (XmlNode xParam in xNode.ChildNodes)
                            {
                                if (xParam.Attributes["Key"].Value.Equals("Chunk"))
                                {
                                    XmlElement xEle = (XmlElement)xParam;
                                    // An empty argument means "take the value from Upload.file".
                                    // For example, chunk "" with Upload.file.Chunk 5 writes "5",
                                    // while chunk "7" writes "7" as given. Percent and State below
                                    // follow the same rule.
                                    if (chunk == "")
                                    {
                                        xEle.SetAttribute("Value", Upload.file.Chunk + "");
                                    }
                                    else
                                    {
                                        xEle.SetAttribute("Value", chunk);
                                    }
                                }
                                if (xParam.Attributes["Key"].Value.Equals("Percent"))
                                {
                                    XmlElement xEle = (XmlElement)xParam;
                                    if (percent == "")
                                    {
                                        xEle.SetAttribute("Value", Upload.file.Percent + "");
                                    }
                                    else
                                    {
                                        xEle.SetAttribute("Value", percent);
                                    }
                                }
                                // State follows the same rule: "" copies Upload.file.State, and
                                // any other text is stored as given.
                                if (xParam.Attributes["Key"].Value.Equals("State"))
                                {
                                    XmlElement xEle = (XmlElement)xParam;
                                    if (state == "")
                                    {
                                        xEle.SetAttribute("Value", Upload.file.State);
                                    }
                                    else
                                    {
                                        xEle.SetAttribute("Value", state);
                                    }
                                }
                            }
                        }
                    }
                    // The document is saved even when no entry matched, which rewrites the file
                    // with the same content.
                    xDoc.Save(strFile);
                }
            }
        }

        /// <summary>
        /// 未完成文件注销时更新为暂停状态
        /// </summary>
        public static void UpdateStoreUploadFileByLogout()
        {
            XmlDocument xDoc = new XmlDocument();
            string strFile = string.Format("{0}\\{1}", PublicClass.xmlStorePath, PublicClass.strXmlUpload);
            if (File.Exists(strFile))
            {
                lock (PublicClass.uploadXmlLock)
                {
                    xDoc.Load(strFile);
                    // Every entry is visited, not just the current upload.
                    foreach (XmlNode xNode in xDoc.DocumentElement.ChildNodes)
                    {
                        foreach (XmlNode xParam in xNode.ChildNodes)
                        {
                            if (xParam.Attributes["Key"].Value.Equals("State"))
                            {
                                // Any state other than STORE-SUCCESS, UPLOAD-SUCCESS, DELETE or
                                // one starting with ERROR becomes INTERRUPT. For example, SENDING
                                // turns into INTERRUPT, while ERROR_1 is kept.
                                if (xParam.Attributes["Value"].Value != "STORE-SUCCESS" && xParam.Attributes["Value"].Value != "UPLOAD-SUCCESS" && xParam.Attributes["Value"].Value != "DELETE" && !xParam.Attributes["Value"].Value.StartsWith("ERROR"))
                                {
                                    XmlElement xEle = (XmlElement)xParam;
                                    xEle.SetAttribute("Value", "INTERRUPT");
                                }
                            }
                        }
                    }
                    // The file is saved whether or not any state changed.
                    xDoc.Save(strFile);
                }
            }
        }

        /// <summary>
        /// 清除某个文件ID产生的信息源
        /// </summary>
        public static void ClearStoreUploadFileByID(string fileID)
        {
            XmlDocument xDoc = new XmlDocument();
            string strFile = string.Format("{0}\\{1}", PublicClass.xmlStorePath, PublicClass.strXmlUpload);

            if (File.Exists(strFile))
            {
                lock (PublicClass.uploadXmlLock)
                {
                    xDoc.Load(strFile);
                    XmlNode xNode = xDoc.DocumentElement;
                    foreach (XmlNode xLog in xNode.ChildNodes)
                    {
                        // Entries are matched on the Id attribute; fileID must not be null, since
                        // Equals is called on it.
                        if (fileID.Equals(xLog.Attributes["Id"].Value))
                        {
                            xNode.RemoveChild(xLog);
                        }
                    }
                    // The edited document replaces the file even when no entry had this Id.
                    xDoc.Save(strFile);
                }
            }
        }

        /// <summary>
        /// 清除上传缓存全部成功
        /// </summary>
        public static void ClearStoreUploadFile(int type)
        {
            XmlDocument xDoc = new XmlDocument();
            string strFile = string.Format("{0}\\{1}", PublicClass.xmlStorePath, PublicClass.strXmlUpload);
            if (File.Exists(strFile))
            {
                lock (PublicClass.uploadXmlLock)
                {
                    xDoc.Load(strFile);
                    XmlNode xNode = xDoc.DocumentElement;
                    XmlNodeList xNodes = xNode.ChildNodes;
                    // Walks backwards by index, so removing an entry does not shift the entries
                    // still to be visited.
                    for (int i = xNodes.Count - 1; i >= 0; i--)
                    {
                        XmlNode xLog = xNodes[i];
                        // Only the State param decides removal, so an entry with no State param is
                        // kept whatever the type is.
                        foreach (XmlNode xParam in xLog.ChildNodes)
                        {
                            if (xParam.Attributes["Key"].Value.Equals("State"))
                            {
                                // type 1 removes finished entries (UPLOAD-SUCCESS or
                                // STORE-SUCCESS), and any other value removes every unfinished
                                // entry instead. For example, with states [UPLOAD-SUCCESS,
                                // INTERRUPT], type 1 leaves the INTERRUPT entry and type 0 leaves
                                // the UPLOAD-SUCCESS entry.
                                if (type == 1)
                                {
                                    if (xParam.Attributes["Value"].Value.Equals("UPLOAD-SUCCESS") || xParam.Attributes["Value"].Value.Equals("STORE-SUCCESS"))
                                    {
                                        xNode.RemoveChild(xLog);
                                        // The entry has just been detached, so scanning its
                                        // remaining params stops and the outer loop moves to the
                                        // next lower index.
                                        break;
                                    }
                                }
                                else
                                {
                                    if (!xParam.Attributes["Value"].Value.Equals("UPLOAD-SUCCESS") && !xParam.Attributes["Value"].Value.Equals("STORE-SUCCESS"))
                                    {
                                        xNode.RemoveChild(xLog);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    xDoc.Save(strFile);
                }
            }
        }

        /// <summary>
        /// 存储下载队列
        /// </summary>
        /// <param name="file"></param>
        public static void StoreDownFile(DownloadFile file)
        {
            XmlDocument xDoc = new XmlDocument();
            XmlNode node = null;
            // Download entries live in a separate file guarded by downXmlLock, so upload-queue and
            // download-queue work do not wait on each other.
            string strFile = string.Format("{0}\\{1}", PublicClass.xmlStorePath, PublicClass.strXmlDownload);
            lock (PublicClass.downXmlLock)
            {
                // As with uploads, the first call creates a FileLogs root, and later calls load
                // the file and append to it.
                if (!File.Exists(strFile))
                {
                    //不存在 创建
                    XmlDeclaration xDec = xDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                    xDoc.AppendChild(xDec);
                    node = xDoc.CreateNode(XmlNodeType.Element, "FileLogs", "");
                    xDoc.AppendChild(node);
                }
                else
                {
                    //存在 追加
                    xDoc.Load(strFile);
                    node = xDoc.DocumentElement;
                }
                XmlElement xEle = xDoc.CreateElement("LogData");
                xEle.SetAttribute("Id", file.FileID);
                // Nine params are written in a fixed order: FileID, FileName, FileType, DirPath,
                // FtpPath, DownSize, FileSize, State, Time. GetStoreDownFile reads them by
                // position and keeps only entries with exactly nine.
                XmlElement xEleFileID = xDoc.CreateElement("param");
                xEleFileID.SetAttribute("Value", file.FileID);
                xEleFileID.SetAttribute("Key", "FileID");
                xEle.AppendChild(xEleFileID);
                XmlElement xEleFileName = xDoc.CreateElement("param");
                xEleFileName.SetAttribute("Value", file.FileName);
                xEleFileName.SetAttribute("Key", "FileName");
                xEle.AppendChild(xEleFileName);
                XmlElement xEleFileType = xDoc.CreateElement("param");
                // Appending "" turns the number into its default text form, which GetStoreDownFile
                // parses back with Convert.
                xEleFileType.SetAttribute("Value", file.FileType + "");
                xEleFileType.SetAttribute("Key", "FileType");
                xEle.AppendChild(xEleFileType);
                XmlElement xEleDirPath = xDoc.CreateElement("param");
                xEleDirPath.SetAttribute("Value", file.DirPath);
                xEleDirPath.SetAttribute("Key", "DirPath");
                xEle.AppendChild(xEleDirPath);
                XmlElement xEleFtpPath = xDoc.CreateElement("param");
                xEleFtpPath.SetAttribute("Value", file.FtpPath);
                xEleFtpPath.SetAttribute("Key", "FtpPath");
                xEle.AppendChild(xEleFtpPath);
                XmlElement xEleDownSize = xDoc.CreateElement("param");
                xEleDownSize.SetAttribute("Value", file.DownSize + "");
                xEleDownSize.SetAttribute("Key", "DownSize");
                xEle.AppendChild(xEleDownSize);
                XmlElement xEleFileSize = xDoc.CreateElement("param");
                xEleFileSize.SetAttribute("Value", file.FileSize + "");
                xEleFileSize.SetAttribute("Key", "FileSize");
                xEle.AppendChild(xEleFileSize);
                XmlElement xEleState = xDoc.CreateElement("param");
                xEleState.SetAttribute("Value", file.State);
                xEleState.SetAttribute("Key", "State");
                xEle.AppendChild(xEleState);
                /* 新增时间 */
                XmlElement xEleTime = xDoc.CreateElement("param");
                // Only the day is recorded, in yyyy-MM-dd form.
                xEleTime.SetAttribute("Value", DateTime.Now.ToString("yyyy-MM-dd"));
                xEleTime.SetAttribute("Key", "Time");
                xEle.AppendChild(xEleTime);
                node.AppendChild(xEle);
                // As with uploads, a failed save is logged and swallowed.
                try
                {
                    xDoc.Save(strFile);
                }
                catch (Exception ex)
                {
                    PublicClass.PrevWriteErrorLog(ex.Message, PublicClass.GetCurFileName(), PublicClass.GetCurLineNum());
                    PublicClass.WriteErrorLog();
                }
            }
        }

        /// <summary>
        /// 获取下载缓存队列
        /// </summary>
        /// <returns></returns>
        public static IList<DownloadFile> GetStoreDownFile()
        {
            IList<DownloadFile> files = new List<DownloadFile>();
            XmlDocument xDoc = new XmlDocument();
            XmlNode node;// 列表
            string strFile = string.Format("{0}\\{1}", PublicClass.xmlStorePath, PublicClass.strXmlDownload);
            // No file means no cached downloads and gives null; an empty root gives an empty list.
            if (!File.Exists(strFile))
            {
                return null;//无缓存队列
            }
            lock (PublicClass.downXmlLock)
            {
                try
                {
                    xDoc.Load(strFile);
                    node = xDoc.DocumentElement;
                    // Copied list, because invalid entries are removed from the live collection
                    // while the loop runs.
                    foreach (XmlNode xNode in node.ChildNodes.Cast<XmlNode>().ToList())
                    {
                        XmlNodeList list = xNode.ChildNodes;
                        // Entries without exactly nine params are dropped in memory only and
                        // remain in the file, since this method does not save.
                        if (list.Count != 9)
                        {                       //无效队列
                            node.RemoveChild(xNode);
                            continue;
                        }
                        // DownSize and FileSize parse as 64-bit values, so sizes above the 32-bit
                        // range round-trip, while FileType parses as a 32-bit value.
                        DownloadFile file = new DownloadFile
                        {
                            FileID = list[0].Attributes["Value"].Value,
                            FileName = list[1].Attributes["Value"].Value,
                            FileType = Convert.ToInt32(list[2].Attributes["Value"].Value),
                            DirPath = list[3].Attributes["Value"].Value,
                            FtpPath = list[4].Attributes["Value"].Value,
                            DownSize = Convert.ToInt64(list[5].Attributes["Value"].Value),
                            FileSize = Convert.ToInt64(list[6].Attributes["Value"].Value),
                            State = list[7].Attributes["Value"].Value,
                            Time = list[8].Attributes["Value"].Value
                        };
                        files.Add(file);
                    }
                }
                catch
                {
                    // Any failure deletes the whole download cache file and returns null.
                    File.Delete(strFile);
                    return null;
                }
            }
            return files;
        }

        /// <summary>
        /// 更新下载文件断点信息
        /// </summary>
        /// <param name="downSize"></param>
        public static void UpdateStoreDownFile(long downSize)
        {
            // Only the entry of the current Download.file is updated: DownSize takes the caller's
            // value and State is copied from Download.file itself.
            if (Download.file == null)
            {
                return;
            }
            XmlDocument xDoc = new XmlDocument();
            string strFile = string.Format("{0}\\{1}", PublicClass.xmlStorePath, PublicClass.strXmlDownload);
            if (File.Exists(strFile))
            {
                lock (PublicClass.downXmlLock)
                {
                    xDoc.Load(strFile);
                    foreach (XmlNode xNode in xDoc.DocumentElement.ChildNodes)
                    {
                        if (Download.file != null && Download.file.FileID.Equals(xNode.Attributes["Id"].Value))
                        {
                            foreach (XmlNode xParam in xNode.ChildNodes)
                            {
                                if (xParam.Attributes["Key"].Value.Equals("DownSize"))
                                {
                                    XmlElement xEle = (XmlElement)xParam;
                                    xEle.SetAttribute("Value", downSize + "");
                                }
                                if (xParam.Attributes["Key"].Value.Equals("State"))
                                {
                                    XmlElement xEle = (XmlElement)xParam;
                                    xEle.SetAttribute("Value", Download.file.State);
                                }
                            }
                        }
                    }
                    // Saved even if no entry matched.
                    xDoc.Save(strFile);
                }
            }
        }

        /// <summary>
        /// 未完成文件注销时更新为暂停状态
        /// </summary>
        public static void UpdateStoreDownFileByLogout()
        {
            XmlDocument xDoc = new XmlDocument();
            string strFile = string.Format("{0}\\{1}", PublicClass.xmlStorePath, PublicClass.strXmlDownload);
            if (File.Exists(strFile))
            {
                lock (PublicClass.downXmlLock)
                {
                    xDoc.Load(strFile);
                    foreach (XmlNode xNode in xDoc.DocumentElement.ChildNodes)
                    {
                        foreach (XmlNode xParam in xNode.ChildNodes)
                        {
                            if (xParam.Attributes["Key"].Value.Equals("State"))
                            {
                                // Downloads have one finished state, SUCCESS. Anything that is not
                                // DELETE, SUCCESS or starting with ERROR becomes INTERRUPT, and
                                // ImportCacheFile later loads such entries back into the queue.
                                if (!xParam.Attributes["Value"].Value.Equals("DELETE") && !xParam.Attributes["Value"].Value.Equals("SUCCESS") && !xParam.Attributes["Value"].Value.StartsWith("ERROR"))
                                {
                                    XmlElement xEle = (XmlElement)xParam;
                                    xEle.SetAttribute("Value", "INTERRUPT");
                                }
                            }
                        }
                    }
                    xDoc.Save(strFile);
                }
            }
        }

        /// <summary>
        /// 清除某个文件ID产生的信息源
        /// </summary>
        public static void ClearStoreDownFileByID(string fileID)
        {
            XmlDocument xDoc = new XmlDocument();
            string strFile = string.Format("{0}\\{1}", PublicClass.xmlStorePath, PublicClass.strXmlDownload);

            if (File.Exists(strFile))
            {
                lock (PublicClass.downXmlLock)
                {
                    xDoc.Load(strFile);
                    XmlNode xNode = xDoc.DocumentElement;
                    foreach (XmlNode xLog in xNode.ChildNodes)
                    {
                        // Matched on the Id attribute; fileID must not be null.
                        if (fileID.Equals(xLog.Attributes["Id"].Value))
                        {
                            xNode.RemoveChild(xLog);
                        }
                    }
                    xDoc.Save(strFile);
                }
            }
        }

        /// <summary>
        /// 清除下载缓存全部成功
        /// </summary>
        public static void ClearStoreDownFile(int type)
        {
            XmlDocument xDoc = new XmlDocument();
            string strFile = string.Format("{0}\\{1}", PublicClass.xmlStorePath, PublicClass.strXmlDownload);
            if (File.Exists(strFile))
            {
                lock (PublicClass.downXmlLock)
                {
                    xDoc.Load(strFile);
                    XmlNode xNode = xDoc.DocumentElement;
                    XmlNodeList xNodes = xNode.ChildNodes;
                    // Backward walk by index, so removals do not skip entries.
                    for (int i = xNodes.Count - 1; i >= 0; i--)
                    {
                        XmlNode xLog = xNodes[i];
                        foreach (XmlNode xParam in xLog.ChildNodes)
                        {
                            if (xParam.Attributes["Key"].Value.Equals("State"))
                            {
                                // type 1 clears SUCCESS entries, and any other value clears every
                                // entry that is not SUCCESS; entries without a State param always
                                // stay.
                                if (type == 1)
                                {
                                    if (xParam.Attributes["Value"].Value.Equals("SUCCESS"))
                                    {
                                        xNode.RemoveChild(xLog);
                                        break;
                                    }
                                }
                                else
                                {
                                    if (!xParam.Attributes["Value"].Value.Equals("SUCCESS"))
                                    {
                                        xNode.RemoveChild(xLog);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    xDoc.Save(strFile);
                }
            }
        }
    }
}
