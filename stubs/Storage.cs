// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage, which MonoGame does not serve. A small
// working replacement: there is one device, the selector completes at once, and each container keeps
// its files in a folder of its name under the user's data folder (XnaStorage/<container>).
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private sealed class Done : IAsyncResult
        {
            private readonly ManualResetEvent handle = new ManualResetEvent(true);
            public object AsyncState { get; set; }
            public object Result;
            public WaitHandle AsyncWaitHandle { get { return handle; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }

        private static IAsyncResult Complete(object result, AsyncCallback callback, object state)
        {
            Done done = new Done { AsyncState = state, Result = result };
            if (callback != null)
                callback(done);
            return done;
        }

        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return Complete(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((Done)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.Create), "XnaStorage", displayName);
            Directory.CreateDirectory(root);
            return Complete(new StorageContainer(root), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((Done)result).Result;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string folder;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(folder, file));
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(Path.Combine(folder, file), mode);
        }

        /// <summary>
        /// Dispose does nothing in this stub, so the container can still be used after it and each
        /// stream from OpenFile must be closed on its own, unlike XNA, where disposing closes the
        /// container.
        /// </summary>
        public void Dispose() { }
    }
}
