using System;
using System.Net;
using System.Reflection;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using RALRITIA.Common.Infrastructure;

namespace Setup.Tests
{
    /// <summary>
    /// Reaches the form's private fields and methods the way the program's own handlers do.
    /// </summary>
    internal static class FormReflection
    {
        internal static FieldInfo FindField(object target, string name) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        internal static T Field<T>(object target, string name) => (T)FindField(target, name).GetValue(target);

        internal static void SetField(object target, string name, object value) => FindField(target, name).SetValue(target, value);

        internal static object Call(object target, string name, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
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
            url = string.Format("http://127.0.0.1:{0}", new Random().Next(20000, 40000));
            listener.Prefixes.Add(url + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        var body = Encoding.UTF8.GetBytes(answer(context.Request.Url.AbsolutePath));
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
