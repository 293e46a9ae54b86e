/*
 * Resolves display strings and server error messages for a WPF application, and switches language
 * by moving culture dictionaries within the application's resources. Lookups first try a resource
 * dictionary: the running Application's resources, or one supplied through SetCurrentResource when
 * no Application exists. Lookups that miss there fall back to three in-code code-to-message tables
 * chosen by the thread culture. The static constructor applies the thread's culture once on first
 * use. SetCurrentCulture and AddCurrentResource both need a merged dictionary whose source
 * contains "Language.xaml", with its own merged entries named like "zh-cn\Resources.xaml"; without
 * it both return without changing anything.
 */
using Com.Zenvelin.Utils;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace Com.Zenvelin
{
    public class SR
    {
        /// <summary>
        /// Fallback dictionary used only while no WPF Application exists; it starts empty and is
        /// replaced wholesale by SetCurrentResource.
        /// </summary>
        private static ResourceDictionary currentRes = new ResourceDictionary();
        /// <summary>
        /// Culture-independent last resort mapping server error codes to symbolic names: "a_" codes
        /// for authentication, four-digit codes for business and storage errors. GetLocalValue
        /// returns these when the culture table has no entry.
        /// </summary>
        public static Dictionary<string, string> ErrorMessageDic = new Dictionary<string, string>() {
            /*业务层exceptionCode*/
            {"a_403","access_denied"},
            {"a_405","unauthorized_user"},
            {"a_412","invalid_token"},
            {"a_413","invalid_client"},
            {"a_430","server_error"},
            {"a_900","invalid_timeout"},

            /*认证服务exceptionCode*/
            {"a_410","invalid_request"},
            {"a_411","invalid_scope"},
            {"a_414","invalid_grant"},
            {"a_420","unsupported_grant_type"},
            {"a_421","unsupported_response_type"},
            {"a_422","unsupported_token_type"},
            {"a_431","insufficient_scope"},
            {"a_432","temporarily_unavailable"},

            /*扫码 设备码认证相关*/
            {"a_450","authorization_complete"},
            {"a_451","authorization_pending"},
            {"a_452","authorization_confirm"},
            {"a_453","authorization_declined"},
            {"a_459","authorization_timeout"},

            /* 业务错误码starts*/
            {"1401","OPERATION_FORMAT_ERRO"},
            {"1402","FILE_ID_EMPTY"},
            {"1403","PAGE_ID_EMPTY"},
            {"1404","SHAPE_ID_EMPTY"},
            {"1405","OPERATION_TYPE_ERROR"},
            {"1406","OPERATION_TAG_ERROR"},
            {"1407","PAGE_IDX_EMPTY"},
            {"1408","SHAPE_IDX_EMPTY"},

            {"1411","FILE_NOT_FOUND"},
            {"1412","PAGE_NOT_FOUND"},
            {"1413","SHAPE_NOT_FOUND"},
            {"1414","BATCH_OPERATION_EMPTY"},

            {"1499","NO_SUPPORT"},
            /* 业务错误码ends*/


            /*HTTP  starts*/
            //存储空间不足 自定义http响应码，表示上传或新建白板空间不足
            {"1501","USER_SPACE_NOTENOUGH"},
            {"1502","SYSTEM_SPACE_NOTENOUGH"},
            {"1503","USER_FILE_NOT_FOUND"},
            {"1504","USER_DIR_NOT_FOUND"},
            /*分片在响应码10开头 1511-1599*/
            //分片文件uploadId未初始化或无权限
            {"1511","CHUNK_UPLOAD_UNAUTHORIZED"},
            //分片文件大小和期望值不符
            {"1512","CHUNK_SIZE_NO_EQUAL"},
            //分片文件MD5和期望值不符
            {"1513","CHUNK_MD5_MISMATCHING"},
            //合并操作时，分片文件校验失败
            {"1514","CHUNK_INVALID"},
            {"1601","LIST_NO_CHANGED"}
          /*HTTP   ends*/

        };

        /// <summary>
        /// Empty, so under en-US every lookup falls through to the symbolic names in
        /// ErrorMessageDic.
        /// </summary>
        public static Dictionary<string, string> EN_ErrorMessages = new Dictionary<string, string>() {
        };

        /// <summary>
        /// Chinese messages used when the thread culture is zh-CN; some codes are absent, e.g.
        /// "a_411", which then resolves to "invalid_scope" from ErrorMessageDic.
        /// </summary>
        public static Dictionary<string, string> ZH_ErrorMessages = new Dictionary<string, string>() {
            /*业务层exceptionCode*/
            {"a_403","该用户无访问权限"},
            {"a_405","手机号或密码错误"},
            {"a_410","非法请求"},
            {"a_412","登录已失效"},
            {"a_413","无效客户端"},
            {"a_430","服务器异常"},
            {"a_900","登录超时"},

            /*扫码 设备码认证相关*/
            {"a_450","认证完成"},
            {"a_451","等待扫码"},
            {"a_452","扫码成功"},
            {"a_453","取消登录"},
            {"a_459","轮询超时"},

            /* 业务错误码starts*/
            {"1401","数据格式问题"},
            {"1402","白板文件ID(fileId)未指定"},
            {"1403","页面ID(pageId)未指定"},
            {"1404","图元ID(shapeId)未指定"},
            {"1405","操作类型(type)未指定或不合法"},
            {"1406","图元数据(tag)未指定"},
            {"1407","页面ID(pageId)未指定"},
            {"1408","图元位置索引(newIdx)未指定"},

            {"1411","白板文件不存在"},
            {"1412","白板页面不存在"},
            {"1413","图元数据不存在"},
            {"1414","图元操作(operations)未指定"},

            {"1499","暂不支持的操作类型"},
            /* 业务错误码ends*/


            /*HTTP  starts*/
            //存储空间不足 自定义http响应码，表示上传或新建白板空间不足
            {"1501","用户存储空间不足"},
            {"1502","系统存储空间不足"},
            {"1503","用户文件不存在"},
            {"1504","文件夹不存在"},
            /*分片在响应码10开头 1511-1599*/
            //分片文件uploadId未初始化或无权限
            {"1511","分片上传uploadId未初始化或无权限"},
            //分片文件大小和期望值不符
            {"1512","分片文件大小与期望值不符"},
            //分片文件MD5和期望值不符
            {"1513","分片文件MD5与期望值不符"},
            //合并操作时，分片文件校验失败
            {"1514","合并操作时，分片文件校验失败"},
            {"1601","列表未发生变更"}
            /*HTTP   ends*/

        };

        static SR()
        {
            // Runs once before the first member access, so the thread culture at that moment picks
            // the initial language dictionary.
            SetCurrentCulture(Thread.CurrentThread.CurrentCulture.Name);
        }

        private static ResourceDictionary Resources
        {
            get
            {
                // A running Application always takes precedence, even after SetCurrentResource has
                // been called; currentRes is used only outside such an application.
                if (currentRes == null || Application.Current != null)
                {
                    return Application.Current.Resources;
                }
                else
                {
                    return currentRes;
                }
            }
        }
        public static string GetLocalValue(string key,string defaultValue=null)
        {
            var curCulture = Thread.CurrentThread.CurrentCulture;
            // Culture names are compared lowercased, so "en-US" and "EN-us" both match; any other
            // culture, e.g. fr-FR, goes straight to ErrorMessageDic.
            if(curCulture.Name.ToLower() == "en-us")
            {
                if (EN_ErrorMessages.ContainsKey(key))
                {
                    return EN_ErrorMessages[key];
                }
            }
            else if(curCulture.Name.ToLower() == "zh-cn")
            {
                if (ZH_ErrorMessages.ContainsKey(key))
                {
                    return ZH_ErrorMessages[key];
                }
            }
            // Example: key "1512" under en-US finds nothing in the empty English table and returns
            // "CHUNK_SIZE_NO_EQUAL"; an unknown code returns defaultValue, which may be null.
            string value = null;
            if (ErrorMessageDic.TryGetValue(key, out value))
            {
                return value;
            }
            return defaultValue;
        }
        public static string GetErrValue(string key, string defaultValue = null) {

            // A null or empty default becomes the key itself, so an unknown code such as "9999"
            // comes back as "9999" rather than null.
            if (string.IsNullOrEmpty(defaultValue))
            {
                defaultValue = key;
            }
            string retStr = defaultValue;
            if (Resources.Contains(key))
            {
                // A key that is present with a null value yields "" rather than the default.
                retStr = Resources[key]?.ToString() ?? "";
            }
            else
            {
                return GetLocalValue(key, defaultValue);
            }
         
            return retStr;
        }

        /// <summary>
        /// Never returns null: an unresolved key comes back as itself, and a null resource value
        /// becomes "".
        /// </summary>
        public static string GetString(string key) {
            
            return GetValue(key)?.ToString()??"";
        }


        /// <summary>
        /// Returns the raw resource object, which need not be a string, or the key itself when
        /// nothing matches.
        /// </summary>
        public static object GetValue(string key) {
            object retVal = key;
            // This check runs before the blank-key check, so with no resources a whitespace key is
            // returned unchanged instead of "".
            if (Resources == null)
            {
                return key;
            }
                
            if (string.IsNullOrWhiteSpace(key))
            {
                return "";
            }
            if (Resources.Contains(key))
            {
                retVal = Resources[key];
            }
            return retVal;
        }

        public static void SetCurrentCulture(string cultureName) {
            if (string.IsNullOrEmpty(cultureName)) {
                return;
            }
            // When no language dictionary is found, the thread culture is left unchanged as well.
            ResourceDictionary dict = GetLanguageDic();
            if (dict != null)
            {
                CultureInfo culture = null;
                // An unknown culture name makes the CultureInfo constructor throw
                // CultureNotFoundException, which is not caught here.
                culture = new CultureInfo(cultureName);
                Thread.CurrentThread.CurrentCulture = culture;
                Console.WriteLine(culture.DisplayName);
                // Builds the source to match, e.g. "zh-CN" becomes "zh-cn\Resources.xaml". The
                // comparison below is ordinal and case-sensitive, so the XAML source must be
                // lowercase and use a backslash.
                string requestedCulture = string.Format("{0}\\Resources.xaml", culture.Name.ToLower());

                var rd = dict.MergedDictionaries.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture)); ;

                // WPF gives later merged dictionaries precedence, so removing and then re-adding
                // moves the culture dictionary to the end, where its keys override earlier ones.
                // Switching back and forth therefore never adds it twice.
                if (rd != null)
                {
                    Resources.MergedDictionaries.Remove(rd);
                    Resources.MergedDictionaries.Add(rd);

                }

            }
        }

        public static void AddCurrentResource(string resourName)
        {
            if (string.IsNullOrEmpty(resourName))
            {
                resourName = "Resources";
            }
            // Frame 1 is the method that called AddCurrentResource, so files are loaded from that
            // caller's assembly; its simple name is the part of the full name before the first
            // comma.
            var callerAssembly =new StackTrace().GetFrame(1).GetMethod().ReflectedType.Assembly.FullName.Split(new char[] { ',' })[0];
            string tempUriType = $"pack://application:,,,/{callerAssembly};component/Languages/";;
            // Without a language dictionary in the application there is nothing to merge into.
            var rds = GetLanguageDic()?.MergedDictionaries;
            if (rds == null)
            {
                return;
            }
            foreach (var item in rds)
            {
                var tmp = item.Source.OriginalString.Split(new char[] { '\\' });
                if (tmp.Count() == 2)
                {
                    if (object.Equals(tmp[1], "Resources.xaml"))
                    {
                        var resourceUri = new Uri(string.Format(tempUriType + "{0}\\{1}.xaml", tmp[0], resourName));

                        try
                        {
                            var nrd = new ResourceDictionary { Source = resourceUri };
                            // Index 0 gives the new file the lowest precedence among that
                            // culture's merged dictionaries, so keys already present there win
                            // over its entries.
                            item.MergedDictionaries.Insert(0,nrd);
                        }
                        catch (System.IO.IOException e)
                        {
                            // A culture whose file raises IOException is logged and skipped, and
                            // the loop goes on with the remaining cultures.
                            LogUtil.Log.Error("Resource File No Found", e);
                        }
                    }
                }
            }
        }

        public static void SetCurrentResource(ResourceDictionary res) {
            currentRes = res;
        }


        /// <summary>
        /// Returns the first merged dictionary whose source contains "Language.xaml", or null if
        /// there is none.
        /// </summary>
        private static ResourceDictionary GetLanguageDic()
        {
            ResourceDictionary result = null;
            try
            {
                foreach (var item in Resources.MergedDictionaries)
                {
                    if(item.Source.OriginalString.Contains("Language.xaml"))
                    {
                        result = item;
                        break;
                    }
                }
            }
            catch(Exception e)
            {
                // Any failure, such as a merged dictionary with no Source, is logged and yields
                // null, which both callers treat as having no language support.
                LogUtil.Log.Error("GetLanguageDic", e);
            }
           
            return result;
        }

        public static bool IsInDesignMode
        {
            get
            {
                try
                {
                    var prop = DesignerProperties.IsInDesignModeProperty;
                    // Reads the default of the property's metadata, which a designer host
                    // overrides; at run time this default is false, and any exception also gives
                    // false.
                    return (bool)DependencyPropertyDescriptor
                        .FromProperty(prop, typeof(DependencyObject))
                        .Metadata.DefaultValue;
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
