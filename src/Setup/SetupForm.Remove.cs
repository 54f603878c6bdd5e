/*
 * Uninstalls the instances of one installed version that the user picked on the form, then deletes
 * their files. For each instance it follows the version's manifest, and for each part it may drop
 * the SQL database, remove the IIS applications and virtual directories, and delete the listed
 * registry keys. After that it deletes the instance's own registry key and, unless told not to,
 * its Sites folder. Form controls are only touched inside ThreadUpdate lambdas. Progress and
 * errors go into one shared StringBuilder that is copied into tbxRemovingError after each step.
 */
using RALRITIA.InstallerApi.Domain;
using RALRITIA.Setup.Domain;
using RALRITIA.Setup.Installer.Domain;
using RALRITIA.Setup.Installer.Web;
using Microsoft.Win32;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace RALRITIA.Setup
{
	public partial class SetupForm : Form
	{



		#region remove
		/// <summary>
		/// Runs every step in order for each instance and catches errors per instance, so one
		/// failing instance is logged and the loop moves on to the next.
		/// </summary>
		void RunRemoveProcess()
		{
			var is64bits = SysIs64Bit;

			// These three locals start with defaults and are filled by the first ThreadUpdate
			// lambda; everything after it dereferences removeInfo.
			Domain.UpdateInfo removeInfo = null;
			bool keepDb = false;
			bool keepFiles = false;

			// Need onliners ThreadUpdate, because if we remove sites under the users
			// feet on the current thread (and invoke), it will break the frontend. Everything works
			// on the invoked thread, which is why the UI thread needs to do the non-CPU-heavy stuff.
			ThreadUpdate(() =>
			{
				// Need to get the selected versions back on the UI thread.
				removeInfo = ddlRemoveInstallation.SelectedItem as Domain.UpdateInfo;
				keepDb = cbxRemKeepDb.Checked;
				keepFiles = cbxRemKeepFiles.Checked;
				return 0;
			});

			var errorLog = new StringBuilder();
			// Only arguments 1, 4 and 5 (application name, start time, user) are used by this
			// format string.
			errorLog.AppendFormat("Starting removal of {1} installations\r\nStart time:  {4}\r\nInitated by: {5}\r\n---------------------------------------------------------------------\r\n\r\n",
				inRepairMode ? "repair" : "update",
				selectedApplication.Name, removeInfo.Version, selectedApplication.LatestVersion.Version,
				DateTime.Now.ToString("g"), Environment.UserName);

			// remove previous versions.
			var instanceCount = 1;
			// Read which components have been registered in the system registry
			var currentSiteName = "Unknown";
			// The site list is read once before the loop and looked up by ID for each web part.
			var iisSites = iisManager.GetWebSites();
			foreach (var instance in removeInfo.Instances)
			{
				if (excludedInstances.Contains(instance)) continue;

				try
				{
					// Check registry settings
					var regPath = string.Format("Software\\{0}\\{1}\\{2}\\", selectedGroup.Name, selectedApplication.Name, instance);
					var regPathParent = string.Format("Software\\{0}\\{1}\\", selectedGroup.Name, selectedApplication.Name);
					// An instance with no registry key is skipped without a log line, yet it still
					// counts in the total shown at each "Removing" line.
					var regKey = Registry.LocalMachine.OpenSubKey(regPath, true);
					if (regKey == null)
					{
						continue;
					}

					try
					{
						// currentSiteName is kept across iterations, so the catch at the bottom
						// reports the last name that was read.
						currentSiteName = regKey.GetValue("Site0", "Unknown") as string;
					}
					catch
					{
					}
					regKey.Close();

					var installPathFinal = removeInfo.InstallPath + @"\Sites\" + instance;

					ThreadUpdate(() =>
					{
						try
						{
							// The total leaves out excluded instances: 5 instances with 1 excluded
							// gives "(1/4)", "(2/4)" and so on. instanceCount is incremented
							// inside the lambda.
							errorLog.AppendFormat("{3}: {0} ({1}/{2})\r\n", currentSiteName, instanceCount++, removeInfo.Instances.Count - excludedInstances.Count, "Removing");
							tbxRemovingError.Text = errorLog.ToString();
						}
						catch
						{
						}

						return 0;
					});

					// The manifest is looked up again for every instance, and its parts are
					// handled in manifest order.
					foreach (var part in remManifest.GetManifest( removeInfo.VersionID).Parts)
					{
						string fullPath = string.Format("{0}\\{1}\\", regPath, part.RegPath);
						using (var subKey = Registry.LocalMachine.OpenSubKey(fullPath, true))
						{
							// A missing part key skips that part's database, IIS and registry
							// cleanup, including the DeleteSubKeyTree of fullPath below.
							if(subKey == null) continue;

							#region DB
							// Drop database
							if (!keepDb && part.HasDb)
							{
								string cnString = "";
								// cnString holds the decrypted string, using the instance name, so
								// the DROP runs on that same connection. dbHost, dbCatalog, dbUser
								// and dbPassword are not locals and are overwritten for each part.
								if (NBConnectionStringHelper.Split(cnString = NBConnectionStringHelper.Decrypt((subKey.GetValue("ConnectionString") as string), instance), out dbHost, out dbCatalog, out dbUser, out dbPassword, out bool _))	// everything should be installed as internal security (it uses portal database)
								{
									if (!string.IsNullOrEmpty(dbCatalog))
									{
										{
											ThreadUpdate(() =>
											{
												errorLog.AppendLine("Dropping database " + dbCatalog + "...");
												tbxRemovingError.Text = errorLog.ToString();
												return 0;
											});
											try
											{
												// Doubling "]" keeps a catalog name such as a]b
												// valid inside brackets, where it becomes [a]]b].
												var quotedCatalog = dbCatalog.Replace("]", "]]");
												// Single-user mode with rollback immediate ends
												// other sessions so that DROP DATABASE can succeed.
												dbManager.RunSQLScript(cnString,
													"USE master\r\nALTER DATABASE [" + quotedCatalog + "] set single_user with rollback immediate" + "\r\nDROP DATABASE [" + quotedCatalog + "]",
													errorLog);
											}
											catch (Exception err)
											{
												// A failed drop is only logged, and IIS and registry
												// cleanup go on for the part.
												ThreadUpdate(() =>
												{
													errorLog.AppendLine("Failed " + err.Message);
													tbxRemovingError.Text = errorLog.ToString();
													return 0;
												});
											}
										}
									}
								}
							}

							#endregion

							#region IIS removal
							if (part.IsWebApplication)
							{
								ThreadUpdate(() =>
								{
									errorLog.AppendLine("Cleaning up IIS...");
									tbxRemovingError.Text = errorLog.ToString();
									return 0;
								});
								string strIisApplication = subKey.GetValue("IISApplication", "") as string;
								// The trailing slash is removed so that "/app/" and "api" join as
								// "/app/api".
								strIisApplication = strIisApplication.TrimEnd('/');
								long iisSiteId;
								// required for everything to work. Remove site even if everything else fails
								long.TryParse(Convert.ToString(subKey.GetValue("SiteID", "-1")), out iisSiteId);
								// SingleOrDefault throws if two sites share the ID, and that error
								// goes to the per-instance catch.
								var iisSite = iisSites.SingleOrDefault(a => a.ID == iisSiteId);
								if (iisSite == null)	// the site is gone already: nothing of it is left to clean up
								{
									// This line reaches the text box only at the next ThreadUpdate
									// refresh.
									errorLog.AppendFormat("IIS site {0} was not found, its applications were not removed\r\n", iisSiteId);
								}
								else
								{
									foreach (var vDir in part.VirtualDirectories)
									{
										if (vDir.IsApplication)
										{
											// An empty application path gives "/api" rather than
											// "//api", because "//" is collapsed to "/".
											var vPath = string.Format("{0}/{1}", strIisApplication, vDir.VirtualDirectory).Replace("//", "/");
											iisManager.RemoveApplication( iisSite, vPath);
										}
										else
										{
											iisManager.RemoveVPath( iisSite, strIisApplication, vDir.VirtualDirectory);
										}
									}
									try
									{
										iisManager.RemoveApplication( iisSite, strIisApplication);
									}
									catch (Exception ex)
									{
										errorLog.AppendFormat("Could not remove IIS Application: {2}\r\n   Site: {0}\r\n   AppPath: {1}\r\n", iisSite.Name, strIisApplication, ex.Message);
										ThreadUpdate(() =>
										{
											tbxRemovingError.Text = errorLog.ToString();
											return 0;
										});
									}
								}

							}
							#endregion
						}


						#region Registry cleanup
						// just delete all... our update should be all that there is.
						if (part.RegistryUpdates != null && part.RegistryUpdates.Length > 0)
						{
							foreach (var regupdate in part.RegistryUpdates)
							{
								var key = regupdate.Key;
								// On a 64-bit system, HKEY_LOCAL_MACHINE\SOFTWARE\X becomes
								// HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\X, matching
								// case-insensitively.
								if (regupdate.Is32BitKey && is64bits)
									key = Regex.Replace(key, @"\\SOFTWARE\\", @"\SOFTWARE\Wow6432Node\", RegexOptions.IgnoreCase);


								key = ProcessValue(key, instance, removeInfo.InstallPath, removeInfo.InstallDataPath, part.DataPaths, false, null);
								// current user, local machine.
								if (key.ToUpper().StartsWith("HKEY_LOCAL_MACHINE"))
								{
									// 19 skips "HKEY_LOCAL_MACHINE" (18 characters) plus the
									// backslash. Keys under any other hive are ignored.
									Registry.LocalMachine.DeleteSubKeyTree(key.Substring(19));
								}
								else if (key.ToUpper().StartsWith("HKEY_CURRENT_USER"))
								{
									// 18 skips "HKEY_CURRENT_USER" (17 characters) plus the
									// backslash.
									Registry.CurrentUser.DeleteSubKeyTree(key.Substring(18));
								}
							}

						}

						// Runs after the using block has closed the handle to this same key.
						Registry.LocalMachine.DeleteSubKeyTree(fullPath);
					}
					#endregion
					// Deleting the instance key last removes what is left of it once its parts are
					// gone.
					Registry.LocalMachine.DeleteSubKeyTree(regPath);

					#region File deletion

					if (!keepFiles)
					{
						ThreadUpdate(() =>
						{
							errorLog.AppendLine("Removing files...");
							tbxRemovingError.Text = errorLog.ToString();
							return 0;
						});
						try
						{
							// Files are deleted only after the registry cleanup has finished.
							DeleteDirectory(installPathFinal, true);
						}
						catch (Exception ex)
						{
							errorLog.AppendLine("Could not remove directory: " + installPathFinal + ": " + ex.Message);
							ThreadUpdate(() =>
							{
								tbxRemovingError.Text = errorLog.ToString();
								return 0;
							});
						}

					}

					#endregion
					ThreadUpdate(() =>
					{
						tbxRemovingError.Text = errorLog.ToString();
						return 0;
					});
				}
				catch (Exception ex)
				{
					errorLog.AppendFormat("Failed to remove: {0}\n  ", currentSiteName);
					errorLog.AppendLine(ex.Message);
					errorLog.AppendLine(ex.ToString());
					errorLog.AppendLine();
					ThreadUpdate(() =>
					{
						tbxRemovingError.Text = errorLog.ToString();
						return 0;
					});
				}

			}
			ThreadUpdate(() =>
			{
				label26.Text = "Done.";
				tbxRemovingError.Text = errorLog.ToString();
				btnNext.Enabled = true;
				tabOrder.Add(8);

				return 0;
			});

		}

		/// <summary>
		/// Depth-first: subfolders are emptied and deleted before this folder's files, so that
		/// Directory.Delete on the way back up finds an empty folder.
		/// </summary>
		public void DeleteDirectory(string path, bool recursive)
		{

			// Delete all files and sub-folders?
			if (recursive)
			{
				var subfolders = Directory.GetDirectories(path);
				foreach (string s in subfolders)
				{
					DeleteDirectory(s, recursive);
				}
			}

			// Get all of the files 
			string[] fileNames = Directory.GetFiles(path);

			foreach (string fileName in fileNames)
			{
				// Remove readonly flag
				try
				{
					FileAttributes attributes = File.GetAttributes(fileName);
					if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					{
						// XOR clears the ReadOnly bit, and it runs only when that bit is set.
						File.SetAttributes(fileName, attributes ^ FileAttributes.ReadOnly);
					}
					// An IOException on one file is ignored. The file then stays, Directory.Delete
					// throws, and the caller logs "Could not remove directory".
					File.Delete(fileName);
				}
				catch (IOException)
				{
				}
			}

			Directory.Delete(path);
		}
		#endregion
	}
}
