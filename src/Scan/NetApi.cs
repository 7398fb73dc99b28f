/*
 * Lists the disk shares a server publishes by calling the Windows NetShareEnum API at level 1 and
 * walking the native array of SHARE_INFO_1 records it allocates. Only plain disk shares are kept:
 * print, device and IPC shares, administrative shares and temporary shares are filtered out by
 * their type bits. The native buffer is released in a finally block once the names have been
 * copied into managed strings.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace QuadeNia.App.Scan;

[SupportedOSPlatform("windows")]
internal static class NetApi
{
    /// <summary>
    /// Asks the API to allocate a buffer large enough for every entry in a single call.
    /// </summary>
    private const uint MAX_PREFERRED_LENGTH = 0xFFFFFFFF;
    private const int NERR_Success = 0;
    private const int ERROR_MORE_DATA = 234;
    /// <summary>
    /// The low byte of the type holds the share kind, where 0 means a disk share; the high bits are
    /// independent flags.
    /// </summary>
    private const uint STYPE_DISKTREE = 0x00000000;
    private const uint STYPE_MASK = 0x000000FF;
    private const uint STYPE_SPECIAL = 0x80000000;
    private const uint STYPE_TEMPORARY = 0x40000000;

    /// <summary>
    /// Mirrors the native record. Unicode marshalling turns its pointer fields into UTF-16 strings,
    /// and its marshalled size is the stride used to step through the buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SHARE_INFO_1
    {
        public string shi1_netname;
        public uint shi1_type;
        public string? shi1_remark;
    }

    [DllImport("netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int NetShareEnum(
        string serverName,
        int level,
        out nint bufPtr,
        uint prefMaxLen,
        out uint entriesRead,
        out uint totalEntries,
        ref uint resumeHandle);

    [DllImport("netapi32.dll")]
    private static extern int NetApiBufferFree(nint buffer);

    public static string[] EnumDiskShares(string server)
    {
        var list = new List<string>();
        nint buf = nint.Zero;
        uint entries = 0, total = 0, resume = 0;

        // Leading backslashes are stripped, so "\\\\srv" and "srv" both reach the API as "srv".
        int res = NetShareEnum(server.TrimStart('\\'), 1, out buf, MAX_PREFERRED_LENGTH,
                               out entries, out total, ref resume);

        if (res is not (NERR_Success or ERROR_MORE_DATA))
            throw new System.ComponentModel.Win32Exception(res, $"NetShareEnum a échoué (rc={res}) pour {server}");

        try
        {
            int size = Marshal.SizeOf<SHARE_INFO_1>();
            // Record i starts at buf + i × size; the pointer is advanced after each read.
            long ptr = buf.ToInt64();
            for (uint i = 0; i < entries; i++)
            {
                var info = Marshal.PtrToStructure<SHARE_INFO_1>((nint)ptr);
                ptr += size;
                // A share typed 0x80000000, such as C$, passes the mask test because its low byte
                // is 0, but is dropped by the special flag. A print queue (type 1) fails the mask
                // test.
                if ((info.shi1_type & STYPE_MASK) == STYPE_DISKTREE
                    && (info.shi1_type & STYPE_SPECIAL) == 0
                    && (info.shi1_type & STYPE_TEMPORARY) == 0
                    && !string.IsNullOrEmpty(info.shi1_netname))
                {
                    list.Add(info.shi1_netname);
                }
            }
        }
        finally
        {
            // Runs even if marshalling throws, so the native buffer is always returned to the API.
            if (buf != nint.Zero) NetApiBufferFree(buf);
        }

        return list.ToArray();
    }
}
