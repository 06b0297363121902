// Stand-in for PCLStorage (not served here): the file system is the machine's own, through
// System.IO. Only FileManager uses it (FileSystem.Current, and opening a file by path for reading).
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum FileAccess
    {
        Read
    }

    public interface IFileSystem
    {
        /// <summary>
        /// The file at that path, or null when there is none.
        /// </summary>
        Task<IFile> GetFileFromPathAsync(string path);
    }

    public interface IFile
    {
        Task<Stream> OpenAsync(FileAccess fileAccess);
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DesktopFileSystem();
    }

    public class DesktopFileSystem : IFileSystem
    {
        public Task<IFile> GetFileFromPathAsync(string path)
        {
            return Task.FromResult<IFile>(File.Exists(path) ? new DesktopFile(path) : null);
        }
    }

    public class DesktopFile : IFile
    {
        readonly string _path;

        public DesktopFile(string path)
        {
            _path = path;
        }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            return Task.FromResult<Stream>(new FileStream(_path, FileMode.Open, System.IO.FileAccess.Read));
        }
    }
}
