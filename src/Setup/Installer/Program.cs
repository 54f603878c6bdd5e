/*
 * Runs the installer and first makes sure it has administrator rights: a process without them
 * starts itself again with the "runas" verb and leaves it at that. An elevated process checks for
 * a newer installer before showing SetupForm. The update check reads a package description from
 * VERSION_URL, asks the user, downloads INSTALL_URL over the running executable and starts the new
 * copy. The new copy is only started if its Authenticode publisher matches the old one. Any
 * exception that reaches Main is shown in a message box.
 */
using RALRITIA.Common.Domain;
using RALRITIA.Setup.Domain;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Windows.Forms;

namespace RALRITIA.Setup
{
    static class Program
    {
        const string VERSION_URL = "https://downloads.example/packages/installer/package.json";
        const string INSTALL_URL = "https://downloads.example/packages/installer/Setup.exe";
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                CheckAndElevate();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString(), "Artisan Install Error");
            }
        }

        static bool CheckForUpdate()
        {
            string exeDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Only the existence of offline.dat next to the executable matters; its content is
            // never read, and its presence turns the update check off.
            string offlinePath = exeDirectory + "\\offline.dat";

            if (File.Exists(offlinePath))
                return false;

            using (HttpClient http = new HttpClient())
            {
                // The 5-second timeout covers both requests. A timeout surfaces as an exception
                // from .Result, which CheckAndElevate catches and ignores.
                http.Timeout = TimeSpan.FromSeconds(5);
                HttpResponseMessage response = http.GetAsync(VERSION_URL).Result;
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    return false;
                PackageInfo package = JsonConvert.DeserializeObject<PackageInfo> (response.Content.ReadAsStringAsync().Result);
                // IsNewer decides whether the downloaded package description is an update; a
                // non-200 status earlier also means "no update".
                if (!package.IsNewer())
                    return false;
                DialogResult choice = MessageBox.Show("An updated version is available, do you want to download and install it", "Artisan Installer Update", MessageBoxButtons.YesNo);
                if (choice != DialogResult.Yes)
                    return false;
                // Download
                response = http.GetAsync(INSTALL_URL).Result;
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    MessageBox.Show("Could not download the new version.", "Artisan Installer Update Failed", MessageBoxButtons.OK);
                    return false;
                }
                using (Stream stream = response.Content.ReadAsStreamAsync().Result)
                {
                    Process ownerProcess = Process.GetCurrentProcess();
                    string assemblyPath = ownerProcess.MainModule.FileName;
                    string assemblyBackupPath = assemblyPath + ".bak";
                    if (File.Exists(assemblyBackupPath))
                        File.Delete(assemblyBackupPath);
                    // The running executable is renamed rather than overwritten, so the new file
                    // can take its exact path and the old one stays as ".bak" for the signature
                    // comparison and for restoring.
                    File.Move(assemblyPath, assemblyBackupPath);
                    try
                    {
                        // Install
                        using (FileStream fs = new FileStream(assemblyPath, FileMode.OpenOrCreate, FileAccess.Write))
                        {
                            // OpenOrCreate does not truncate, so the length is reset to zero
                            // before the download is written.
                            fs.SetLength(0);
                            stream.CopyTo(fs);
                            fs.Flush();
                            // Both streams are closed before the signature check and
                            // Process.Start, so the new file is fully on disk and not held open.
                            stream.Close();
                            fs.Close();
                            // The downloaded file must carry the same publisher as the backup of
                            // the running version; a mismatch throws into the catch below.
                            if (!AuthenticodeSignature.IsSignedByPublisherOf(assemblyPath, assemblyBackupPath))
                                throw new InvalidDataException("The downloaded version is not signed by the publisher of this installer.");
                            Process.Start(assemblyPath);
                            ownerProcess.CloseMainWindow();
                            ownerProcess.Close();
                            ownerProcess.Dispose();
                            // True tells CheckAndElevate to return without showing the form, so
                            // this instance ends once the new one has been started.
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // put the running version back, so that it is there for the next start
                        File.Delete(assemblyPath);
                        File.Move(assemblyBackupPath, assemblyPath);
                        MessageBox.Show("Could not install the new version: " + ex.Message, "Artisan Installer Update Failed", MessageBoxButtons.OK);
                        return false;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Only an elevated process gets to the update check and the setup form.
        /// </summary>
        static void CheckAndElevate()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            if (principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                try
                {
                    if (CheckForUpdate())
                        return;
                }
                catch { }
                // Reached when no update was installed, including when the update check threw,
                // because the catch above swallows every error.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new SetupForm());

            }
            else
            {
                ProcessStartInfo proc = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location);
                // "runas" makes Windows ask for elevation. If the user declines, Process.Start
                // throws and Main shows that exception.
                proc.Verb = "runas";
                Process.Start(proc);
            }
        }
    }
}
