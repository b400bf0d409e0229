// Stand-in for PCLStorage (not served here): the interfaces and options TraceApp uses.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption
    {
        GenerateUniqueName = 0,
        ReplaceExisting = 1,
        FailIfExists = 2,
        OpenIfExists = 3
    }

    public enum NameCollisionOption
    {
        GenerateUniqueName = 0,
        ReplaceExisting = 1,
        FailIfExists = 2
    }

    public enum FileAccess
    {
        Read,
        ReadAndWrite
    }

    public enum ExistenceCheckResult
    {
        NotFound,
        FileExists,
        FolderExists
    }

    /// <summary>
    /// Real PCLStorage also has RoamingStorage and GetFoldersAsync, and takes an optional
    /// CancellationToken on its async methods; this stub has none of them.
    /// </summary>
    public interface IFileSystem
    {
        IFolder LocalStorage { get; }

        Task<IFile> GetFileFromPathAsync(string path);

        Task<IFolder> GetFolderFromPathAsync(string path);
    }

    public interface IFolder
    {
        string Name { get; }

        string Path { get; }

        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);

        Task<IFile> GetFileAsync(string name);

        Task<IList<IFile>> GetFilesAsync();

        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);

        Task<IFolder> GetFolderAsync(string name);

        Task<ExistenceCheckResult> CheckExistsAsync(string name);

        Task DeleteAsync();
    }

    public interface IFile
    {
        string Name { get; }

        string Path { get; }

        Task<Stream> OpenAsync(FileAccess fileAccess);

        Task DeleteAsync();

        Task RenameAsync(string newName, NameCollisionOption collisionOption = NameCollisionOption.FailIfExists);

        Task MoveAsync(string newPath, NameCollisionOption collisionOption = NameCollisionOption.ReplaceExisting);
    }
}
