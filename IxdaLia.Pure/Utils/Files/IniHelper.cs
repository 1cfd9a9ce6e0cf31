using IxdaLia.Pure.Extensions;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace IxdaLia.Pure.Utils.Files;

/// <summary>
/// Ini 文件工具类
/// </summary>
public class IniHelper : MarshalByRefObject
{

    /// <summary>
    /// 通过 kernel32.dll 方式读取文件
    /// </summary>
    /// <param name="lpAppName">节点名称</param>
    /// <param name="lpKeyName">键名</param>
    /// <param name="lpDefault">缺省值</param>
    /// <param name="lpReturnedString">返回读取到的缓存</param>
    /// <param name="nSize">返回读取到的缓存字节数</param>
    /// <param name="lpFileName">资源文件路径和名字</param>
    /// <returns></returns>
    [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
    private static extern int GetPrivateProfileString(String lpAppName, String lpKeyName, String lpDefault, StringBuilder lpReturnedString, int nSize, String lpFileName);

    /// <summary>
    /// 通过 kernel32.dll 方式读取文件
    /// </summary>
    /// <param name="lpApplicationName">节点名称</param>
    /// <param name="lpKeyName">键名</param>
    /// <param name="lpString">缓存</param>
    /// <param name="lpFileName">资源文件路径和名字</param>
    /// <returns></returns>
    [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
    private static extern int WritePrivateProfileString(string lpApplicationName, string lpKeyName, String lpString, String lpFileName);

    /// <summary>
    /// 使用 kernel32.dll 方式查询文件
    /// </summary>
    /// <param name="section">节点名称</param>
    /// <param name="key">键名</param>
    /// <param name="def">缺省值</param>
    /// <param name="retVal">返回读取到的缓存</param>
    /// <param name="size">返回读取到的缓存字节数</param>
    /// <param name="filePath">资源文件路径和名字</param>
    [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
    private static extern uint GetPrivateProfileStringA(string? section, string? key, string? def, byte[] retVal, int size, string filePath);


    /// <summary>
    /// 使用 kernel32.dll 方式查询节点
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileSection", CharSet = CharSet.Auto)]
    private static extern uint GetPrivateProfileSection
    (
        string lpAppName,
        IntPtr lpReturnedString, //note IntPtr
        uint nSize,
        string lpFileName
    );


    /// <summary>
    /// 初始化 Ini 工具类的新实例
    /// </summary>
    /// <param name="iniFilePath">Ini 文件路径</param>
    public IniHelper(string iniFilePath)
    {
        // Only this constructor checks the path. The static overloads accept any path.
        iniFilePath.CheckFileExists();
        IniFilePath = iniFilePath;
    }

    /// <summary>
    /// 获取 Ini 文件路径
    /// </summary>
    public string IniFilePath { get; }

    #region 单对象操作

    /// <summary>
    /// 读取 ini 文件
    /// </summary>
    /// <param name="section">节点名称</param>
    /// <param name="key">键名</param>
    /// <param name="def">缺省值</param>
    /// <returns>返回值</returns>
    public string Read(string section, string key, string def) => Read(section, key, def, IniFilePath);

    /// <summary>
    /// 读取 ini 文件
    /// </summary>
    /// <param name="section">节点名称</param>
    /// <param name="key">键名</param>
    /// <param name="defVal">缺省值</param>
    /// <param name="path">文件路径</param>
    /// <returns>返回值</returns>
    public static string Read(string section, string key, string defVal, string path)
    {
        // The buffer holds 1024 chars including the terminator, so longer values come back cut to
        // 1023 chars. When the key is missing, the default is returned.
        StringBuilder sb = new StringBuilder(1024);
        GetPrivateProfileString(section, key, defVal, sb, 1024, path);
        return sb.ToString();
    }

    /// <summary>
    /// 写入 ini 文件
    /// </summary>
    /// <param name="section">节点名称</param>
    /// <param name="key">键名</param>
    /// <param name="value">缓存</param>
    /// <returns>写入结果</returns>
    public int Write(string section, string key, string value) => Write(section, key, value, IniFilePath);

    /// <summary>
    /// 写入 ini 文件
    /// </summary>
    /// <param name="section">节点名称</param>
    /// <param name="key">键名</param>
    /// <param name="value">缓存</param>
    /// <param name="path">文件路径</param>
    /// <returns>写入结果</returns>
    public static int Write(string section, string key, string value, string path) => WritePrivateProfileString(section, key, value, path);

    #endregion

    #region 节点操作

    /// <summary>
    /// 获取当前 Ini 文件下的所有节点
    /// </summary>
    /// <returns>所有节点集合</returns>
    public List<string> GetSections() => GetSections(IniFilePath);

    /// <summary>
    /// 获取某个 Ini 文件下的所有节点
    /// </summary>
    /// <param name="iniFilename">Ini 文件路径</param>
    /// <returns>所有节点集合</returns>
    public static List<string> GetSections(string iniFilename)
    {
        List<string> result = new List<string>();
        // No CharSet is given, so the ANSI entry point is used and the result is raw bytes,
        // decoded below with Encoding.Default. A null section asks for all section names, each
        // ending in a zero byte, with the list ending in a second zero.
        byte[] buf = new byte[65536];
        uint len = GetPrivateProfileStringA(null, null, null, buf, buf.Length, iniFilename);
        int j = 0;
        // len excludes the final terminator, so every zero seen here ends one name. For example,
        // "a\0bc\0\0" gives len 5, zeros at 1 and 4, and the result "a", "bc".
        for (int i = 0; i < len; i++)
            if (buf[i] == 0)
            {
                result.Add(Encoding.Default.GetString(buf, j, i - j));
                j = i + 1;
            }
        return result;
    }

    #endregion

    #region 键操作

    /// <summary>
    /// 获取属于节点的键集合
    /// </summary>
    /// <param name="sectionName">节点名称</param>
    /// <returns>键集合</returns>
    public List<string> GetKeys(string sectionName) => GetKeys(sectionName, IniFilePath);

    /// <summary>
    /// 获取某节点下的键集合
    /// </summary>
    /// <param name="sectionName">节点名称</param>
    /// <param name="iniFilename">Ini 文件路径</param>
    /// <returns></returns>
    public static List<string> GetKeys(string sectionName, string iniFilename)
    {
        List<string> result = new List<string>();
        byte[] buf = new byte[65536];
        // A section name with a null key returns the key names of that section, in the same
        // zero-separated layout.
        uint len = GetPrivateProfileStringA(sectionName, null, null, buf, buf.Length, iniFilename);
        int j = 0;
        for (int i = 0; i < len; i++)
            if (buf[i] == 0)
            {
                result.Add(Encoding.Default.GetString(buf, j, i - j));
                j = i + 1;
            }
        return result;
    }

    #endregion


    /// <summary>
    /// 获取 ini 文件指定节点下的键值对数据
    /// </summary>
    /// <param name="sectionName">节点名称</param>
    /// <returns>指定节点下的键值对数据</returns>
    public string[] GetKeyPairs(string sectionName) => GetKeyPairs(IniFilePath, sectionName);

    /// <summary>
    /// 获取 ini 文件指定节点下的键值对数据
    /// </summary>
    /// <param name="iniFile">ini 文件路径</param>
    /// <param name="section">节点名称</param>
    /// <returns>指定节点下的键值对数据</returns>
    public static string[] GetKeyPairs(string iniFile, string section)
    {
        // The size is counted in characters. The allocation is 32767 * sizeof(char) = 65534 bytes.
        uint MAX_BUFFER = 32767;//32KB
        string[] keyPairs = new string[0];
        IntPtr pReturnedString = Marshal.AllocCoTaskMem((int)MAX_BUFFER * sizeof(char));
        uint bytesReturned = GetPrivateProfileSection(section, pReturnedString, MAX_BUFFER, iniFile);
        // GetPrivateProfileSection returns nSize - 2 when the section does not fit. Such a cut
        // result is skipped and an empty array is returned. A return of 0 splits an empty string,
        // which also yields an empty array.
        if (!(bytesReturned == MAX_BUFFER - 2) || (bytesReturned == 0))
        {
            // CharSet.Auto on the import matches PtrToStringAuto here. bytesReturned counts
            // characters.
            string returnedString = Marshal.PtrToStringAuto(pReturnedString, (int)bytesReturned);
            // new char[1] is a single zero char, so each entry is one "key=value" line.
            keyPairs = returnedString.Split(new char[1], StringSplitOptions.RemoveEmptyEntries);
        }
        // This frees the block from AllocCoTaskMem above.
        Marshal.FreeCoTaskMem(pReturnedString); //Prevent Memory Leaks
        return keyPairs;
    }


    /// <summary>
    /// 删除某个节点
    /// </summary>
    /// <param name="section">节点名</param>
    /// <returns>写入结果</returns>
    public int DeleteSection(string section) => Write(section, null!, null!);

    /// <summary>
    /// 删除某个键
    /// </summary>
    /// <param name="section">节点名</param>
    /// <param name="key">键名</param>
    /// <returns>写入结果</returns>
    public int DeleteKey(string section, string key) => Write(section, key, null!);
}
