/*
 * Reads and writes Windows registry values. Most methods work under the current user's hive.
 * GetRegistryValue instead reads from the settable RootKEY. GetItemValue and GetRegistryKey open a
 * chosen hive in a 32- or 64-bit view. DeleteValue calls IsValueExist first and deletes only a
 * value that is present. The read helpers turn a missing key, a missing value or an exception into
 * null or false instead of throwing.
 */
using System;
using System.Linq;
using Microsoft.Win32; //引入注册表命名空间

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 操作注册表类 例如开机启动:需要写类似如下代码
    /// RegistryKey runOnTime = Registry.CurrentUser.OpenSubKey(Com.Zenvelin.Utils.RegistryKeyUtil.PRODUCT_AUTORUN_KEY, true);
    /// //可以知道 上面的 ：Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run",true);
    /// 相当于 快捷键 Win+R -> 输入：regedit ,找到这个key，并把值设置为可写，返回一个键,如果这个路径不存在 则返回null
    /// runOnTime.SetValue("启动项key1", "exe路径", RegistryValueKind.String);
    /// </summary>
    public static class RegistryKeyUtil
    {

        /// <summary>
        /// 注册表开机启动项
        /// </summary>
        public static readonly string PRODUCT_AUTORUN_KEY = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// 32位视图的HKLM
        /// </summary>
        public static readonly RegistryKey LocalMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

        /// <summary>
        /// 64位视图的HKLM
        /// </summary>
        public static readonly RegistryKey LocalMachine64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

        /// <summary>
        /// GetRegistryValue 读取的根键，默认HKCU
        /// </summary>
        public static RegistryKey RootKEY { get; set; } = Registry.CurrentUser;

        /// <summary>
        /// 读取RootKEY下path的值；键或值不存在、类型不符返回null
        /// </summary>
        public static string GetRegistryValue(string path, string name, RegistryValueKind kind)
        {
            // RootKEY is static and settable, so a change made by any caller affects every later
            // call. OpenSubKey opens the key read-only and returns null when the path does not
            // exist.
            using (RegistryKey key = RootKEY.OpenSubKey(path))
            {
                // The name is checked case-insensitively before GetValueKind is called, because
                // GetValueKind throws for a value that does not exist. A value whose stored kind
                // differs from the one requested, for example a DWord when String was asked for,
                // gives null.
                if (key == null || key.GetValueNames().All(n => !string.Equals(n, name, StringComparison.OrdinalIgnoreCase)) || key.GetValueKind(name) != kind)
                {
                    return null;
                }
                // The value is returned through ToString. A REG_MULTI_SZ or binary value therefore
                // comes back as its array type name, not its contents.
                return key.GetValue(name)?.ToString();
            }
        }
        /// <summary>
        /// 增加一个注册表 name和value都是string类型的
        /// </summary>
        /// <param name="path">意思指平常说的的控制面板里边的 增加主键名和数值 最好是从微软官方注册表查询工具 中获得
        /// 通过工具 可获得 路径被动态监控，路径不应该以 \\ 结尾
        /// </param>
        /// <param name="key">
        /// 键名的名字
        /// </param>
        /// <param name="value">
        /// 值
        /// </param>
        /// <param name="kind">
        /// 增加的类型
        /// <see cref="Microsoft.Win32.RegistryValueKind"/>eg DWord Binary expandString
        /// </param>
        public static void AddValue(string path, string key, string value, RegistryValueKind kind = RegistryValueKind.String)
        {
            // Null or empty paths are rejected here. A null or empty key name reaches SetValue,
            // which writes the key's default value.
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("path 不能为空或者null");
            }
            var topRegedit = Registry.CurrentUser;
            // CreateSubKey opens the key if it exists and creates every missing part of the path
            // otherwise. The key is always under HKCU, whatever RootKEY is set to.
            RegistryKey myReg = topRegedit.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree);
            // The value is passed as a string. For kinds such as DWord, SetValue has to convert
            // it, so the text must be a valid number, for example "1".
            myReg.SetValue(key, value, kind);
        }

        /// <summary>
        /// 删除一个key 
        /// </summary>
        /// <param name="path"> 意思指平常说的的控制面板里边的键值：再看sina微博运行时 右键showDeskTop 假设路径如下：HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\Desktop\NameSpace\ 7AECBF29-4C00-470B-8093-254DC0298EBB；
        /// 通过工具 可获得 路径被动态监控，路径不应该以 \\ 结尾
        ///  </param>
        /// <param name="key">键名</param>
        public static void DeleteValue(string path, string key)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("path 不能为空或者null");
            }
            // The check comes first because RegistryKey.DeleteValue(name) throws when the value is
            // missing. Calling this for a missing value or a missing path does nothing.
            if (IsValueExist(path, key))
            {
                var topRegedit = Registry.CurrentUser;
                // The key is reopened with write access. The key that IsValueExist opened was
                // read-only.
                RegistryKey myReg = topRegedit.OpenSubKey(path, true);//true,可写
                myReg.DeleteValue(key);
            }
        }

        /// <summary>
        /// 判断键值名是否存在
        /// </summary>
        /// <param name="path">意思指平常说的的控制面板里边的键值：再看sina微博运行时 右键showDeskTop 假设路径如下：HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\Desktop\NameSpace\7AECBF29-4C00-470B-8093-254DC0298EBB；
        /// 通过工具 可获得 路径被动态监控，路径不应该以 \\ 结尾
        /// </param>
        /// <param name="findName">
        /// 值名字(注意大小写也是完全匹配)
        /// </param>
        public static bool IsValueExist(string path, string findName)
        {
            var topRegedit = Registry.CurrentUser;
            // This is null when the path does not exist, and the method then returns false.
            var software = topRegedit.OpenSubKey(path);
            if (software != null)
            {
                string[] keyNames = software.GetValueNames();
                foreach (string s in keyNames)
                {
                    // The == comparison is ordinal and case-sensitive, unlike the case-insensitive
                    // check in GetRegistryValue. For example, "MyApp" does not match "myapp".
                    if (s == findName)
                    {
                        topRegedit.Close();
                        return true;
                    }
                }
            }
            topRegedit.Close();
            return false;
        }

        /// <summary>
        /// 判断指定的子键是否存在
        /// </summary>
        /// <param name="path">意思指下级目录  例如HKEY_CURRENT_USER\Software下的Microsoft其实路径就是 Software\Microsoft，通过工具可获得
        /// 路径被动态监控，路径不应该以 \\ 结尾
        /// </param>
        /// <param name="findName">
        /// key名字（注意大小写也是完全匹配）
        /// </param>
        public static bool IsKeyExist(string path, string findName)
        {
            var topRegedit = Registry.CurrentUser;
            var software = topRegedit.OpenSubKey(path);
            if (software != null)
            {
                // Only the direct children of path are compared. For example, with path
                // "Software", the name "Microsoft" matches but "Microsoft\Windows" does not.
                string[] keyNames = software.GetSubKeyNames();
                foreach (string s in keyNames)
                {
                    if (s == findName)
                    {
                        topRegedit.Close();
                        return true;
                    }
                }
            }
            topRegedit.Close();
            return false;
        }


        /// <param name="use64bit">是否强制使用64位视角 默认不使用</param>
        /// <param name="writable">是否使用可写权限 默认不可写</param>
        public static string GetItemValue(RegistryHive key, string node, string name, bool use64bit = false, bool writable = false)
        {
            // The key comes from GetRegistryKey. Any exception becomes null, and the key is closed
            // in the finally block on every path.
            RegistryKey regKey = null;
            try
            {
                regKey = GetRegistryKey(key, node, use64bit, writable);
                if (regKey != null)
                {
                    var value = regKey.GetValue(name);
                    if (value == null)
                    {
                        return null;
                    }
                    else
                    {
                        // The value is read a second time here. The null check above only guards
                        // this call.
                        return regKey.GetValue(name).ToString();
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                    regKey.Dispose();
                }
            }
        }

        /// <summary>
        /// The view is chosen first: use64bit gives Registry64 and the default gives Registry32.
        /// The node is then opened, read-only unless writable is true. The caller owns the returned
        /// key and must dispose it. The result is null when the node is missing or when opening
        /// throws.
        /// </summary>
        public static RegistryKey GetRegistryKey(RegistryHive key, string node, bool use64bit = false, bool writable = false)
        {
            try
            {
                RegistryKey hklm = null;
                if (use64bit)
                {
                    hklm = RegistryKey.OpenBaseKey(key, RegistryView.Registry64);
                }
                else
                {
                    hklm = RegistryKey.OpenBaseKey(key, RegistryView.Registry32);
                }
                if (hklm != null)
                {
                    // OpenSubKey returns null for a node that does not exist. This is how
                    // GetItemValue tells a missing key apart from a missing value.
                    return hklm.OpenSubKey(node, writable);
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

    }
}
