/*
 * Network helpers for this library. They install a certificate validation callback, open a URL
 * through the shell and try to bring the started process forward, and parse query strings into a
 * case-insensitive collection. They also convert IPv4 addresses between dotted form and a number.
 * Logging goes through a logger named after this class.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace Com.Zenvelin.Utils
{
    public static class NetWorkUtil
    {
        static  readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public static void SetCertificatePolicy()
        {
            // Adds the handler to the process-wide ServicePointManager callback. Each call adds it
            // once more.
            ServicePointManager.ServerCertificateValidationCallback += RemoteCertificateValidate;
        }

        /// <summary>
        /// setForeground为false时只打开，不把窗口提到前台
        /// </summary>
        public static void OpenUrlAndSetForeground(string url, bool setForeground = true)
        {

            try
            {
                log.Info("OpenUrlAndSetForeground Open Url: " + url);
                Process process = new Process();
                process.StartInfo = new ProcessStartInfo()
                {
                    FileName = url,
                    UseShellExecute = true
                };//在何默认的浏览器中打开URL即可
                // Start returns false when no new process is started, for example when the shell
                // passes the URL to an already running program. In that case nothing is brought
                // forward.
                if (process.Start() == false)
                {
                    log.Info($"OpenUrlAndSetForeground Open Fail");
                    return;
                }
 
                if (!setForeground)
                {
                    process.Dispose();
                    return;
                }
                // Waits 200 ms so the started process has time to create its window before the
                // window calls below.
                System.Threading.Thread.Sleep(200);
                log.Info("OpenUrlAndSetForeground process.Handle: " + process.Handle.ToString());

                NativeMethods.SetForegroundWindow(process.Handle);
                NativeMethods.ShowWindow(process.Handle, NativeMethods.WindowState.SW_RESTORE);

                // After the restore, the process is shown normally and asked for the foreground a
                // second time.
                NativeMethods.ShowWindowAsync(process.Handle, (int)NativeMethods.WindowState.SW_SHOWNORMAL);//将窗口激活
                NativeMethods.SetForegroundWindow(process.Handle);//设为前置窗口   
                process.Close();
                process.Dispose();
            }
            catch(Exception e)
            {
                // Every failure, including no registered handler for the URL, is only logged; the
                // caller gets no signal.
                log.Error("OpenUrlAndSetForeground Error: " + e.GetBaseException()?.ToString());
            }

        }

        public static NameValueCollection GetQueryString(string queryString)
        {
            // Removes every '?', not only the leading one that Uri.Query includes.
            queryString = queryString.Replace("?", "");
            NameValueCollection result = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            if (!string.IsNullOrEmpty(queryString))
            {
                // Each pass reads one '&'-separated segment: i stops on the '&' or at the end, and
                // the loop's i++ steps past it. Example: "a=1&b&c=x=y" gives a="1", b=null and
                // c="x=y", because only the first '=' splits the key from the value.
                for (int i = 0, length = queryString.Length; i < length; i++)
                {
                    int start = i;
                    int equalsIndex = -1;
                    while (i < length)
                    {
                        char ch = queryString[i];
                        if(ch == '=')
                        {
                            if(equalsIndex < 0)
                            {
                                equalsIndex = i;
                            }
                        }
                        else if(ch == '&')
                        {
                            break;
                        }
                        i++;
                    }

                    string key = null, value = null;
                    if(equalsIndex >= 0)
                    {
                        key = queryString.Substring(start, equalsIndex - start);
                        value = queryString.Substring(equalsIndex + 1, i - equalsIndex - 1);
                    }
                    else
                    {
                        key = queryString.Substring(start, i - start);
                    }

                    // The indexer replaces any earlier value, so with duplicate keys (compared
                    // ignoring case) only the last one is kept. An empty segment, as in "a&&b",
                    // stores the key "".
                    result[key] = value;

                    // A key without '=' that ends the string before a trailing '&' gets "" instead
                    // of null; a key with a value keeps it.
                    if (equalsIndex < 0 && i == length - 1 && queryString[i] == '&')
                        result[key] = string.Empty;
                }
            }

            return result;
        }

        public static NameValueCollection GetQueryString(Uri uri)
        {
            return GetQueryString(uri.Query);
        }

        /// <summary>
        /// 将点分十进制的IP 地址转换为整形
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static long IpToInt(string ip)
        {
            char[] dot = new char[] { '.' };
            string[] ipArray = ip.Split(dot);
            return long.Parse(ipArray[0]) << 24 | long.Parse(ipArray[1]) << 16 | long.Parse(ipArray[2]) << 8 | long.Parse(ipArray[3]);
        }

        /// <summary>
        /// 将整形的IP转换为点分十进制的IP
        /// </summary>
        /// <param name="ipInt"></param>
        /// <returns></returns>
        public static string IntToIp(long ipInt)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append((ipInt >> 24) & 0xFF).Append(".");
            sb.Append((ipInt >> 16) & 0xFF).Append(".");
            sb.Append((ipInt >> 8) & 0xFF).Append(".");
            sb.Append(ipInt & 0xFF);
            return sb.ToString();
        }

        private static bool RemoteCertificateValidate(object sender, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors error)
        {
            // Accepts a server certificate only when SslPolicyErrors is None.
            return error == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
