// Stand-in for the unserved package XamStorage: folders and files on the real file system.
using System.IO;
using System.Threading.Tasks;

namespace XamStorage
{
    public enum FileAccess
    {
        Read,
        ReadAndWrite
    }

    /// <summary>
    /// Two of the library's options; it also has GenerateUniqueName and FailIfExists, which this
    /// stub cannot take.
    /// </summary>
    public enum CreationCollisionOption
    {
        ReplaceExisting,
        OpenIfExists
    }

    public interface IFileSystem
    {
        Task<IFolder> GetFolderFromPathAsync(string path);
    }

    public interface IFolder
    {
        string Path { get; }

        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);

        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);

        Task DeleteAsync();
    }

    public interface IFile
    {
        string Path { get; }

        Task<Stream> OpenAsync(FileAccess fileAccess);
    }

    public class FileSystem : IFileSystem
    {
        public static IFileSystem Current { get; } = new FileSystem();

        public Task<IFolder> GetFolderFromPathAsync(string path)
        {
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException(path);
            }
            return Task.FromResult<IFolder>(new FileSystemFolder(path));
        }
    }

    internal class FileSystemFolder : IFolder
    {
        public FileSystemFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            var path = System.IO.Path.Combine(Path, desiredName);
            if (option == CreationCollisionOption.ReplaceExisting && Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new FileSystemFolder(path));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            var path = System.IO.Path.Combine(Path, desiredName);
            if (option == CreationCollisionOption.ReplaceExisting || !System.IO.File.Exists(path))
            {
                System.IO.File.Create(path).Dispose();
            }
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        public Task DeleteAsync()
        {
            Directory.Delete(Path, true);
            return Task.CompletedTask;
        }
    }

    internal class FileSystemFile : IFile
    {
        public FileSystemFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            var access = fileAccess == FileAccess.Read ? System.IO.FileAccess.Read : System.IO.FileAccess.ReadWrite;
            return Task.FromResult<Stream>(new FileStream(Path, FileMode.Open, access));
        }
    }
}
