/*
 * Helpers used by SetupForm to install files, build XML nodes and render editable properties.
 * Logger gathers messages in memory and, on Flush, puts the whole text into the update or install
 * error box of the form. InstallationFileIO copies installer files and configured directories,
 * logs failures per file through form.logger and reports percentage progress through
 * form.SetInstallProgress. CreateNodeFromXPath turns one XPath step into an element with an
 * optional attribute, and GetUrl builds a site address. PropertyRenderer creates input controls,
 * grouped or not, and reads their values back by position on the UI thread.
 */
using RALRITIA.Common.Domain;
using RALRITIA.Common.Domain.IIS;
using RALRITIA.Setup;
using RALRITIA.Setup.Installer;
using RALRITIA.Setup.Installer.Domain;
using Newtonsoft.Json;
using RALRITIA.InstallerApi.Domain;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Xml;

namespace RALRITIA.Setup
{
    /// <summary>
    /// This is the main form for the NetBox / Artisan installation
    /// </summary>
    public partial class SetupForm : Form
    {
        /// <summary>
        /// Write only appends and returns the same logger for chaining. Flush replaces the text box
        /// content with the full log so far, so each flush shows all messages, not just new ones.
        /// </summary>
        public class Logger
        {
            private readonly SetupForm form;
            private readonly StringBuilder log = new StringBuilder();
            /// <summary>
            /// Returns the live builder held in log, so anything appended through it appears on the
            /// next Flush.
            /// </summary>
            public StringBuilder RawLog => log;
            public Logger(SetupForm form)
            {
                this.form = form;
            }
            public Logger Write(string message)
            {
                log.AppendLine(message);
                return this;
            }
            public Logger Flush()
            {
                form.ThreadUpdate(() =>
                {
                    // The target box is chosen at each flush from IsUpdating, so the same log can
                    // go to a different box after the form changes mode.
                    TextBox outputWindow = form.IsUpdating ? form.tbxUpdateError : form.tbxInstallError;
                    outputWindow.Text = log.ToString();   
                    return 0;
                });
                return this;
            }
        }

        /// <summary>
        /// Passed by ref so that CreateNodeFromXPath's removal of the predicate from
        /// nextNodeInXPath is seen by the caller.
        /// </summary>
        private struct XPathNodeState { public string nextNodeInXPath; public XmlDocument doc; }
        static XmlNode CreateNodeFromXPath(ref XPathNodeState state)
        {
            string attributeData = "";
            int attributeIndex = state.nextNodeInXPath.IndexOf('[');
            // A '[' at index 0 is not treated as a predicate, and the whole step is used as the
            // element name.
            if (attributeIndex > 0)
            {
                attributeData = state.nextNodeInXPath.Substring(attributeIndex).Trim(new char[] { '[', ']' });
                state.nextNodeInXPath = state.nextNodeInXPath.Substring(0, attributeIndex);
            }
            XmlElement node = state.doc.CreateElement(state.nextNodeInXPath);
            if (string.IsNullOrEmpty(attributeData)) return node;
            string[] attrParts = attributeData.Split('=');
            // A predicate whose value contains '=' splits into more than two parts, and one
            // without a leading '@' (such as "[1]") is not an attribute; both return the bare
            // element.
            if (attrParts.Length != 2) return node;
            if (!attrParts[0].StartsWith("@")) return node;
            node.SetAttribute(attrParts[0].Substring(1), attrParts[1].Trim(new char[] { '\'', '"' }));
            return node;
        }
    }

    public static class IISSiteExtensions
    {
        public static string GetUrl(this IISSite site, string appPath)
        {
            string host = site.Host;
            if (string.IsNullOrEmpty(host))
                host = "localhost";
            return string.Format("{0}://{1}", site.Protocol, string.Format("{0}//{1}//", host, appPath).Replace("//", "/"));
        }
    }

    public class InstallationFileIO
    {
        private readonly SetupForm form;
        public InstallationFileIO(SetupForm form)
        {
            this.form = form;
        }

