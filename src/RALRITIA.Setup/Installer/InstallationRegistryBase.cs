/*
 * Wraps a registry key under HKEY_LOCAL_MACHINE, addressed by a path, and gives every instance
 * open on the same key at once one shared RegistryKey handle, kept in two static dictionaries
 * guarded by a lock on sharedKeys. The constructor opens the key without creating it, Ensure
 * creates it when it is missing, and Dispose gives up this instance's use, closing the handle only
 * when the last user lets go. Rename copies the key's values and subkeys to a sibling key, drops
 * the shared entry, deletes the old tree and reopens the key under the new path.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace RALRITIA.Setup.Installer
{
    public abstract class InstallationRegistryBase : IDisposable
    {
        // One handle per key, shared by the registry objects open on it at the same time
        // (Mono's registry invalidates every handle of a key when one of them is closed).
        private static readonly Dictionary<string, RegistryKey> sharedKeys = new Dictionary<string, RegistryKey>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Counts the instances holding the handle stored in sharedKeys under the same name; both
        /// dictionaries are added to and removed from together, under the lock on sharedKeys.
        /// </summary>
        private static readonly Dictionary<string, int> sharedKeyUsers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public RegistryKey Key { get; private set; }

        public bool Exists => Key != null;

        public string Path { get; private set; }

        /// <summary>
        /// The last segment of Path with trailing backslashes ignored, e.g. "SOFTWARE\A\B\" gives
        /// "B".
        /// </summary>
        protected string Name
        {
            get
            {
                string path = Path.TrimEnd('\\');
                return path.Substring(path.LastIndexOf('\\') + 1);
            }
        }

        protected InstallationRegistryBase(string registryPath)
        {
            Path = registryPath;
            // Without create, a missing key leaves Key null, so Exists stays false until Ensure is
            // called.
            Key = Open(registryPath, false);
        }

        public void Ensure()
        {
            if (Key == null)
                Key = Open(Path, true);
        }

        protected void Rename(string newName)
        {
            string parent = Path.TrimEnd('\\');
            // Keeps the parent with its trailing backslash: "SOFTWARE\A\Old\" gives "SOFTWARE\A\",
            // and the new path becomes "SOFTWARE\A\New\".
            parent = parent.Substring(0, parent.LastIndexOf('\\') + 1);
            string newPath = parent + newName + "\\";

            using (RegistryKey target = Registry.LocalMachine.CreateSubKey(KeyName(newPath)))
            {
                Copy(Key, target);
            }

            // the key goes: no registry object may get its handle any more
            lock (sharedKeys)
            {
                sharedKeys.Remove(KeyName(Path));
                sharedKeyUsers.Remove(KeyName(Path));
            }
            Key.Close();
            Key = null;
            Registry.LocalMachine.DeleteSubKeyTree(KeyName(Path));

            Path = newPath;
            // The renamed key is opened as a new shared entry, with this instance as its first
            // user.
            Key = Open(newPath, false);
        }

        public void Dispose()
        {
            Release();
        }

        private static RegistryKey Open(string path, bool create)
        {
            string name = KeyName(path);

            lock (sharedKeys)
            {
                // The first opener stores the handle with a count of 0; a missing key returns null
                // and registers nothing. Every successful call adds one user, so each must be
                // matched by one Release: two instances on one key give a count of 2.
                if (!sharedKeys.TryGetValue(name, out RegistryKey key))
                {
                    key = create ? Registry.LocalMachine.CreateSubKey(name) : Registry.LocalMachine.OpenSubKey(name, true);
                    if (key == null)
                        return null;

                    sharedKeys[name] = key;
                    sharedKeyUsers[name] = 0;
                }

                sharedKeyUsers[name]++;
                return key;
            }
        }

        private void Release()
        {
            if (Key == null)
                return;

            string name = KeyName(Path);

            lock (sharedKeys)
            {
                // The count drops only while the stored handle is this instance's own. Going from
                // 2 to 1 leaves the handle open; going from 1 to 0 removes the entry and closes
                // it.
                if (sharedKeys.TryGetValue(name, out RegistryKey shared) && shared == Key && --sharedKeyUsers[name] == 0)
                {
                    sharedKeys.Remove(name);
                    sharedKeyUsers.Remove(name);
                    Key.Close();
                }
            }

            // Cleared even when the handle stays open for others, so a second Dispose does
            // nothing.
            Key = null;
        }

        // The key as Windows resolves the path: doubled and trailing backslashes dropped.
        private static string KeyName(string path)
            => path.Replace("\\\\", "\\").TrimEnd('\\');

        /// <summary>
        /// Copies recursively; DoNotExpandEnvironmentNames and the copied value kind keep
        /// expandable strings unexpanded and of the same type.
        /// </summary>
        private static void Copy(RegistryKey source, RegistryKey target)
        {
            foreach (string name in source.GetValueNames())
                target.SetValue(name, source.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), source.GetValueKind(name));

            foreach (string name in source.GetSubKeyNames())
            {
                using (RegistryKey sourceChild = source.OpenSubKey(name))
                using (RegistryKey targetChild = target.CreateSubKey(name))
                {
                    Copy(sourceChild, targetChild);
                }
            }
        }
    }
}
