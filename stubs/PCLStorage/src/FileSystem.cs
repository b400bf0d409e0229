// Stand-in for PCLStorage (not served here): real files and folders on disk; LocalStorage is the app data folder
// (Environment.SpecialFolder.Personal: $HOME/Documents on Linux, made if missing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IOPath = System.IO.Path;

namespace PCLStorage
{
    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DiskFileSystem();
    }

    internal sealed class DiskFileSystem : IFileSystem
    {
        public IFolder LocalStorage
        {
            get
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
                Directory.CreateDirectory(path);
                return new DiskFolder(path, true);
            }
        }

        public Task<IFile> GetFileFromPathAsync(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            return Task.FromResult<IFile>(File.Exists(path) ? new DiskFile(path) : null);
        }

        public Task<IFolder> GetFolderFromPathAsync(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            return Task.FromResult<IFolder>(Directory.Exists(path) ? new DiskFolder(path, false) : null);
        }
    }

    internal static class UniqueNames
    {
        /// <summary>"name.ext", then "name (2).ext", "name (3).ext", ... the first one free in the folder.</summary>
        internal static string Make(string folder, string desiredName)
        {
            var stem = IOPath.GetFileNameWithoutExtension(desiredName);
            var extension = IOPath.GetExtension(desiredName);
            var name = desiredName;
            for (var n = 2; File.Exists(IOPath.Combine(folder, name)) || Directory.Exists(IOPath.Combine(folder, name)); n++)
            {
                name = $"{stem} ({n}){extension}";
            }
            return name;
        }
    }

    internal sealed class DiskFolder : IFolder
    {
        private readonly bool _isRoot;

        internal DiskFolder(string path, bool isRoot)
        {
            Path = path;
            Name = IOPath.GetFileName(path.TrimEnd(IOPath.DirectorySeparatorChar, IOPath.AltDirectorySeparatorChar));
            _isRoot = isRoot;
        }

        public string Name { get; }

        public string Path { get; }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            EnsureExists();
            var name = desiredName;
            var path = IOPath.Combine(Path, name);
            if (File.Exists(path))
            {
                switch (option)
                {
                    case CreationCollisionOption.OpenIfExists:
                        return Task.FromResult<IFile>(new DiskFile(path));
                    case CreationCollisionOption.FailIfExists:
                        throw new IOException("File already exists: " + path);
                    case CreationCollisionOption.GenerateUniqueName:
                        name = UniqueNames.Make(Path, desiredName);
                        path = IOPath.Combine(Path, name);
                        break;
                }
            }
            // ReplaceExisting and a new name both leave an empty file.
            using (File.Create(path))
            {
            }
            return Task.FromResult<IFile>(new DiskFile(path));
        }

        public Task<IFile> GetFileAsync(string name)
        {
            EnsureExists();
            var path = IOPath.Combine(Path, name);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File does not exist: " + path, path);
            }
            return Task.FromResult<IFile>(new DiskFile(path));
        }

        public Task<IList<IFile>> GetFilesAsync()
        {
            EnsureExists();
            // Sorted ordinally here; real PCLStorage lists files in the order Directory.GetFiles
            // returns, which is not guaranteed.
            IList<IFile> files = Directory.GetFiles(Path).OrderBy(p => p, StringComparer.Ordinal).Select(p => (IFile)new DiskFile(p)).ToList();
            return Task.FromResult(files);
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            EnsureExists();
            var name = desiredName;
            var path = IOPath.Combine(Path, name);
            if (Directory.Exists(path))
            {
                switch (option)
                {
                    case CreationCollisionOption.OpenIfExists:
                        return Task.FromResult<IFolder>(new DiskFolder(path, false));
                    case CreationCollisionOption.FailIfExists:
                        throw new IOException("Folder already exists: " + path);
                    case CreationCollisionOption.ReplaceExisting:
                        Directory.Delete(path, true);
                        break;
                    case CreationCollisionOption.GenerateUniqueName:
                        name = UniqueNames.Make(Path, desiredName);
                        path = IOPath.Combine(Path, name);
                        break;
                }
            }
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new DiskFolder(path, false));
        }

        public Task<IFolder> GetFolderAsync(string name)
        {
            EnsureExists();
            var path = IOPath.Combine(Path, name);
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException("Folder does not exist: " + path);
            }
            return Task.FromResult<IFolder>(new DiskFolder(path, false));
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            var path = IOPath.Combine(Path, name);
            var result = File.Exists(path) ? ExistenceCheckResult.FileExists
                : Directory.Exists(path) ? ExistenceCheckResult.FolderExists
                : ExistenceCheckResult.NotFound;
            return Task.FromResult(result);
        }

        public Task DeleteAsync()
        {
            EnsureExists();
            if (_isRoot)
            {
                throw new IOException("The root folder can't be deleted: " + Path);
            }
            Directory.Delete(Path, true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Throws System.IO.DirectoryNotFoundException. Real PCLStorage throws its own
        /// PCLStorage.Exceptions type of that name, so a handler for that type won't catch this.
        /// </summary>
        private void EnsureExists()
        {
            if (!Directory.Exists(Path))
            {
                throw new DirectoryNotFoundException("Folder does not exist: " + Path);
            }
        }
    }

    internal sealed class DiskFile : IFile
    {
        internal DiskFile(string path)
        {
            Path = path;
        }

        public string Name => IOPath.GetFileName(Path);

        public string Path { get; private set; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            // Like the device's file system, no lock is taken; ReadAndWrite opens without truncating.
            var access = fileAccess == FileAccess.Read ? System.IO.FileAccess.Read : System.IO.FileAccess.ReadWrite;
            Stream stream = new FileStream(Path, FileMode.Open, access, FileShare.ReadWrite | FileShare.Delete);
            return Task.FromResult(stream);
        }

        public Task DeleteAsync()
        {
            if (!File.Exists(Path))
            {
                throw new FileNotFoundException("File does not exist: " + Path, Path);
            }
            File.Delete(Path);
            return Task.CompletedTask;
        }

        public Task RenameAsync(string newName, NameCollisionOption collisionOption = NameCollisionOption.FailIfExists)
        {
            if (string.IsNullOrEmpty(newName) || newName.IndexOfAny(new[] { '/', '\\' }) >= 0)
            {
                throw new ArgumentException("Not a file name: " + newName, nameof(newName));
            }
            return MoveAsync(IOPath.Combine(IOPath.GetDirectoryName(Path), newName), collisionOption);
        }

        public Task MoveAsync(string newPath, NameCollisionOption collisionOption = NameCollisionOption.ReplaceExisting)
        {
            if (string.IsNullOrEmpty(newPath))
            {
                throw new ArgumentNullException(nameof(newPath));
            }
            if (!File.Exists(Path))
            {
                throw new FileNotFoundException("File does not exist: " + Path, Path);
            }
            var target = IOPath.GetFullPath(newPath);
            if (string.Equals(target, IOPath.GetFullPath(Path), StringComparison.Ordinal))
            {
                return Task.CompletedTask;
            }
            if (File.Exists(target) || Directory.Exists(target))
            {
                switch (collisionOption)
                {
                    case NameCollisionOption.FailIfExists:
                        throw new IOException("File already exists: " + target);
                    case NameCollisionOption.GenerateUniqueName:
                        var folder = IOPath.GetDirectoryName(target);
                        target = IOPath.Combine(folder, UniqueNames.Make(folder, IOPath.GetFileName(target)));
                        break;
                }
            }
            File.Move(Path, target, collisionOption == NameCollisionOption.ReplaceExisting);
            Path = target;
            return Task.CompletedTask;
        }
    }
}
