/*
 * Looks up the Windows Saved Games folder through shell32's SHGetKnownFolderPath and returns an
 * empty string when the call reports failure.
 */
using System;
using System.Runtime.InteropServices;

public static class Win32Helper
{
    [DllImport("shell32.dll", EntryPoint = "SHGetKnownFolderPath")]
    static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr pszPath);

    public static string GetSavedGamesPath()
    {
        IntPtr path;
        // A nonzero HRESULT means failure. The Create flag asks the shell to create the folder if
        // it does not exist.
        if (SHGetKnownFolderPath(KnownFolder.SavedGames, (uint)(KnownFolderFlag.Create | KnownFolderFlag.Init), IntPtr.Zero, out path) != 0)
        {
            return "";
        }
        string res = Marshal.PtrToStringUni(path);
        // The shell allocates the returned string with the COM task allocator, so it is freed here
        // after being copied into a managed string.
        Marshal.FreeCoTaskMem(path);
        return res;
    }

	public enum KnownFolderFlag
	{
		Create	= 0x00008000,
		Init	= 0x00000800
	}

    public static class KnownFolder
    {
        public static readonly Guid SavedGames = new Guid("4C5C32FF-BB9D-43B0-B5B4-2D72E54EAAA4");
    }
}
