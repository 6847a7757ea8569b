// Stand-in for the base platform, the PersonDisk service and the resource file server of the real product,
// for tests and local runs. This file is the disk model: users, sign-in tokens, folders, files and stored bytes.
// Every answer is computed from the state that the client's own calls built (see shared/server-contract.md §3-§5).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace StandIn
{
    internal sealed class Node
    {
        public string Id, Name, Pid, FilePath = "";
        public bool IsFolder;
        public int FileType;
        public long Size;
        public DateTime Time;
    }

    internal sealed class User
    {
        public string Id, Name;
        public int Type;
        public readonly Dictionary<string, Node> Nodes = new Dictionary<string, Node>();
    }

    internal sealed class Disk
    {
        const string BadNameChars = "\\/:*?\"<>|";
        readonly object sync = new object();
        readonly Dictionary<string, User> users = new Dictionary<string, User>();
        readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        readonly string folder;
        readonly long capacity;
        DateTime last;

        public Disk(string folder, string userList, long capacity)
        {
            if (capacity <= 0) throw new ArgumentException("capacity must be > 0");
            this.capacity = capacity;
            this.folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(this.folder);
            foreach (var item in (userList ?? "").Split(','))
            {
                if (item.Trim() == "") continue;
                var p = item.Split(new[] { ':' }, 3);
                int type;
                if (p.Length != 3 || !IsSafeSegment(p[0].Trim()) || !int.TryParse(p[1].Trim(), out type))
                    throw new ArgumentException("bad user entry (want id:type:name, id of [A-Za-z0-9._-]): " + item);
                users[p[0].Trim()] = new User { Id = p[0].Trim(), Type = type, Name = p[2].Trim() };
            }
        }

        // ---- sign-in ----
        public User Login(string userId, out string token)
        {
            token = null;
            lock (sync)
            {
                User u;
                if (userId == null || !users.TryGetValue(userId, out u)) return null;
                token = Guid.NewGuid().ToString("N");
                tokens[token] = u.Id;
                return u;
            }
        }

        public bool Check(string token) { lock (sync) return UserOf(token) != null; }
        public void Logout(string token) { lock (sync) if (token != null) tokens.Remove(token); }

        User UserOf(string token)
        {
            string id;
            User u;
            return token != null && tokens.TryGetValue(token, out id) && users.TryGetValue(id, out u) ? u : null;
        }

        // ---- the PersonDisk service: returns the JSON text (serialised inside the lock) ----
        public string Call(string method, string token, string p)
        {
            lock (sync)
            {
                var u = UserOf(token);
                int e = u == null ? 1 : 0;
                var none = new object[0];
                object r;
                switch (method)
                {
                    case "GetProductUseRange":
                        r = new { Error = e, ProductName = "PersonDisk", UseRange = 1, PlatVersion = "4" }; break;
                    case "GetCapacityForCS":
                        r = new { Error = e, Data = new[] { new { TotalCapacity = capacity, UseCapacity = u == null ? 0 : Used(u), Year = DateTime.Now.Year.ToString() } } }; break;
                    case "GetFileList":
                    case "Query":
                        r = u == null ? new { Error = 1, TotalFileCount = 0, Data = new[] { new { FolderList = none, FileList = none } } } : ListOrQuery(u, method, p); break;
                    case "GetFileByType":
                        r = u == null ? new { Error = 1, TotalFileCount = 0, Data = none } : ByType(u, p); break;
                    case "GetParentNode":
                        r = new { Error = e, Data = u == null ? none : ParentChain(u, p) }; break;
                    case "GetAllFilesByFolderIDForCS":
                        var under = u == null ? none : AllUnder(u, p);
                        r = new { Error = e, TotalFileCount = under.Length, Data = under }; break;
                    case "GetAllFolderInfoForCS":
                        r = new { Error = e, Data = u == null ? none : u.Nodes.Values.Where(n => n.IsFolder).OrderBy(n => n.Time)
                            .Select(n => (object)new { FileID = n.Id, FileName = Esc(n.Name), PID = n.Pid, UpdateTime = Stamp(n), HasChild = u.Nodes.Values.Any(c => c.IsFolder && c.Pid == n.Id) ? 1 : 0 }).ToArray() }; break;
                    case "CreateFolder":
                    case "EditFolderName":
                    case "EditFileName":
                    case "DeleteFileForCS":
                    case "InsertFileInfo":
                    case "TransferForCS":
                        string fid = "";
                        int res = u == null ? 3 : Operate(u, method, p ?? "", ref fid);
                        r = new { Error = e, Data = new[] { new { Result = res, FolderID = fid, Name = "" } } }; break;
                    default:
                        r = new { Error = -1, Data = none }; break;
                }
                return JsonConvert.SerializeObject(r);
            }
        }

        int Operate(User u, string method, string p, ref string fid)
        {
            switch (method)
            {
                case "CreateFolder": return CreateFolder(u, p, ref fid);
                case "EditFolderName": return Rename(u, p, true);
                case "EditFileName": return Rename(u, p, false);
                case "DeleteFileForCS": return Delete(u, p);
                case "InsertFileInfo": return Insert(u, p);
                default: return Transfer(u, p);
            }
        }

        object ListOrQuery(User u, string method, string p)
        {
            var f = (p ?? "").Split('|');
            IEnumerable<Node> found;
            if (method == "GetFileList")
                found = u.Nodes.Values.Where(n => n.Pid == f[0]);
            else
            {   // useRange|fileType|resourceId|text...|pageIndex|pageSize|sortFlag|sortValue; the text may hold '|'
                if (f.Length < 8) return new { Error = -1, TotalFileCount = 0, Data = new[] { new { FolderList = new object[0], FileList = new object[0] } } };
                string text = string.Join("|", f, 3, f.Length - 7);
                found = u.Nodes.Values.Where(n => n.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            var tail = f.Skip(Math.Max(1, f.Length - 4)).ToArray();
            var all = Sorted(found.Where(n => n.IsFolder), tail).Concat(Sorted(found.Where(n => !n.IsFolder), tail)).ToList();
            var page = Page(all, tail);
            return new { Error = 0, TotalFileCount = all.Count, Data = new[] { new {
                FolderList = page.Where(n => n.IsFolder).Select(n => Item(u, n, false)).ToArray(),
                FileList = page.Where(n => !n.IsFolder).Select(n => Item(u, n, false)).ToArray() } } };
        }

        object ByType(User u, string p)
        {
            var f = (p ?? "").Split('|');
            var tail = f.Skip(1).ToArray();
            var all = Sorted(u.Nodes.Values.Where(n => !n.IsFolder && n.FileType.ToString() == f[0].Trim()), tail);
            return new { Error = 0, TotalFileCount = all.Count, Data = Page(all, tail).Select(n => Item(u, n, false)).ToArray() };
        }

        object[] ParentChain(User u, string id)
        {
            var chain = new List<object>();
            Node n;
            while (id != "" && chain.Count <= u.Nodes.Count && u.Nodes.TryGetValue(id ?? "", out n) && n.IsFolder)
            {
                chain.Add(new { FolderID = n.Id, FolderName = Esc(n.Name) });
                id = n.Pid;
            }
            return chain.ToArray();
        }

        object[] AllUnder(User u, string id)
        {
            Node root;
            if (!u.Nodes.TryGetValue(id ?? "", out root) || !root.IsFolder) return new object[0];
            return Subtree(u, root).Select(n => Item(u, n, true)).ToArray();
        }

        // Sort one kind of item. tail = pageIndex|pageSize|sortFlag|sortValue
        static List<Node> Sorted(IEnumerable<Node> items, string[] tail)
        {
            string flag = tail.Length > 2 ? tail[2] : "", value = tail.Length > 3 ? tail[3] : "";
            bool desc = !string.Equals(value.Trim(), "ASC", StringComparison.OrdinalIgnoreCase);
            var list = items.ToList();
            list.Sort((a, b) =>
            {
                int r = flag == "FileName" ? StringComparer.OrdinalIgnoreCase.Compare(a.Name, b.Name)
                      : flag == "FileSize" ? a.Size.CompareTo(b.Size) : 0;
                if (r == 0) r = a.Time.CompareTo(b.Time);
                if (r == 0) r = string.CompareOrdinal(a.Id, b.Id);
                return desc ? -r : r;
            });
            return list;
        }

        static List<Node> Page(List<Node> all, string[] tail)
        {
            int index, size;
            if (tail.Length < 2 || !int.TryParse(tail[0], out index) || index < 1) index = 1;
            if (tail.Length < 2 || !int.TryParse(tail[1], out size) || size < 1) size = int.MaxValue;
            long skip = (long)(index - 1) * size;
            return skip >= all.Count ? new List<Node>() : all.Skip((int)skip).Take(size).ToList();
        }

        static object Item(User u, Node n, bool relativePath)
        {
            string path = n.IsFolder ? "" : relativePath && n.FilePath.StartsWith(u.Id + "/") ? n.FilePath.Substring(u.Id.Length + 1) : n.FilePath;
            return new { FileID = n.Id, FileName = Esc(n.Name), FileType = n.IsFolder ? 0 : n.FileType, FileSize = n.Size,
                         FilePath = path, PID = n.Pid, UpdateTime = Stamp(n), UserID = u.Id };
        }

        // ---- operations: Data[0].Result ----
        int CreateFolder(User u, string p, ref string fid)
        {   // pid|name|newFolderID (a raw folder name may hold '|': take the outer fields)
            int a = p.IndexOf('|'), b = p.LastIndexOf('|');
            if (a < 0 || b == a) return -1;
            string pid = p.Substring(0, a), name = Unesc(p.Substring(a + 1, b - a - 1)), id = p.Substring(b + 1).Trim();
            int bad = CheckName(name);
            if (bad != 0) return bad;
            if (!IsFolder(u, pid)) return 0;
            var dup = u.Nodes.Values.FirstOrDefault(n => n.IsFolder && n.Pid == pid && SameName(n.Name, name));
            if (dup != null) { fid = dup.Id; return 2; }
            if (id == "") id = Guid.NewGuid().ToString();
            if (u.Nodes.ContainsKey(id) || id.IndexOfAny(",|&".ToCharArray()) >= 0) return -1;
            u.Nodes[id] = new Node { Id = id, Name = name, Pid = pid, IsFolder = true, Time = Now() };
            fid = id;
            return 1;
        }

        int Rename(User u, string p, bool folder)
        {   // id|name
            int a = p.IndexOf('|');
            if (a < 0) return -1;
            string name = Unesc(p.Substring(a + 1));
            Node n;
            if (!u.Nodes.TryGetValue(p.Substring(0, a), out n) || n.IsFolder != folder) return 0;
            int bad = CheckName(name);
            if (bad != 0) return bad;
            if (u.Nodes.Values.Any(x => x != n && x.IsFolder == folder && x.Pid == n.Pid && SameName(x.Name, name))) return 2;
            n.Name = name;
            n.Time = Now();
            return 1;
        }

        int Delete(User u, string p)
        {   // id,kind[|id,kind...][|] ; recursive for folders; an id already gone is no error
            var ids = p.Split('|').Where(s => s.Trim() != "").Select(s => s.Split(',')[0].Trim()).ToList();
            if (ids.Count == 0) return -1;
            foreach (var id in ids)
            {
                Node n;
                if (!u.Nodes.TryGetValue(id, out n)) continue;
                var gone = Subtree(u, n).ToList();
                foreach (var d in gone) u.Nodes.Remove(d.Id);
                foreach (var d in gone.Where(x => !x.IsFolder)) DropUnreferenced(u, d.FilePath);
            }
            return 1;
        }

        int Insert(User u, string p)
        {   // Esc(name)|folderID|fileType|filePath|fileSize
            var f = p.Split('|');
            int k = f.Length, type;
            long size;
            if (k < 5) return -1;
            string name = Unesc(string.Join("|", f, 0, k - 4)), pid = f[k - 4], path = f[k - 2];
            int bad = CheckName(name);
            if (bad != 0) return bad;
            if (!IsFolder(u, pid)) return 0;
            string full = Resolve(path);
            if (!long.TryParse(f[k - 1].Trim(), out size) || full == null || !path.StartsWith(u.Id + "/", StringComparison.Ordinal)
                || !File.Exists(full) || new FileInfo(full).Length != size || Used(u) + size > capacity) return -1;
            if (!int.TryParse(f[k - 3].Trim(), out type) || type < 1 || type > 5) type = 5;
            string id = Guid.NewGuid().ToString();
            u.Nodes[id] = new Node { Id = id, Name = name, Pid = pid, FileType = type, FilePath = path, Size = size, Time = Now() };
            return 1;
        }

        int Transfer(User u, string p)
        {   // target|id,kind&id,kind&
            int a = p.IndexOf('|');
            if (a < 0) return -1;
            string target = p.Substring(0, a);
            var ids = p.Substring(a + 1).Split('&').Where(s => s.Trim() != "").Select(s => s.Split(',')[0].Trim()).ToList();
            if (ids.Count == 0 || !IsFolder(u, target)) return -1;
            var moved = new List<Node>();
            foreach (var id in ids)
            {
                Node n;
                if (!u.Nodes.TryGetValue(id, out n)) return -1;
                moved.Add(n);
            }
            foreach (var n in moved.Where(x => x.IsFolder))
                for (string t = target; t != ""; t = u.Nodes[t].Pid)
                    if (t == n.Id) return 2;
            if (moved.Any(n => n.IsFolder && u.Nodes.Values.Any(x => x.IsFolder && x != n && x.Pid == target && SameName(x.Name, n.Name)))) return -1;
            foreach (var n in moved) n.Pid = target;
            return 1;
        }

        // ---- the resource file server's storage: {folder}/{userid}/{Guid}.{suffix} ----
        public string StoreChunk(string userId, string guid, string name, string chunkSizeMb, string chunk, string chunks, ArraySegment<byte> data, out string error)
        {
            int mb, c, n;
            error = null;
            lock (sync)
            {
                if (!users.ContainsKey(userId)) { error = "unknown userid"; return null; }
                if (!int.TryParse(chunkSizeMb, out mb) || mb < 1 || !int.TryParse(chunk, out c) || !int.TryParse(chunks, out n) || c < 0 || c >= n)
                { error = "bad chunk, chunks or chunkSize"; return null; }
                string path = userId + "/" + Sanitize(guid) + "." + Sanitize(name.Substring(name.LastIndexOf('.') + 1));
                string full = Sanitize(guid) == "" ? null : Resolve(path);
                if (full == null) { error = "bad Guid"; return null; }
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                long offset = (long)c * mb * 1048576L;
                using (var fs = new FileStream(full, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                {
                    fs.Seek(offset, SeekOrigin.Begin);
                    fs.Write(data.Array, data.Offset, data.Count);
                    if (c == n - 1) fs.SetLength(offset + data.Count);
                }
                return path;
            }
        }

        // doDelete: "{uid}/{guid}.{suffix}[,...][,]"; a file that a record still names is kept
        public void DeleteUploads(string list)
        {
            lock (sync)
                foreach (var item in (list ?? "").Split(',').Select(s => s.Trim()).Where(s => s.IndexOf('/') > 0))
                {
                    string uid = item.Substring(0, item.IndexOf('/')), rest = item.Substring(item.IndexOf('/') + 1);
                    int dot = rest.IndexOf('.');
                    User u;
                    if (users.TryGetValue(uid, out u))
                        DropUnreferenced(u, uid + "/" + Sanitize(dot < 0 ? rest : rest.Substring(0, dot)) + "." + Sanitize(dot < 0 ? "" : rest.Substring(dot + 1)));
                }
        }

        public FileStream OpenStored(string path)
        {
            string full = Resolve(path);
            return full != null && File.Exists(full) ? new FileStream(full, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete) : null;
        }

        // Preview.aspx: the user's file whose FilePath, lowercased, is "{uid}/" + p
        public Node FindForPreview(string token, string p)
        {
            lock (sync)
            {
                var u = UserOf(token);
                return u == null ? null : u.Nodes.Values.FirstOrDefault(n => !n.IsFolder && n.FilePath.ToLowerInvariant() == (u.Id + "/" + p).ToLowerInvariant());
            }
        }

        void DropUnreferenced(User u, string path)
        {
            string full = Resolve(path);
            if (full != null && !u.Nodes.Values.Any(n => !n.IsFolder && n.FilePath == path) && File.Exists(full)) File.Delete(full);
        }

        // "{segment}/{segment}" of [A-Za-z0-9._-] only, never "." or ".." → full path under the folder; else null
        string Resolve(string path)
        {
            var s = (path ?? "").Split('/');
            return s.Length == 2 && IsSafeSegment(s[0]) && IsSafeSegment(s[1]) ? Path.Combine(folder, s[0], s[1]) : null;
        }

        static bool IsSafeSegment(string s) { return Regex.IsMatch(s, "^[A-Za-z0-9._-]+$") && s.Trim('.') != ""; }
        static string Sanitize(string s) { return Regex.Replace(s ?? "", "[^A-Za-z0-9._-]", "_"); }
        static IEnumerable<Node> Subtree(User u, Node root)
        {
            var all = new List<Node> { root };
            for (int i = 0; i < all.Count; i++)
                if (all[i].IsFolder) all.AddRange(u.Nodes.Values.Where(n => n.Pid == all[i].Id).OrderBy(n => n.Time));
            return all;
        }
        static bool IsFolder(User u, string id) { Node n; return id == "" || (u.Nodes.TryGetValue(id, out n) && n.IsFolder); }
        static long Used(User u) { return u.Nodes.Values.Where(n => !n.IsFolder).Sum(n => n.Size); }
        static int CheckName(string name) { return string.IsNullOrWhiteSpace(name) ? 12 : name.IndexOfAny(BadNameChars.ToCharArray()) >= 0 ? 11 : 0; }
        static bool SameName(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
        static string Esc(string s) { return Uri.EscapeDataString(s); }
        static string Unesc(string s) { return Uri.UnescapeDataString(s); }
        static string Stamp(Node n) { return n.Time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }
        DateTime Now() { var t = DateTime.Now; if (t <= last) t = last.AddTicks(1); return last = t; }
    }
}
