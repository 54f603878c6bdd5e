/*
 * Validates settings objects by reflection. Properties marked with NBRequiredSettingAttribute must
 * hold a non-empty string, and those marked with NBDirectorySettingAttribute must name an existing
 * directory, optionally one the current Windows account can write to. GetErrors gathers every
 * failure into an HTML list and, when required values are missing, adds a colored XML snippet of
 * the elements to fill in; IsValid is true exactly when that text is empty.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Xml.Serialization;

namespace Rentara.Domain
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class NBRequiredSettingAttribute : Attribute
    {
        /// <summary>
        /// Format string; {0} receives the property name.
        /// </summary>
        public String Message{ get; set; } = "<div><b>{0}</b> is missing or empty</div>";
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class NBDirectorySettingAttribute : Attribute
    {
        /// <summary>
        /// {0} receives the property name and {1} the configured directory value.
        /// </summary>
        public String Message { get; set; } = "<b>{0}</b> ({1}) does not exist";
        /// <summary>
        /// When true, an existing directory must also pass HasWritePermission.
        /// </summary>
        public Boolean RequireWriteAccess { get; set; } = false;
        public String MessageNoWriteAccess { get; set; } =  "<b>{0}</b> ({1}) is not writable";
    }

    public abstract class NBSettingsBase<T> : NBSerializeableObject<T>
    {

        /// <summary>
        /// Kept out of the serialized settings file.
        /// </summary>
        [XmlIgnore]
        public Boolean IsValid
        {
            get
            {
               // Runs the full check, file-system calls included, on every read.
               return GetErrors().Length == 0;
            }
        }

        public virtual String GetErrors()
        { 
            StringBuilder errorBuilder = new StringBuilder();
            StringBuilder xmlBuilder = new StringBuilder();
            foreach (PropertyInfo item in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty))
            {
                NBRequiredSettingAttribute reqAttrib = item.GetCustomAttribute<NBRequiredSettingAttribute>();
                if (reqAttrib != null)
                {
                    // A value that is not a string reads as null here, so a required non-string
                    // property is always reported missing.
                    if (String.IsNullOrEmpty(item.GetValue(this) as String))
                    {
                        errorBuilder.AppendLine("<li>" + String.Format(reqAttrib.Message, item.Name) + "</li>");

                        xmlBuilder.AppendFormat("  <span style=\"color:Blue;\">&lt;</span><span style=\"color:#A31515;\">{0}</span><span style=\"color:Blue;\">&gt;</span><span style=\"color:#000\">[Enter Settings Value Here]</span><span style=\"color:Blue;\">&lt;/</span><span style=\"color:#A31515;\">{0}</span><span style=\"color:Blue;\">&gt;</span>\r\n", item.Name);

                        // A missing required value skips the directory check for the same
                        // property, so it is reported only once.
                        continue;
                    }
                }

                NBDirectorySettingAttribute dirAttrib = item.GetCustomAttribute<NBDirectorySettingAttribute>();
                if (dirAttrib != null)
                {
                    var dirName = item.GetValue(this) as String;
                    // A null or empty value counts as a nonexistent directory.
                    if (!System.IO.Directory.Exists(dirName))
                    {
                        errorBuilder.AppendLine("<li>" + String.Format(dirAttrib.Message, item.Name, dirName) + "</li>");
                    }
                    else if (dirAttrib.RequireWriteAccess && !HasWritePermission(dirName))
                    {
                        // Write access is only checked for directories that exist, since
                        // HasWritePermission throws for missing ones.
                        errorBuilder.AppendLine("<li>" + String.Format(dirAttrib.MessageNoWriteAccess, item.Name, dirName) + "</li>");
                    }
                }
            }
            if (errorBuilder.Length > 0)
            {
                // The XML snippet only appears when a required value was missing; directory errors
                // alone give just the list.
                if (xmlBuilder.Length > 0)
                {
                    return "<ul>" + errorBuilder.ToString() + "</ul><p>Verify the following entries:</p><pre><span style=\"color:Blue;\">&lt;</span><span style=\"color:#A31515;\">Settings</span><span style=\"color:Blue;\">&gt;</span>\r\n  ...\r\n" + xmlBuilder.ToString() + "  ...\r\n<span style=\"color:Blue;\">&lt;/</span><span style=\"color:#A31515;\">Settings</span><span style=\"color:Blue;\">&gt;</span></pre>";
                }
                else
                    return "<ul>" + errorBuilder.ToString() + "</ul>";
            }
            else
                return "";
        }

        /// <summary>
        /// Reads the directory's access rules, inherited ones included, as security identifiers.
        /// Only rules covering every Write bit and naming the current user or one of its groups
        /// count, and one matching deny outweighs any allow. Example: a group rule allowing Write
        /// plus a user rule denying it gives false; no matching rule at all also gives false.
        /// </summary>
        public static Boolean HasWritePermission(String dir)
        {
            Boolean writeAllow = false;
            Boolean writeDeny = false;

            // Get accessControl from folder
            DirectorySecurity accessControl = null;
            try
            {
                accessControl = System.IO.Directory.GetAccessControl(dir);
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                // A missing directory surfaces as a plain Exception with this message; other
                // errors from GetAccessControl propagate unchanged.
                throw new Exception("DirectoryNotFoundException");
            }

            // No control found for folder - no permission
            if (accessControl == null)
                return false;

            // Load current AuthorizationRules from folder accessControl
            AuthorizationRuleCollection authList = accessControl.GetAccessRules(true, true, typeof(SecurityIdentifier));
            if (authList == null)
                return false;

            // The running account and its groups
            WindowsIdentity identity = WindowsIdentity.GetCurrent();

            // Check all AuthorizationRules for accessRule 
            foreach (FileSystemAccessRule accessRule in authList)
            {
                // Check only AuthorizationRules that grant or deny write rights
                if ((FileSystemRights.Write & accessRule.FileSystemRights) != FileSystemRights.Write)
                    continue;

                // Check only AuthorizationRules of the running account
                if (!accessRule.IdentityReference.Equals(identity.User) && !identity.Groups.Contains(accessRule.IdentityReference))
                    continue;

                // Handle rights
                if (accessRule.AccessControlType == AccessControlType.Allow)
                    writeAllow = true;
                else if (accessRule.AccessControlType == AccessControlType.Deny)
                    writeDeny = true;
            }

            // If there are allow and no deny write rules - write access
            return writeAllow && !writeDeny;
        }
    }
}
