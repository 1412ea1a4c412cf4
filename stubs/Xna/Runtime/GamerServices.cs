// Stand-in for the XNA Framework 3.1: gamer services (nobody signed in, trial mode) and storage in a local folder.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The system guide. The game is unpaid unless a test says otherwise; the marketplace sells nothing.
    /// </summary>
    public static class Guide
    {
        static Guide() { SimulateTrialMode = true; }

        public static bool SimulateTrialMode { get; set; }
        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        public static void ShowMarketplace(PlayerIndex player) { }

        /// <summary>
        /// Chooses the only storage device at once.
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            IAsyncResult result = new CompletedResult(state);
            if (callback != null)
                callback(result);
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result) { return new StorageDevice(); }

        class CompletedResult : IAsyncResult
        {
            public CompletedResult(object state) { AsyncState = state; }

            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; internal set; }
    }

    /// <summary>
    /// A signed-in gamer; in the stand-in there never is one.
    /// </summary>
    public class SignedInGamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        SignedInGamer() { }

        public string Gamertag { get; private set; }
        public GamerPrivileges Privileges { get; private set; }

        public static SignedInGamerCollection SignedInGamers { get { return signedInGamers; } }
    }

    public class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection() : base(new List<SignedInGamer>()) { }

        /// <summary>Nobody is signed in on any pad.</summary>
        public SignedInGamer this[PlayerIndex index] { get { return null; } }
    }
}

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        internal StorageDevice() { }

        public StorageContainer OpenContainer(string titleName) { return new StorageContainer(titleName); }
    }

    /// <summary>
    /// A title's folder: &lt;XNA_STORAGE_ROOT or LocalApplicationData/XnaStorage&gt;/&lt;title&gt;, made when opened.
    /// </summary>
    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string titleName)
        {
            string root = Environment.GetEnvironmentVariable("XNA_STORAGE_ROOT");
            if (string.IsNullOrEmpty(root))
                root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "XnaStorage");
            Path = System.IO.Path.Combine(root, titleName);
            Directory.CreateDirectory(Path);
        }

        public string Path { get; private set; }

        public void Dispose() { }
    }
}
