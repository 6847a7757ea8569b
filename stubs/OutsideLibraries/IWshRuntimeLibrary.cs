// Stand-in for IWshRuntimeLibrary, the interop types of Windows Script Host that PublicClass.CreateShortcut uses to
// put a shortcut into the network shortcuts folder. A plain stand-in: the types only. The cast of the COM object to
// them fails, which CreateShortcut's own try/catch absorbs, so no shortcut is made.
namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string pathLink);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        int WindowStyle { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        void Save();
    }
}
