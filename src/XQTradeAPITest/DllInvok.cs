/*
 * Loads one native library by its full path and returns typed delegates for its exported
 * functions. The constructor adds the library's folder and that folder's parent to the DLL search
 * list, then loads the library. On failure it shows a message and leaves the handle zero, which
 * IsInit reports and Invoke refuses. The finalizer frees the module, so delegates obtained from
 * Invoke must not be used once this object is collected.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace XQTradeAPITest
{
    class DllInvok
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool AddDllDirectory(string dllDir);
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr LoadLibraryEx(string dllToLoad, IntPtr hFile, LoadLibraryFlags flags);
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeLibrary(IntPtr hModule);

        private IntPtr hLib; 

        [Flags]
        public enum LoadLibraryFlags : uint
        {
            DONT_RESOLVE_DLL_REFERENCES = 0x00000001,
            LOAD_IGNORE_CODE_AUTHZ_LEVEL = 0x00000010,
            LOAD_LIBRARY_AS_DATAFILE = 0x00000002,
            LOAD_LIBRARY_AS_DATAFILE_EXCLUSIVE = 0x00000040,
            LOAD_LIBRARY_AS_IMAGE_RESOURCE = 0x00000020,
            LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008,
            LOAD_LIBRARY_SEARCH_DLL_LOAD_DIR = 0x00000100,
            LOAD_LIBRARY_SEARCH_SYSTEM32 = 0x00000800,
            LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000
        }

        public bool IsInit()
        {
            if (hLib != IntPtr.Zero)
                return true;

            return false;
        }
        
        public DllInvok(string sDllFilePath)
        {
            // For example, C:\app\bin\api.dll adds C:\app\bin and C:\app, so dependent DLLs in
            // either folder can load. The path needs at least two backslashes; with fewer, a
            // Substring call receives -1 and throws.
            AddDllDirectory(sDllFilePath.Substring(0, sDllFilePath.LastIndexOf('\\')));
            AddDllDirectory(sDllFilePath.Substring(0, sDllFilePath.LastIndexOf('\\', sDllFilePath.LastIndexOf('\\') - 1)));
            
            // This flag limits the search to the application folder, System32 and the folders
            // added by AddDllDirectory, which is why those calls must come first.
            hLib = DllInvok.LoadLibraryEx(sDllFilePath, IntPtr.Zero, DllInvok.LoadLibraryFlags.LOAD_LIBRARY_SEARCH_DEFAULT_DIRS);
            if (hLib == IntPtr.Zero)
            {
                MessageBox.Show("XQTradeAPI DLL 初始化失敗");
                Marshal.GetLastWin32Error();                
            }
        }        
      
        ~DllInvok ()
        {
            DllInvok.FreeLibrary (hLib); 
        }

        public Delegate Invoke(string sAPIName, Type t)
        {
            if (hLib == IntPtr.Zero)
            {
                MessageBox.Show("XQTradeAPI DLL 初始化失敗");
                return null;
            }

            // If the export is missing, symbol is zero and GetDelegateForFunctionPointer throws.
            // The type t must be a delegate type that matches the export's signature.
            IntPtr symbol = GetProcAddress (hLib, sAPIName); 
            return Marshal.GetDelegateForFunctionPointer(symbol, t); 
        }
    }
}