        /// <summary>
        /// Relative paths are cut off at path.Length, so they keep a leading separator when path
        /// has none at its end. Zero files means the loop never divides by fileCount.
        /// </summary>
        public void CopyFiles(string path, InstallationDestination destination)
        {
            string[] filesInInstaller = Directory.GetFiles(path, "*", SearchOption.AllDirectories);
            int fileCounter = 0;
            int fileCount = filesInInstaller.Length;
            // Stored before the loop because path is reused below for each destination directory.
            int startOffset = path.Length;
            foreach(string absoluteFilePath in filesInInstaller)
            {
                string relativeFilePath = absoluteFilePath.Substring(startOffset);
                path = Path.GetDirectoryName((string)destination + relativeFilePath);
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                try
                {
                    File.Copy(absoluteFilePath, (string)destination + relativeFilePath, true);
                }
                catch (Exception e)
                {
                    form.logger.Write(e.Message);
                }
                // Integer percentage per file: with 3 files, progress goes 33, 66, 100.
                SetProgress(((++fileCounter) * 100) / fileCount);
            }
        }

        /// <summary>
        /// Each entry is resolved as "$installpath$\entry" using the part's DataPaths; directories
        /// that already exist are left alone.
        /// </summary>
        public void CreateDirectories(InstallationInformation installation, InstallPart part)
        {
            if (part.CreateDirectories == null)
                return;
            foreach (string directory in part.CreateDirectories)
            {
                string resolvedPath = form.ProcessValue(string.Format("$installpath$\\{0}", directory), installation, part.DataPaths);
                if (!Directory.Exists(resolvedPath))
                    Directory.CreateDirectory(resolvedPath);
            }
        }

        public void CopyDirectories(InstallationInformation installation, InstallPart part, FileIODirectoryCopyMode mode)
        {
            if (part.CopyDirectories == null)
                return;
            foreach (InstallCopy copy in part.CopyDirectories)
            {
                // BeforeInstall copies only entries marked CopyBeforeInstall and AfterInstall only
                // the others; a mode matching neither case copies every entry.
                switch(mode)
                {
                    case FileIODirectoryCopyMode.BeforeInstall:
                        if (!copy.CopyBeforeInstall)
                            continue;
                        break;
                    case FileIODirectoryCopyMode.AfterInstall:
                        if (copy.CopyBeforeInstall)
                            continue;
                        break;
                }
                // Progress restarts at 0 for each copy entry, so the bar runs from 0 to 100 once
                // per directory.
                SetProgress(0);
                string source = form.ProcessValue(copy.Source, installation, part.DataPaths);
                string destination = form.ProcessValue(copy.Destination, installation, part.DataPaths);
                string[] filesInSource = Directory.GetFiles(source, "*", SearchOption.AllDirectories);
                int startOffset = source.Length;
                int fileCounter = 0;
                int fileCount = filesInSource.Length;
                foreach(string absoluteFilePath in filesInSource)
                {
                    string destinationFile = destination + absoluteFilePath.Substring(startOffset);
                    string parentDirectory = Path.GetDirectoryName(destinationFile);
                    if (!Directory.Exists(parentDirectory))
                        Directory.CreateDirectory(parentDirectory);
                    try
                    {
                        switch(copy.Overwrite)
                        {
                            case InstallCopyOverwrite.All:
                                File.Copy(absoluteFilePath, destinationFile, true);
                                break;
                            case InstallCopyOverwrite.None:
                                File.Copy(absoluteFilePath, destinationFile, false);
                                break;
                            case InstallCopyOverwrite.OnlyIfNewer:
                                // The overwrite flag is true only when the destination exists and
                                // the source is newer. A missing destination is simply created,
                                // and an existing, newer-or-equal destination makes File.Copy
                                // throw into the catch below.
                                File.Copy(absoluteFilePath, destinationFile, File.Exists(destinationFile) && File.GetLastWriteTime(absoluteFilePath) > File.GetLastWriteTime(destinationFile));
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        if (copy.Overwrite == InstallCopyOverwrite.All || !File.Exists(destinationFile))   // not a file kept as it was asked
                            form.logger.Write(e.Message);
                    }
                    SetProgress(((++fileCounter) * 100) / fileCount);
                }
            }
        }

        private void SetProgress(int value)
        {
            form.SetInstallProgress(value);
        }
    }

    /// <summary>
    /// properties holds only input controls, in the order they were added, and GetValue indexes
    /// into it. NoInput entries add just a label, so they take no index. Each distinct group name
    /// gets one GroupBox, made on first use, with a top-down panel inside.
    /// </summary>
    public class PropertyRenderer : FlowLayoutPanel
    {
        List<Control> properties = new List<Control>();
        List<Control> groupControls = new List<Control>();
        Dictionary<string, Control.ControlCollection> groups = new Dictionary<string, Control.ControlCollection>();
        public PropertyRenderer()
        {
            this.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
        }

