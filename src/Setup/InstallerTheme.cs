/*
 * Holds fixed installer button colors as static read-only properties, set once when the type is
 * first used, so callers read them directly without making an instance.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;

namespace RALRITIA.Setup
{
    /// <summary>
    /// Very simple theming/branding colors.
    /// </summary>
    [DebuggerDisplay("{NameAndARGBValue}")]
    [TypeConverter(typeof(ColorConverter)), Editor("System.Drawing.Design.ColorEditor, System.Drawing.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
    public struct InstallerTheme
    {

        public static Color ButtonBackground { get; } = Color.FromArgb(64, 113, 179);
        /// <summary>
        /// Each channel here is darker than the background color, and each disabled channel is
        /// lighter.
        /// </summary>
        public static Color ButtonHover { get; } = Color.FromArgb(41, 74, 143);
        public static Color ButtonDisabled { get; } = Color.FromArgb(132, 162, 205);
        public static Color ButtonText { get; } = Color.White;
    }
}
