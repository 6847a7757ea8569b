// Stand-in for the ListViewLayoutManager library, of which PersonDiskApp reads only the width that the file list's
// name column has (MainWindow.InitFileList fills FileInfo.WrapWidth/WordWidth from it). Here it is the width that
// src/MainWindow.xaml gives that column.
namespace ListViewLayoutManager
{
    public static class ListViewLayoutManager
    {
        public static double len = 420;
    }
}
