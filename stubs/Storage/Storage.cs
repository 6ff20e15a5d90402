// Stand-in for XNA's Microsoft.Xna.Framework.Storage, which MonoGame does not have: the one storage device is
// the user's local application data folder, and a container is a folder "Vellavex-Storage/<container name>" in it.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        #region Properties

        public bool IsConnected
        {
            // Always true here; in XNA it becomes false once the chosen device is removed.
            get { return true; }
        }

        #endregion

        #region Methods

        /// <summary>Chooses the device for a player; there is only one, so the choice completes at once.</summary>
        public static IAsyncResult BeginShowSelector(PlayerIndex p_playerIndex, AsyncCallback p_callback, object p_state)
        {
            // The callback runs before this method returns, and p_state is dropped, so the
            // result's AsyncState is null; in XNA a selector is shown and the call completes
            // later.
            return Complete(new StorageDevice(), p_callback);
        }

        public static StorageDevice EndShowSelector(IAsyncResult p_result)
        {
            return ((Task<StorageDevice>)p_result).Result;
        }

        public IAsyncResult BeginOpenContainer(string p_displayName, AsyncCallback p_callback, object p_state)
        {
            string t_path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Vellavex-Storage", p_displayName);
            Directory.CreateDirectory(t_path);
            return Complete(new StorageContainer(t_path), p_callback);
        }

        public StorageContainer EndOpenContainer(IAsyncResult p_result)
        {
            return ((Task<StorageContainer>)p_result).Result;
        }

        private static IAsyncResult Complete<T>(T p_result, AsyncCallback p_callback)
        {
            Task<T> t_task = Task.FromResult(p_result);
            if (p_callback != null)
                p_callback(t_task);
            return t_task;
        }

        #endregion
    }

    public sealed class StorageContainer : IDisposable
    {
        #region Fields

        private string m_s_path;

        #endregion

        #region Methods

        internal StorageContainer(string p_path)
        {
            m_s_path = p_path;
        }

        public bool FileExists(string p_file)
        {
            return File.Exists(Path.Combine(m_s_path, p_file));
        }

        public Stream OpenFile(string p_file, FileMode p_mode)
        {
            return File.Open(Path.Combine(m_s_path, p_file), p_mode);
        }

        public Stream CreateFile(string p_file)
        {
            return File.Create(Path.Combine(m_s_path, p_file));
        }

        public void DeleteFile(string p_file)
        {
            File.Delete(Path.Combine(m_s_path, p_file));
        }

        public void Dispose()
        {
        }

        #endregion
    }
}