        public void Clear()
        {
            this.Controls.Clear();
            properties.Clear();
            groups.Clear();
            groupControls.Clear();
        }

        public void Add(string label, string value, string groupName, InstallPropertyType type, string[] items)
        {
            Control.ControlCollection collection = this.Controls;
            if (!string.IsNullOrEmpty(groupName))
            {
                if(!groups.TryGetValue(groupName, out collection))
                {
                    GroupBox groupBox = new GroupBox
                    {
                        Text = groupName
                    };
                    this.Controls.Add(groupBox);
                    groupControls.Add(groupBox);
                    FlowLayoutPanel flp = new FlowLayoutPanel { FlowDirection = System.Windows.Forms.FlowDirection.TopDown };
                    groupBox.Padding = new Padding(6);
                    groupBox.AutoSize = true;
                    groupBox.Controls.Add(flp);
                    flp.Dock = DockStyle.Fill;
                    flp.AutoSize = true;
                    collection = flp.Controls;
                    groups.Add(groupName, collection);
                }
            }
            switch (type)
            {
                case InstallPropertyType.Checkbox:
                    CheckBox cbx = new CheckBox
                    {
                        Text = label,
                        Checked = bool.Parse(value),
                        Width = this.Width - 64,
                    };
                    collection.Add(cbx);
                    properties.Add(cbx);
                    break;
                case InstallPropertyType.String:
                    collection.Add(new System.Windows.Forms.Label
                    {
                        Text = label,
                        AutoSize = true
                    });
                    TextBox tbx = new TextBox()
                    {
                        Text = value,
                        Width = this.Width - 64
                    };
                    collection.Add(tbx);
                    properties.Add(tbx);
                    break;
                case InstallPropertyType.NoInput:
                    collection.Add(new System.Windows.Forms.Label
                    {
                        Text = label,
                        AutoSize = true
                    });
                    break;
                case InstallPropertyType.DropDownList:
                    collection.Add(new System.Windows.Forms.Label
                    {
                        Text = label,
                        AutoSize = true
                    });
                    ComboBox ddl = new ComboBox
                    {
                        DropDownStyle = ComboBoxStyle.DropDownList,
                        Width = this.Width - 64,
                    };
                    collection.Add(ddl);
                    ddl.ValueMember = "Value";
                    ddl.DisplayMember = "Name";
                    int selectedIndex = -1;
                    int index = 0;
                    // Each item must be "value|name"; the last item whose value equals value is
                    // selected, and with no match nothing is selected and GetValue returns null.
                    foreach(string item in items)
                    {
                        string[] parts = item.Split('|');
                        // The anonymous type cannot be named elsewhere, so GetValue reads its
                        // Value property by reflection.
                        ddl.Items.Add(new { Value = parts[0], Name = parts[1] });
                        if (parts[0] == value)
                            selectedIndex = index;
                        ++index;
                    }
                    if (selectedIndex > -1)
                        ddl.SelectedIndex = selectedIndex;
                    properties.Add(ddl);
                    break;
            }
        }
        /// <summary>
        /// Returns a string for a text box, a boxed bool for a check box and a string or null for a
        /// drop-down. Each read runs on the UI thread, so worker threads can call it.
        /// </summary>
        public object GetValue(int index)
        {
            object value = null;
            Control control = properties[index];
            if(control is TextBox tbx)
            {
                ThreadUpdate(() =>
                {
                    value = tbx.Text;
                    return 0;
                });
                return value;
            }
            if (control is CheckBox cbx)
            {
                ThreadUpdate(() =>
                {
                    value = cbx.Checked;
                    return 0;
                });
                return value;
            }
            if (control is ComboBox ddl)
            {
                ThreadUpdate(() =>
                {
                    if (ddl.SelectedItem != null)
                        value = ddl.SelectedItem.GetType().GetProperty("Value").GetValue(ddl.SelectedItem, null) as string;
                    return 0;
                });
                return value;
            }
            return null;
        }

        /// <summary>
        /// Only the input controls are resized; labels and group boxes size themselves.
        /// </summary>
        protected override void OnResize(EventArgs eventargs)
        {
            foreach (Control c in properties)
                c.Width = this.Width - 64;
            base.OnResize(eventargs);
        }

        private void ThreadUpdate(Func<int> func)
        {
            // Invoke waits until the delegate has run on the UI thread, so a value captured inside
            // it is set before GetValue returns.
            this.Invoke(new MethodInvoker(() =>
            {
                func();
            }));
        }
    }
}
