/*
 * Reads and writes settings in a JSON file given by a virtual path, by default
 * /usconfig/webconfig.json. Each call reads the whole file through UsKFileTools and parses it into
 * a JObject. Reads walk a dotted key, while writes set a top-level property and save the whole
 * object back. Saving serializes the object and rewrites it indented with four spaces before
 * writing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing.Imaging;
using System.Dynamic;
using System.IO;
using System.Web;
using Us.Standard.BrateBex;

namespace Us.Core.FrameWork.BrateBex
{
    public class UsConfigCore
    {
        #region app配置文件 WebConfig 的新管理
        /// <summary>
        ///读取webconfig.json配置
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string UsAppSettingsGet(string sKey, string sPath = "/usconfig/webconfig.json")
        {

            string sRet = "";
            string jsonContent = UsKFileTools.UsFileReadVirtual(sPath, null).msg;
            // Parsing sits outside the try block, so an unreadable or invalid file throws to the
            // caller instead of giving an empty string.
            JObject jsonObj = JObject.Parse(jsonContent);
            //将带有级别的key值分份，然后根据顺序依次读取
            var rates = sKey.Split(".".ToCharArray());
            // A missing level yields null, so the next indexer or ToString throws; the exception
            // is logged with the key and the empty string is returned.
            try
            {
                if (rates.Length == 1)
                    sRet = jsonObj[rates[0]].ToString();

                if (rates.Length == 2)
                    sRet = jsonObj[rates[0]][rates[1]].ToString();

                if (rates.Length == 3)
                    sRet = jsonObj[rates[0]][rates[1]][rates[2]].ToString();
                if (rates.Length == 4)
                    sRet = jsonObj[rates[0]][rates[1]][rates[2]][rates[3]].ToString();


            }
            catch (Exception e)
            {

                UsKLogTools.E(sKey, e);
            }

            return sRet;
        }

        /// <summary>
        /// 设置appsetting中的值，会同时更改本地和服务器内存值，两者都修改
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static int UsAppSettingsSet(string sKey, string sValue, string sPath = "/usconfig/webconfig.json")
        {

            string jsonContent = UsKFileTools.UsFileReadVirtual(sPath, null).msg;
            JObject jsonObj = JObject.Parse(jsonContent);

            try
            {

                // Only a top-level property is set: a dotted key is stored as one literal name and
                // is not walked as UsAppSettingsGet does.
                jsonObj[sKey] = sValue;//第一个字段（key）最好不要有特殊字符
                if (UsSaveConfig(jsonObj, sPath) != 0) return -1;
            }
            catch (Exception e)
            {

                UsKLogTools.E(sKey, e);
                return -1;
            }
            return 0;

        }

        public static int UsSaveConfig(object json, string sPath = "/usconfig/webconfig.json")
        {
            int iRet = 0;
            string output = "";
            output = JsonConvert.SerializeObject(json);
            output = ConvertJsonString(output);
            iRet = UsKFileTools.UsFileWriteVirtual(sPath, output).result;
            return iRet;
        }

        public static string ConvertJsonString(string str)
        {
            //格式化json字符串
            JsonSerializer serializer = new JsonSerializer();
            TextReader tr = new StringReader(str);
            JsonTextReader jtr = new JsonTextReader(tr);
            // Deserializes without a target type into a generic token only to serialize it again
            // with indentation; text that parses to null, such as the literal null, is returned
            // unchanged.
            object obj = serializer.Deserialize(jtr);
            if (obj != null)
            {
                StringWriter textWriter = new StringWriter();
                JsonTextWriter jsonWriter = new JsonTextWriter(textWriter)
                {
                    Formatting = Newtonsoft.Json.Formatting.Indented,
                    Indentation = 4,
                    IndentChar = ' '
                };
                serializer.Serialize(jsonWriter, obj);
                return textWriter.ToString();
            }
            else
            {
                return str;
            }
        }

        public static void UsAppSettingClearCahe()
        {

        }
    }
    #endregion
}
