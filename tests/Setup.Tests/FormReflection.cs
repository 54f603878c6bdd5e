using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using RALRITIA.Common.Infrastructure;

namespace Setup.Tests
{
    /// <summary>
    /// Reaches the form's private fields and methods the way the program's own handlers do.
    /// </summary>
    internal static class FormReflection
    {
        /// <summary>
        /// Searches only the runtime type's own instance fields, so private fields declared on a
        /// base class are not found. An unknown name gives null, and Field and SetField then throw
        /// NullReferenceException.
        /// </summary>
        internal static FieldInfo FindField(object target, string name) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        internal static T Field<T>(object target, string name) => (T)FindField(target, name).GetValue(target);

        internal static void SetField(object target, string name, object value) => FindField(target, name).SetValue(target, value);

        /// <summary>
        /// Finds non-public instance methods only. A public method is not found, and an overloaded
        /// name throws AmbiguousMatchException.
        /// </summary>
        internal static object Call(object target, string name, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                // Unwrapped so that Assert.Throws and test failures see the handler's own
                // exception rather than the reflection wrapper.
                throw ex.InnerException;
            }
        }
    }

    /// <summary>
    /// Writes HKLM values for a test, and gives them back afterwards.
    /// </summary>
    internal static class TestRegistry
    {
        /// <summary>
        /// Sets the value, or deletes it when <paramref name="value"/> is null, under the key spelled with and without
        /// its trailing backslash: Mono caches a key's values per spelling, and Registry.GetValue opens it without
        /// </summary>
        internal static void Put(string key, string name, object value)
        {
            // Both spellings get the same value, so a later read sees it whichever spelling opens
            // the key.
            foreach (var spelling in new[] { key.TrimEnd('\\'), key.TrimEnd('\\') + @"\" })
                using (var k = Registry.LocalMachine.CreateSubKey(spelling))
                {
                    // With false, deleting an absent value is no error, so restoring "nothing was
                    // there" works.
                    if (value == null) k.DeleteValue(name, false);
                    else k.SetValue(name, value);
                }
        }

        /// <summary>Puts the value and adds to <paramref name="restore"/> what puts the old one back</summary>
        internal static void SetRegistry(List<Action> restore, string key, string name, object value)
        {
            // Registry.GetValue needs the full HKEY_LOCAL_MACHINE path. A missing key or value
            // gives null, which Put turns back into a delete.
            var old = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + key, name, null);
            // Old is read before Put, so the restore writes back the value from before the test.
            restore.Add(() => Put(key, name, old));
            Put(key, name, value);
        }
    }

    /// <summary>
    /// The engine's caller hands in its directory security; the tests grant nothing (Mono has no directory ACLs).
    /// </summary>
    internal class NoDirectoryIO : INBInstallerEngineIO
    {
        public void AddDirectorySecurity(string path, string account, FileSystemRights rights, AccessControlType type) { }
    }

    /// <summary>
    /// A back-end on a free 127.0.0.1 port answering every call with the body <paramref name="answer"/> gives for its path.
    /// </summary>
    internal static class LocalBackEnd
    {
        internal static HttpListener Start(Func<string, string> answer, out string url)
        {
            var listener = new HttpListener();
            // FreePort only picks the number; the listener claims the port on Start.
            url = string.Format("http://127.0.0.1:{0}", FreePort());
            // HttpListener prefixes must end with a slash.
            listener.Prefixes.Add(url + "/");
            listener.Start();
            // The thread runs in the background, so a listener that is never stopped does not keep
            // the test process alive.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // Blocks until a request arrives. Once the listener is stopped or closed
                        // this throws, and the catch ends the loop.
                        var context = listener.GetContext();
                        // Only the path reaches answer; the query string and HTTP method do not
                        // change the body.
                        var body = Encoding.UTF8.GetBytes(answer(context.Request.Url.AbsolutePath));
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        /// <summary>
        /// Binding port 0 lets the OS choose an unused loopback port, which is released again
        /// before returning.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
