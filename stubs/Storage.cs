// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage (the console's save-device selector and
// containers), which MonoGame does not have. A real save device on a folder on disk: the folder
// named by the environment variable SAVE_DATA_DIR, else a per-user data folder; each container is
// a subfolder named by the container name.
using System;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private readonly string root;

        private StorageDevice(string root) { this.root = root; }

        private static string defaultRoot()
        {
            string folder = Environment.GetEnvironmentVariable("SAVE_DATA_DIR");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "SaveData");
            return folder;
        }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return StubAsyncResult.Start(callback, state, () => new StorageDevice(defaultRoot()));
        }

        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return BeginShowSelector(callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result) => StubAsyncResult.End<StorageDevice>(result);

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return StubAsyncResult.Start(callback, state, () => new StorageContainer(Path.Combine(root, displayName)));
        }

        public StorageContainer EndOpenContainer(IAsyncResult result) => StubAsyncResult.End<StorageContainer>(result);
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string folder;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
        }

        public bool FileExists(string file) => File.Exists(Path.Combine(folder, file));
        public Stream OpenFile(string file, FileMode fileMode) => File.Open(Path.Combine(folder, file), fileMode);
        public Stream OpenFile(string file, FileMode fileMode, FileAccess fileAccess) => File.Open(Path.Combine(folder, file), fileMode, fileAccess);
        public void DeleteFile(string file) => File.Delete(Path.Combine(folder, file));
        public void Dispose() { }
    }
}
