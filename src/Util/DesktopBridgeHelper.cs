/*
 * Detects whether the process has Windows package identity by asking kernel32 for the current
 * package's full name. Windows 7 and older are reported as unpackaged without calling the API. On
 * newer systems, only the no-package error code counts as unpackaged.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Com.Lego.Flipper.Windows.Util
{
    /// <summary>
    /// Helper class for Centennial applications.
    ///
    /// Based on https://blogs.windows.com/buildingapps/2017/01/25/calling-windows-10-apis-desktop-application/#tQAZeoRJOfBKndhF.97
    /// </summary>
    public static class DesktopBridgeHelper
    {
        private const Int64 APPMODEL_ERROR_NO_PACKAGE = 15700L;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Int32 GetCurrentPackageFullName(ref Int32 packageFullNameLength, StringBuilder packageFullName);

        /// <summary>
        /// Gets a value that indicates whether the caller has package identity.
        /// </summary>
        /// <returns>
        /// TRUE if the caller is running as UWP or Centennial.
        /// FALSE if the caller is running as classic WPF (or Win32) app.
        /// </returns>
        public static bool IsRunningAsUwp()
        {
            if (IsWindows7OrLower)
            {
                return false;
            }
            else
            {
                // The first call passes an empty buffer to get the required size in length, and
                // the second call passes a buffer of that size. Only the second call's result is
                // checked, and any result other than the no-package code, success included, means
                // packaged.
                int length = 0;
                StringBuilder sb = new StringBuilder(0);
                GetCurrentPackageFullName(ref length, sb);

                sb = new StringBuilder(length);
                var result = GetCurrentPackageFullName(ref length, sb);

                return result != (int)APPMODEL_ERROR_NO_PACKAGE;
            }
        }

        /// <summary>
        /// Gets a value that determines whether or not calling process is
        /// running on Windows 7 or lower or is running on Windows 8 or higher.
        /// </summary>
        private static bool IsWindows7OrLower
        {
            get
            {
                int versionMajor = Environment.OSVersion.Version.Major;
                int versionMinor = Environment.OSVersion.Version.Minor;
                // Major 6 and minor 1 give 6.1, which counts as Windows 7 or lower; 6.2 gives
                // false.
                double version = versionMajor + (double)versionMinor / 10;
                return version <= 6.1;
            }
        }
    }
}
