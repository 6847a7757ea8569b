using System;
using System.Collections.Generic;
using System.IO;

namespace PersonDiskApp
{
    //上传文件实体
    public class UploadFile
    {
        /// <summary>
        /// 文件ID[相对于客户端上传文件的ID]
        /// </summary>
        public string FileID { get; set; }

        /// <summary>
        /// 原始文件名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 文件全路径
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// 上传进度百分比
        /// </summary>
        public double Percent { get; set; }

        /// <summary>
        /// 文件块
        /// </summary>
        public IList<ChunkInfo> Blocks { get; set; }

        /// <summary>
        /// 当前块数
        /// </summary>
        public int Chunk { get; set; }

        /// <summary>
        /// 总块数
        /// </summary>
        public int Chunks { get; set; }

        /// <summary>
        /// 后缀名
        /// </summary>
        public string Suffix { get; set; }

        /// <summary>
        /// 文件状态[0-已完成|1-上传中|2-等待上传|3-上传失败]
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// 父级ID
        /// </summary>
        public string Pid { get; set; }

        //文件添加时间
        public string Time { get; set; }
    }

    //分块上传文件实体
    public class ChunkInfo
    {
        /// <summary>
        /// 当前块序号
        /// </summary>
        public int Chunk { get; set; }

        /// <summary>
        /// 文件总块数
        /// </summary>
        public int Chunks { get; set; }

        /// <summary>
        /// 本块取值开始范围
        /// </summary>
        public long StartSize { get; set; }

        /// <summary>
        /// 本块取值结束范围
        /// </summary>
        public long EndSize { get; set; }

        /// <summary>
        /// 本地完整文件总大小
        /// </summary>
        public long TotalSize { get; set; }

        /// <summary>
        /// 本块字节流（用于存在数据库文件存储的情况）
        /// </summary>
        public byte[] Byte { get; set; }

        /// <summary>
        /// 本块大小
        /// </summary>
        public long ByteLength { get; set; }
    }

    /// <summary>
    /// 拖拽上传-文件与文件夹关系
    /// </summary>
    public class DropFileRelation
    {
        /// <summary>
        /// 文件信息
        /// </summary>
        public System.IO.FileInfo File { get; set; }

        /// <summary>
        /// 父级ID
        /// </summary>
        public string Pid { get; set; }
    }
}
