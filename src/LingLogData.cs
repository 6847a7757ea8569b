using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace PersonDiskApp
{
    /// <summary>
    /// 操作跟踪对象
    /// </summary>
    public class OperateTrack
    {
        /// <summary>
        /// None of these ints is range-checked here, so any value, including a negative PageIndex,
        /// is accepted as is.
        /// </summary>
        public int Step { get; set; }
        public int Type { get; set; }
        public int Mode { get; set; }
        public string FolderID { get; set; }
        public int FileType { get; set; }
        public string SearchContent { get; set; }
        public int PageIndex { get; set; }
        /// <summary>
        /// Each item records its own level in NavTab.Index, which starts at 1, not 0.
        /// </summary>
        public IList<NavTab> NavList { get; set; }

    }
    /// <summary>
    /// 用户信息响应对象
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserID { get; set; }
        /// <summary>
        /// 用户姓名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 用户类型
        /// </summary>
        public int UserType { get; set; }
        /// <summary>
        /// 用户照片
        /// </summary>
        public string UserPhoto { get; set; }
        /// <summary>
        /// 用户token
        /// </summary>
        public string Token { get; set; }
    }
    /// <summary>
    /// 子系统信息响应对象
    /// </summary>
    public class SubsystemInfoResponse<T>
    {
        /// <summary>
        /// StatusCode is a string while ErrCode is an int, so each must be compared with values of
        /// its own type.
        /// </summary>
        public string StatusCode { get; set; }
        public string Msg { get; set; }
        public int ErrCode { get; set; }
        /// <summary>
        /// T lets one wrapper carry any payload shape; Data stays default(T), null for reference
        /// types, when it is never assigned.
        /// </summary>
        public T Data { get; set; }
    }
    /// <summary>
    /// 子系统信息对象
    /// </summary>
    public class SubsystemInfo
    {
        /// <summary>
        /// 子系统ID
        /// </summary>
        public string SysID { get; set; }
        /// <summary>
        /// 学科ID
        /// </summary>
        public string SubjectID { get; set; }
        /// <summary>
        /// 网站地址
        /// </summary>
        public string WebSvrAddr { get; set; }
        /// <summary>
        /// WS物理地址
        /// </summary>
        public string WsSvrAddr { get; set; }
    }
    /// <summary>
    /// 导航条项对象
    /// </summary>
    public class NavTab
    {
        /// <summary>
        /// 文件夹ID
        /// </summary>
        public string FolderID { get; set; }
        /// <summary>
        /// 文件夹名
        /// </summary>
        public string FolderName { get; set; }
        /// <summary>
        /// 提示语
        /// </summary>
        public string ToolTips { get; set; }
        /// <summary>
        /// 导航层级（1开始）
        /// </summary>
        public int Index { get; set; }
    }
    /// <summary>
    /// 项状态对象
    /// </summary>
    public class ItemState
    {
        /// <summary>
        /// 文件ID 
        /// </summary>
        public string FileID { get; set; }
        /// <summary>
        /// 文件状态
        /// </summary>
        public string State { get; set; }
    }
}
