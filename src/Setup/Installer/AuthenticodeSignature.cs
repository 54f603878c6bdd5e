/*
 * Decides whether a file carries an Authenticode signature that Windows trusts, and whether its
 * signer's certificate subject matches that of a reference file. IsSignedByPublisherOf first calls
 * IsTrusted. IsTrusted copies a file-info struct into unmanaged memory, points a WinTrustData at
 * it and calls WinVerifyTrust with no UI. Only if that passes are the two signer subjects
 * compared. Any exception along the way yields false.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace RALRITIA.Setup
{
    /// <summary>
    /// Checks the Authenticode signature of a downloaded installer with WinVerifyTrust before it is run.
    /// </summary>
    static class AuthenticodeSignature
    {
        /// <summary>
        /// Action identifier passed to WinVerifyTrust to choose the verification policy it applies.
        /// </summary>
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Gets a value indicating if <paramref name="file"/> carries a valid signature by the publisher that signed <paramref name="reference"/>
        /// </summary>
        public static bool IsSignedByPublisherOf(string file, string reference)
        {
            try
            {
                // The && short-circuits, so certificates are read only after trust passes. The
                // subjects are compared as whole strings, so any difference in the distinguished
                // name text fails the check.
                return IsTrusted(file)
                    && X509Certificate.CreateFromSignedFile(file).Subject == X509Certificate.CreateFromSignedFile(reference).Subject;
            }
            catch (Exception)
            {
                return false;   // unsigned, or no WinVerifyTrust on this system
            }
        }

        private static bool IsTrusted(string file)
        {
            var fileInfo = new WinTrustFileInfo { cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo)), pcwszFilePath = file };
            // The native API takes a pointer to the file-info struct, so it is marshalled into
            // this block sized to the struct.
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(fileInfo));
            try
            {
                Marshal.StructureToPtr(fileInfo, pFile, false);
                var data = new WinTrustData
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData)),
                    dwUIChoice = 2,         // WTD_UI_NONE
                    dwUnionChoice = 1,      // WTD_CHOICE_FILE
                    pFile = pFile
                };
                // The window handle is zero and the result must be exactly 0; every nonzero status
                // counts as untrusted.
                return WinVerifyTrust(IntPtr.Zero, GenericVerifyV2, ref data) == 0;
            }
            finally
            {
                // Releases the unmanaged path string that StructureToPtr allocated; this has to
                // happen before the block itself is freed.
                Marshal.DestroyStructure(pFile, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(pFile);
            }
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);

        /// <summary>
        /// Fields must stay in this sequential order, because the native code reads them by
        /// position.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }
    }
}
