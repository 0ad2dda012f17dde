/*
 * Windows shell interop. ThumbnailExtractor gets an IShellItemImageFactory for a file path from
 * shell32 and has it render a bitmap of the requested size. It turns that GDI bitmap into a WPF
 * BitmapSource and then deletes the GDI handle. Any failure along the way yields null. Shell32
 * opens a file's Properties window through ShellExecuteEx with the "properties" verb. Both depend
 * on the interface Guid and struct layouts below matching the native definitions field for field.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace PwdiProjectPresentation.Utils
{
    [Flags]
    public enum ThumbnailOptions
    {
        /// <summary>
        /// The value is passed to GetImage unchanged as its flags.
        /// </summary>
        ThumbnailOnly = 0x08
    }

    /// <summary>
    /// The shell's thumbnail of a file.
    /// </summary>
    public static class ThumbnailExtractor
    {
        [ComImport, Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItemImageFactory
        {
            /// <summary>
            /// PreserveSig keeps the HRESULT as the return value, so a failed render is checked by
            /// GetThumbnail instead of being thrown.
            /// </summary>
            [PreserveSig]
            int GetImage(Size size, ThumbnailOptions flags, out IntPtr bitmap);
        }

        /// <summary>
        /// Sequential layout of two ints, in the order the native call reads them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Size
        {
            public int Width;
            public int Height;
        }

        /// <summary>
        /// PreserveSig false turns a failing HRESULT into an exception, for example for a path the
        /// shell can't parse; GetThumbnail's catch turns that exception into null.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateItemFromParsingName(string path, IntPtr bindContext,
            [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceId, [MarshalAs(UnmanagedType.Interface)] out IShellItemImageFactory factory);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr handle);

        /// <summary>
        /// Null when the shell has no thumbnail of the file.
        /// </summary>
        public static BitmapSource GetThumbnail(string path, int width, int height, ThumbnailOptions options)
        {
            try
            {
                IShellItemImageFactory factory;
                SHCreateItemFromParsingName(path, IntPtr.Zero, typeof(IShellItemImageFactory).GUID, out factory);
                IntPtr bitmap;
                // A nonzero HRESULT means no bitmap was produced, so there is no handle to free.
                if (factory.GetImage(new Size { Width = width, Height = height }, options, out bitmap) != 0) return null;
                try
                {
                    return Imaging.CreateBitmapSourceFromHBitmap(bitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    // The finally frees the GDI handle once the BitmapSource has been made, and
                    // also when making it throws.
                    DeleteObject(bitmap);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public static class Shell32
    {
        private const int SW_SHOW = 5;
        /// <summary>
        /// Passed in fMask together with the properties verb.
        /// </summary>
        private const uint SEE_MASK_INVOKEIDLIST = 0x0C;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ShellExecuteInfo
        {
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;
            public string lpVerb;
            public string lpFile;
            public string lpParameters;
            public string lpDirectory;
            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            public string lpClass;
            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern bool ShellExecuteEx(ref ShellExecuteInfo info);

        /// <summary>
        /// Opens the shell's properties window of the file.
        /// </summary>
        public static bool ShowFileProperties(string path)
        {
            var info = new ShellExecuteInfo { lpVerb = "properties", lpFile = path, nShow = SW_SHOW, fMask = SEE_MASK_INVOKEIDLIST };
            // ShellExecuteEx reads cbSize to learn the struct's size. Marshal.SizeOf gives the
            // unmanaged size, with the strings counted as pointers.
            info.cbSize = Marshal.SizeOf(info);
            // False when the shell could not carry out the verb.
            return ShellExecuteEx(ref info);
        }
    }
}
