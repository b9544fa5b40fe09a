/*
 * Static helpers that use Json.NET to turn objects, DataTables, pagination state and APIResult
 * envelopes into JSON text. They also copy incoming JSON request values onto entity properties by
 * reflection. UserMVCToolsGetJson reads a POST body once, optionally decodes it, and parses it
 * into a string-to-object dictionary, while paging and search values come from URL parameters into
 * PaginationPage. That dictionary is then passed to UsUserMVCToolsDictToEntity or
 * UsUserMVCToolsDictToEntityRTM, which match keys to property names and call UsJSONArrayValue
 * first so that array values are written as one joined value. On the way out, the UsReturn methods
 * fill APIResult and serialize it, and Us_Page_ToJson wraps page rows with a count and a GUID
 * under which the page's SQL is cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Us.Core.FrameWork;
using Us.Standard.BrateBex;
using Us.Standard.BrateBex.Core;
using Us.Standard.BrateBex.Resources;
using System.Data;

using Us.Core.FrameWork.Resources;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.AspNetCore.Http;

using System.Text.Json;

using Us.Core.FrameWork.BrateBex;

namespace Us.Core.FrameWork.BrateBex
{
    /// <summary>
    /// 工具类
    /// </summary>
    public class UsJSONTools
    {

        #region JSON

        /// <summary>
        /// 对象前 小写
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string BrateBexObjectToJSON(object obj,Dictionary<string,string> sDic)
        {
            // Holds the extra members built from sDic. It stays empty when sDic has no entries,
            // and the plain serialization is then returned unchanged.
            string strJSON = "";
            #region BrateBex 类型输出

            // The contract resolver controls how member names are written, and every DateTime is
            // formatted with BasicEntity.UsJSONDate_Entity.
            JsonSerializerSettings jsonsettings = new JsonSerializerSettings();
            jsonsettings.ContractResolver = new LowercaseLeftContractResolver();
            jsonsettings.DateFormatString = BasicEntity.UsJSONDate_Entity;

            string sJSONs = JsonConvert.SerializeObject(obj, Formatting.Indented, jsonsettings);

            #endregion

            // Each sDic entry becomes one extra member. Its key is lowercased and its value is
            // passed through HttpUtility.JavaScriptStringEncode, so quotes and backslashes in the
            // value cannot end the string early. The pieces are joined between the UsConst
            // fragments.
            foreach (var s in sDic)
            {
                 strJSON += UsConst.BrateBex_json_kh + s.Key.ToLower() + UsConst.BrateBex_json + System.Web.HttpUtility.JavaScriptStringEncode(s.Value) + UsConst.BrateBex_json_end;
            }
            // TrimEnd treats BrateBex_json_e as a set of characters rather than a suffix, so every
            // trailing run of those characters is cut from the joined entries.
            strJSON = strJSON.TrimEnd(UsConst.BrateBex_json_e.ToCharArray());

            if(strJSON!="")
            {
                // Reached only when sDic produced entries. Both ends of the serialized text lose
                // any characters in BrateBex_json_end_f; then BrateBex_json_end_h, the extra
                // entries and BrateBex_json_end_f are appended. The final result is assembled by
                // string joining, not by Json.NET.
                sJSONs = sJSONs.Trim(UsConst.BrateBex_json_end_f.ToCharArray());
                sJSONs = sJSONs + UsConst.BrateBex_json_end_h + strJSON + UsConst.BrateBex_json_end_f;

            }
           return sJSONs;

        }

        /// <summary>
        /// 对象前 小写
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string BrateBexObjectToJSON(object obj)
        {
            #region BrateBex 类型输出

            // Uses the same settings as the dictionary overload but appends nothing: indented
            // output, names from LowercaseLeftContractResolver, dates in
            // BasicEntity.UsJSONDate_Entity.
            JsonSerializerSettings jsonsettings = new JsonSerializerSettings();
            jsonsettings.ContractResolver = new LowercaseLeftContractResolver();
            jsonsettings.DateFormatString = BasicEntity.UsJSONDate_Entity;

            string sJSONs = JsonConvert.SerializeObject(obj, Formatting.Indented, jsonsettings);

            #endregion

             return sJSONs;

        }
        /// <summary>
        /// 把实体转成JSON
        /// </summary>
        /// <param name="entity">用于提供属性的实体1</param>
        /// <param name="entity1">用于提供属性的实体2</param>
        /// <returns></returns>
        public static string BrateBexObjectToJSON(object entity, object entity1)
        {

            string rtInfo = "";

            // Merges the properties of both objects into one flat map. Keys are unique, so when
            // both objects yield the same key, the first object's value wins.
            Dictionary<string, string> dict = new Dictionary<string, string>();

            Type t = entity.GetType();

            for (int i = 0; i < t.GetProperties().Length; i++)
            {

                PropertyInfo pro = t.GetProperties()[i];
                // The key drops the first character of the property name and lowercases the rest,
                // e.g. a property FName gives name. A one-letter name gives an empty key.
                string key = pro.Name.Substring(1).ToLower();

                string value = "";
                // A null property value becomes an empty string; anything else is stored as its
                // ToString text, so numbers and dates also end up as strings.
                if (pro.GetValue(entity, null) != null) { value = pro.GetValue(entity, null).ToString(); }

                // Only the first property producing a key is kept. For example, entity.FName = "a"
                // and entity1.XName = "b" both map to name, and the output holds "name":"a".
                if (!dict.ContainsKey(key))
                {
                    dict.Add(key, value);
                }

            }

            // The second object contributes only keys the first one did not already supply.
            t = entity1.GetType();
            for (int i = 0; i < t.GetProperties().Length; i++)
            {

                PropertyInfo pro = t.GetProperties()[i];
                string key = pro.Name.Substring(1).ToLower();

                string value = "";
                if (pro.GetValue(entity1, null) != null) { value = pro.GetValue(entity1, null).ToString(); }

                if (!dict.ContainsKey(key))
                {
                    dict.Add(key, value);
                }

            }


            foreach (KeyValuePair<string, string> kvp in dict)
            {

                // Every value is written as a JSON string after JavaScriptStringEncode escapes it;
                // keys are inserted as they are.
                rtInfo += "\"" + kvp.Key + "\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(kvp.Value) + "\",";

            }


            // Removes the trailing comma after the last pair. With no properties at all, the
            // result is {}.
            rtInfo = rtInfo.TrimEnd(",".ToCharArray());
            rtInfo = "{" + rtInfo + "}";
            return rtInfo;

        }

        /// <summary>
        /// 返回APIResult对象，字符串(带提示)
        /// UsReturnJSON(-9, "添加失败");
        /// </summary>
        /// <param name="Return"></param>
        /// <param name="sModeInfo"></param>
        /// <returns></returns>
        public static string UsReturnJSON(int iReturn, string sModeInfo)
        {

            APIResult rt = new APIResult();
            string rtJSON = "";

            // Code 0 gets the UsConst success suffix. Every other code gets the failure suffix,
            // and the two BasicEntity codes below also get a KRF_Tools resource text appended.
            if (iReturn == 0)
            { sModeInfo = sModeInfo + UsConst.sHTMLSuccessstr; }
            else
            {
                sModeInfo = sModeInfo + UsConst.sHTMLFailstr;

                // Example: UsReturnJSON(BasicEntity.KeyIDIsHave, "Add") yields msg "Add" +
                // sHTMLFailstr + BrateBex_PrimaryKeyExists.
                if (iReturn == BasicEntity.KeyIDIsHave)
                {
                    sModeInfo = sModeInfo + KRF_Tools.BrateBex_PrimaryKeyExists;
                }
                if (iReturn == BasicEntity.NotPowerAdd)
                {
                    sModeInfo = sModeInfo + KRF_Tools.BrateBex_NoOperationPermission;
                }


            }

            rt.result = iReturn;
            rt.msg = sModeInfo;


            // Serialized with Json.NET defaults: no indentation, no contract resolver and no
            // custom date format.
            rtJSON = JsonConvert.SerializeObject(rt);

            return rtJSON;


        }

        /// <summary>
        /// 返回APIResult对象，字符串(带提示,多返回值)
        /// UsReturnJSON(-9, "添加失败");
        /// </summary>
        /// <param name="Return"></param>
        /// <param name="sModeInfo"></param>
        /// <returns></returns>
        public static string UsReturnJSON(int iReturn, string sModeInfo, string sData)
        {

            APIResult rt = new APIResult();
            string rtJSON = "";

            // Same suffix rule as the two-argument overload, but with no extra text for specific
            // codes.
            if (iReturn == 0)
            { sModeInfo = sModeInfo + UsConst.sHTMLSuccessstr; }
            else
            { sModeInfo = sModeInfo + UsConst.sHTMLFailstr; }

            rt.result = iReturn;
            rt.msg = sModeInfo;
            // sData goes in as a string, so JSON text passed here comes out quoted and escaped
            // inside data rather than as nested JSON.
            rt.data = sData;

            rtJSON = JsonConvert.SerializeObject(rt);

            return rtJSON;


        }


        /// <summary>
        /// 返回APIResult对象，字符串(带提示)
        /// UsReturnJSON(-9, "添加失败");
        /// </summary>
        /// <param name="Return"></param>
        /// <param name="sModeInfo"></param>
        /// <returns></returns>
        public static string UsReturnJSONV2(int iReturn, string sModeInfo)
        {

            APIResult rt = new APIResult();
            string rtJSON = "";

            // Unlike UsReturnJSON, msg is stored exactly as given, with no success or failure
            // suffix.
            rt.result = iReturn;
            rt.msg = sModeInfo;


            rtJSON = JsonConvert.SerializeObject(rt);

            return rtJSON;


        }

        /// <summary>
        /// 返回APIResult对象，字符串(带提示,多返回值)
        /// UsReturnJSON(-9, "添加失败");
        /// </summary>
        /// <param name="Return"></param>
        /// <param name="sModeInfo"></param>
        /// <returns></returns>
        public static string UsReturnJSONV2(int iReturn, string sModeInfo, string sData)
        {

            APIResult rt = new APIResult();
            string rtJSON = "";

            rt.result = iReturn;
            rt.msg = sModeInfo;
            // As with the other string overload, JSON text in sData is serialized again as an
            // escaped string value.
            rt.data = sData;

            rtJSON = JsonConvert.SerializeObject(rt);

            return rtJSON;


        }

        /// <summary>
        /// 返回APIResult对象，字符串(带提示,多返回值)
        /// UsReturnJSON(-9, "添加失败");
        /// </summary>
        /// <param name="Return"></param>
        /// <param name="sModeInfo"></param>
        /// <returns></returns>
        public static string UsReturnJSONV2(int iReturn, string sModeInfo, object sData)
        {

            APIResult rt = new APIResult();
            string rtJSON = "";

            rt.result = iReturn;
            rt.msg = sModeInfo;
            // Here Json.NET serializes sData as nested JSON. C# picks this overload over the
            // string one only when the argument's static type is not string.
            rt.data = sData;

            rtJSON = JsonConvert.SerializeObject(rt);

            return rtJSON;


        }

        /// <summary>
        /// BrateBexList 与UserMVCPage 用于接收 的Json 转换为实体或返回对象
        /// vMVC验证，提交增、退、查 form表单调用
        /// 默认不开启XSS
        /// UsUserMVCToolsDictToEntity(dictObj, entity, pPage);
        /// </summary>
        /// <param name="dictObj"></param>
        /// <returns></returns>
        /// 
        public static object UsUserMVCToolsDictToEntity(Dictionary<String, Object> dictObj, object entity, PaginationPage pPage, bool isXss)
        {

            // Each property name without its first character, lowercased, is compared with the
            // lowercased dictionary keys, so case is ignored on both sides. For example, property
            // FUserID matches a key userID.
            Type t = entity.GetType();
            string sKey = "";

            //遍历实体，通过实体名称在dic中键值
            for (int i = 0; i < t.GetProperties().Length; i++)
            {

                PropertyInfo pro = t.GetProperties()[i];
                string key = pro.Name.Substring(1).ToLower();
                string value = "";

                foreach (KeyValuePair<String, Object> kvp in dictObj)
                {
                    sKey = kvp.Key.ToLower();

                    if (key == sKey)
                    {
                        try
                        {
                            // A null value uses continue, which moves to the next dictionary entry
                            // instead of reaching break. Another key that lowercases to the same
                            // text can therefore still set the property; otherwise the property
                            // keeps its current value.
                            if (kvp.Value == null) { continue; }

                            // UsJSONArrayValue joins and writes array values itself, so only
                            // non-array values take the string path below.
                            if (UsJSONArrayValue(kvp.Value, pro, entity))
                            {

                            }
                            else
                            {
                                // Values are always written as trimmed strings, so the property
                                // must accept a string. For other property types SetValue throws,
                                // the catch passes the exception to UsKLogTools.E with the
                                // property name, and the property is left unchanged.
                                value = kvp.Value.ToString().Trim();

                                // Ext_UsBadCharHTMLBasic runs only when isXss is true; callers
                                // passing false get the raw trimmed text.
                                if (isXss) { value = value.Ext_UsBadCharHTMLBasic(); }
                                pro.SetValue(entity, value, null);
                            }

                        }
                        catch (Exception rs)
                        {
                            UsKLogTools.E(pro.Name, rs);
                        }
                        // Stops after the first non-null match has been handled or has thrown, so
                        // each property is set at most once per call.
                        break;
                    }

                }
            }

            // With a page object, FUserID and FDeptID are filled from pPage.sMVCUserID and
            // pPage.sMVCOID only when they are null or their ToString is empty. A value supplied
            // in the request therefore takes precedence. These properties are found by their exact
            // names, not through the lowercase matching above.
            if (null != pPage)
            {



                #region 使用分页获取MVC用户信息
                //获取用户信息
                PropertyInfo infoUserID = entity.GetType().GetProperty("FUserID");

                if (null != infoUserID)
                {
                    object objUserID = entity.GetType().GetProperty("FUserID").GetValue(entity, null);
                    if (objUserID == null || string.IsNullOrEmpty(objUserID.ToString()))
                    {
                        // The page value is assigned directly, so the property type must accept
                        // it. A mismatch throws to the caller, since this block has no try.
                        entity.GetType().GetProperty("FUserID").SetValue(entity, pPage.sMVCUserID, null);
                    }
                }

                PropertyInfo infoDeptID = entity.GetType().GetProperty("FDeptID");
                if (null != infoDeptID)
                {
                    object objDeptID = entity.GetType().GetProperty("FDeptID").GetValue(entity, null);
                    if (objDeptID == null || string.IsNullOrEmpty(objDeptID.ToString()))
                    {
                        entity.GetType().GetProperty("FDeptID").SetValue(entity, pPage.sMVCOID, null);
                    }

                }


                #endregion

            }


            return entity;


        }



        /// <summary>
        /// BrateBexList 与UserMVCPage 用于接收 的Json 转换为实体或返回对象
        /// vMVC验证，提交增、退、查 form表单调用
        /// 默认不开启XSS
        /// UsUserMVCToolsDictToEntity(dictObj, entity, pPage);
        /// </summary>
        /// <param name="dictObj"></param>
        /// <returns></returns>
        /// 
        public static object UsUserMVCToolsDictToEntityRTM(Dictionary<String, Object> dictObj, object entity, PaginationPage pPage, bool isXss)
        {

            // Unlike UsUserMVCToolsDictToEntity, the whole property name is matched (lowercased,
            // first character kept), and values are converted to the property's type instead of
            // always being written as strings.
            Type t = entity.GetType();
            string sKey = "";

            //遍历实体，通过实体名称在dic中键值
            for (int i = 0; i < t.GetProperties().Length; i++)
            {

                PropertyInfo pro = t.GetProperties()[i];
                string key = pro.Name.ToLower();

                // The conversion is chosen by searching the lowercased full type name for
                // fragments in a fixed order: int, double, decimal or single, bool, string, date.
                // For example, System.Int32 becomes system.int32 and takes the int branch, while
                // System.Single takes the decimal branch and is cast to float.
                string sProValueType = pro.PropertyType.FullName.ToLower();

                foreach (KeyValuePair<String, Object> kvp in dictObj)
                {
                    sKey = kvp.Key.ToLower();

                    if (key == sKey)
                    {
                        try
                        {
                            // A null dictionary value throws inside UsJSONArrayValue when it calls
                            // GetType. The catch passes the exception to UsKLogTools.E, and the
                            // property keeps its value.
                            if (UsJSONArrayValue(kvp.Value, pro, entity))
                            {

                            }
                            else
                            {

                                object oValue = kvp.Value;

                                //为整数
                                if (sProValueType.IndexOf("int") >= 0)
                                {
                                    int iValue = oValue.Ext_IsDBNull().Ext_ToInt();
                                    pro.SetValue(entity, iValue, null);
                                }

                                //浮点
                                else if (sProValueType.IndexOf("double") >= 0)
                                {
                                    double dValue = Convert.ToDouble(oValue);
                                    pro.SetValue(entity, dValue, null);
                                }

                                //浮点
                                else if (sProValueType.IndexOf("decimal") >= 0 || sProValueType.IndexOf("single") >= 0)
                                {
                                    decimal dValue = Convert.ToDecimal(oValue);
                                    // Single values pass through decimal and are cast to float so
                                    // that SetValue receives the exact type, e.g. 1.5 becomes 1.5m
                                    // and then 1.5f.
                                    pro.SetValue(entity, sProValueType.IndexOf("single") >= 0 ? (object)(float)dValue : dValue, null);
                                }

                                //布尔
                                else if (sProValueType.IndexOf("bool") >= 0)
                                {
                                    bool bValue = oValue.Ext_IsDBNull().UsK_GetValue();
                                    pro.SetValue(entity, bValue, null);
                                }

                                //字符串
                                else if (sProValueType.IndexOf("string") >= 0)
                                {
                                    // As in the other mapper, strings are trimmed, and sanitized
                                    // only when isXss is true.
                                    string sValue = oValue.Ext_IsDBNull().Trim();
                                    if (isXss) { sValue = sValue.Ext_UsBadCharHTMLBasic(); }
                                    pro.SetValue(entity, sValue, null);


                                }
                                else if (sProValueType.IndexOf("date") >= 0)
                                {

                                    // The date is set only when Ext_ToDateTime gives something
                                    // other than DateTime.MinValue, so a value that yields
                                    // MinValue leaves the property as it was.
                                    if (oValue.Ext_IsDBNull().Ext_ToDateTime() != DateTime.MinValue)
                                    {

                                        pro.SetValue(entity, oValue.Ext_IsDBNull().Ext_ToDateTime(), null);


                                    }

                                }

                                else
                                {
                                    // Any other type receives the raw dictionary value. SetValue
                                    // throws when its type does not fit, and the catch absorbs it.
                                    pro.SetValue(entity, oValue, null);
                                }


                            }

                        }
                        catch (Exception rs)
                        {
                            UsKLogTools.E(pro.Name, rs);
                        }
                        break;
                    }

                }
            }


            #region 使用分页获取MVC用户信息
            //获取用户信息
            PropertyInfo infoUserID = entity.GetType().GetProperty("FUserID");

            // This block has no null check on pPage, so pPage must be non-null whenever the entity
            // has an empty FUserID or FDeptID.
            if (null != infoUserID)
            {
                object objUserID = entity.GetType().GetProperty("FUserID").GetValue(entity, null);
                if (objUserID == null || string.IsNullOrEmpty(objUserID.ToString()))
                {
                    entity.GetType().GetProperty("FUserID").SetValue(entity, pPage.sMVCUserID, null);
                }
            }

            PropertyInfo infoDeptID = entity.GetType().GetProperty("FDeptID");
            if (null != infoDeptID)
            {
                object objDeptID = entity.GetType().GetProperty("FDeptID").GetValue(entity, null);
                if (objDeptID == null || string.IsNullOrEmpty(objDeptID.ToString()))
                {
                    entity.GetType().GetProperty("FDeptID").SetValue(entity, pPage.sMVCOID, null);
                }

            }


            #endregion

            return entity;


        }

        /// <summary>
        /// Json转为数组 Exp:Ugrop数组
        /// </summary>
        /// <param name="oentityvalue"></param>
        /// <param name="Pro"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static bool UsJSONArrayValue(object oentityvalue, PropertyInfo Pro, object entity)
        {

            // Handles arrays from either JSON library. A Newtonsoft JArray is detected by
            // comparing the lowercased type name with BasicEntity.JArray; a System.Text.Json
            // JsonElement is detected when its ValueKind is Array.
            List<string> listStr = new List<string>();
            string sItemValueType = oentityvalue.GetType().Name.ToLower();

            //为ArrayContent
            if (sItemValueType == BasicEntity.JArray)
            {

                Newtonsoft.Json.Linq.JArray jUserVs = (Newtonsoft.Json.Linq.JArray)oentityvalue;

                foreach (var Store in jUserVs)
                {
                    // Each element's ToString text is collected. For string elements this is the
                    // bare value; for nested objects or arrays it is their JSON text.
                    listStr.Add(Store.ToString());
                }

                // The list is joined by ToNUString with UsConst.OP_regex_split1 and written as one
                // value, so the target property must accept that result.
                Pro.SetValue(entity, listStr.ToNUString(UsConst.OP_regex_split1), null);
                // Returning true tells the caller the property is already set and must not be
                // written again.
                return true;

            }
            else if (oentityvalue is JsonElement)
            {

                JsonElement json = (JsonElement)oentityvalue;

                if (json.ValueKind == JsonValueKind.Array)
                {

                    foreach (var Store in json.EnumerateArray() )
                    {
                        listStr.Add(Store.ToString());
                    }

                    Pro.SetValue(entity, listStr.ToNUString(UsConst.OP_regex_split1), null);
                    return true;

                }

            }

            // Returns false for every non-array value, including a JsonElement of another kind,
            // and the caller then writes the value itself.
            return false;

        }

        /// <summary>
        /// Json转为JObject
        /// jouser["frolekeyid"]
        /// </summary>
        /// UsJSONValue(jouser, "frolekeyid");
        /// <param name="jobj"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public static string UsJSONGetKey(Newtonsoft.Json.Linq.JObject jobj, string sKey)
        {

            // Returns an empty string when the key is absent; the lookup uses sKey as given, with
            // no case folding here.
            string sValue = "";
            if (jobj.Property(sKey) != null)
            {
                sValue = jobj[sKey].ToString();
            }

            // Quote characters are trimmed from both ends, then whitespace, so a string value with
            // surrounding spaces comes back bare. For an object or array, its JSON text is
            // returned with only the outer quotes and whitespace removed.
            sValue = sValue.Trim("\"".ToCharArray());
            sValue = sValue.Trim();

            return sValue;

        }

        /// <summary>
        /// V并发返回获所有信息，JSON串，有返还True，无返回False
        /// 与UsJSONTools.UserMVCToolsGetRequest获取的Post有区别者替换Net包
        /// UserMVCToolsGetJsonSys
        /// </summary>
        /// <returns></returns>
        /// 
        public static Dictionary<string, object> UserMVCToolsGetJson(HttpRequest Request, PaginationPage pPage, ref string USJsonStr)
        {

            Dictionary<string, object> dictRequest = new Dictionary<string, object>();
            // Any non-POST request returns the empty dictionary here. This early return also skips
            // the paging setup, so pPage is filled only for POST.
            if (!HttpMethods.IsPost(Request.Method)) return dictRequest;

            #region 赋值全局返回json

            // EnableBuffering makes the body seekable. The reader is opened with leaveOpen true,
            // and Position is reset before and after reading, so later code can read the same body
            // again.
            Request.EnableBuffering();
            string sJSON;

            using (var reader = new StreamReader(Request.Body, Encoding.UTF8, false, 1024, true))
            {
                Request.Body.Position = 0;
                // Waits synchronously on the async read, so the calling thread blocks until the
                // whole body is read.
                sJSON = reader.ReadToEndAsync().GetAwaiter().GetResult();
            }

            Request.Body.Position = 0;

            // The caller receives the raw body through USJsonStr; it is replaced by the decoded
            // text only on the USBase64 path.
            USJsonStr = sJSON;

            if (!string.IsNullOrEmpty(sJSON))
            {

                try
                {
                    //长度大于3时判断是否加密Body流
                    if (sJSON.Length > 3)
                    {

                        //从url中传入USBase64变量判断加密开关
                        string sCheck = UsURLTools.UsGetURLParaCore("USBase64", "0", true);

                        // Bodies of three characters or fewer are never parsed and return an empty
                        // dictionary. For longer bodies, a USBase64 URL parameter of 1 sends the
                        // body through UsKBase64Tools.Decrypt before parsing.
                        if (sCheck == "1")
                        {
                            UsKLogTools.D("USBase64.Decrypt.JsonStr1-> " + sJSON);

                            sJSON = UsKBase64Tools.Decrypt(sJSON);
                            USJsonStr = sJSON;

                            dictRequest = ParseJsonToDictionary(sJSON);

                        }

                        else
                        {

                            // Without USBase64, a body whose first three characters equal
                            // UsConst.UsK is left unparsed and the dictionary stays empty; any
                            // other body is parsed.
                            string sCheckHead = sJSON.Substring(0, 3);
                            if (sCheckHead != UsConst.UsK)
                            {
                                //非USK判断JSON
                                dictRequest = ParseJsonToDictionary(sJSON);
                                UsKLogTools.D("GetRequestStreamPostToJson2-> " + sJSON);
                            }



                        }
                    }



                }
                catch
                {
                    // Any exception from decoding or parsing is swallowed after the body is passed
                    // to UsKLogTools.D, and the request continues with whatever dictionary was
                    // built.
                    UsKLogTools.D("GetRequestStreamPostToJson3-> " + sJSON);
                }

            }

            #endregion

            #region 赋值ess

            // The page URL parameter is read as a record offset and converted to a 1-based page
            // number. With page=30 and limit=15, integer division gives 30 / 15 = 2, and adding 1
            // gives page 3.
            pPage.iPageIndex = UsURLTools.UsGetURLParaCore("page", "0", true).Ext_ToInt();
            int isize = UsURLTools.UsGetURLParaCore("limit", "0", true).Ext_ToInt();
            // A missing or zero limit falls back to 10, which also prevents division by zero, so
            // page=0 yields page 1.
            if (isize == 0)
            {
                isize = 10;
            }

            //由记录数和页面数
            int iPage = pPage.iPageIndex / isize;
            iPage++;
            pPage.iPageIndex = iPage;
            pPage.iPageSize = isize;

            pPage.sSearch = UsURLTools.UsGetURLParaCore("search", "", true);
            pPage.sOrder = UsURLTools.UsGetURLParaCore("order", "", true);
            pPage.sKeyID = UsURLTools.UsGetURLParaCore("keyid", "", true);

            #endregion

            #region BadChar

            // Search, order and key id come from the URL, not the body, and pass through
            // UsSQLTools.UsBadChar before being stored back on pPage.
            pPage.sSearch = UsSQLTools.UsBadChar(pPage.sSearch);
            pPage.sOrder = UsSQLTools.UsBadChar(pPage.sOrder);
            pPage.sKeyID = UsSQLTools.UsBadChar(pPage.sKeyID);

            #endregion

            return dictRequest;
        }


        /// <summary>
        /// JSON字符串转为字典
        /// </summary>
        /// <param name="sJSON"></param>
        /// <returns></returns>
        private static Dictionary<string, object> ParseJsonToDictionary(string sJSON)
        {
            Dictionary<string, object> dictRequest = new Dictionary<string, object>();
            string sJSONhead = "";

            {
                // Returns an empty dictionary unless the first character equals UsConst.sLXL. The
                // only caller passes bodies longer than three characters, so Substring(0, 1)
                // always has a character to read.
                sJSONhead = sJSON.Substring(0, 1);
                if (sJSONhead == UsConst.sLXL)
                { 
                    try
                    {
                      dictRequest = UsKJSONTools.DeserializeObject<Dictionary<string, object>>(sJSON);
                    }
                    catch (Exception e)
                    {
                        
                        // On a deserialization failure, the method name plus the body goes to
                        // UsKLogTools.E, and the empty dictionary is returned instead of throwing.
                        UsKLogTools.E(System.Reflection.MethodBase.GetCurrentMethod().Name + sJSON, e);
                    }

                }
            }

            return dictRequest;

        }


        /// <summary>
        /// DataTable转为Json
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string BrateBexDataTableToJSON(DataTable dt)
        {

            JsonSerializerSettings jsonsettings = new JsonSerializerSettings();
            // DataTable output uses LowercaseContractResolver for names and
            // BasicEntity.UsJSONDate_Entity for dates.
            jsonsettings.ContractResolver = new LowercaseContractResolver();
            jsonsettings.DateFormatString = BasicEntity.UsJSONDate_Entity;

            string rtJson = JsonConvert.SerializeObject(dt, Formatting.Indented, jsonsettings);

            return rtJson;


        }

        /// <summary>
        /// DataRow转为Json
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string BrateBexDataTableToJSON(DataRow dt)
        {
            JsonSerializerSettings jsonsettings = new JsonSerializerSettings();
            jsonsettings.ContractResolver = new LowercaseContractResolver();
            // The DataRow overload formats dates with UsConst.BrateBexDateFmtRst, not the format
            // the DataTable overload uses, so the same DateTime can come out differently from the
            // two.
            jsonsettings.DateFormatString = UsConst.BrateBexDateFmtRst;

            string rtJson = JsonConvert.SerializeObject(dt, Formatting.Indented, jsonsettings);

            return rtJson;

        }

        /// <summary>
        /// Json字符串转为实体
        /// DeserializeObject JSON to object,只能转成标准的JSON字符串
        /// DeserializeJsonToObject<Us_Tittle_Info>
        /// </summary>
        /// <param name="json">JSON</param>
        /// <typeparam name="T">T</typeparam>
        /// <returns>对象</returns>
        public static T DeserializeJsonToObject<T>(string json) where T : class
        {
            Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
            StringReader sr = new StringReader(json);
            object o = serializer.Deserialize(new JsonTextReader(sr), typeof(T));
            // The as cast returns null both for a JSON null and whenever the deserialized result
            // is not a T.
            T t = o as T;
            return t;
        }

        /// <summary>
        /// URL转为JOSN StringByGet
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string BrateBexObjToJSON(Object obj, bool isNoLeft = false)
        {

            JsonSerializerSettings jsonsettings = new JsonSerializerSettings();
            jsonsettings.ContractResolver = new  LowercaseContractResolver();
            // LowercaseContractResolver is the default, and isNoLeft true swaps in
            // LowercaseLeftContractResolver. No date format is set, so dates use Json.NET's
            // default ISO 8601 output.
            if(isNoLeft)
            {
                jsonsettings.ContractResolver = new LowercaseLeftContractResolver();
            }
            string sJSON = JsonConvert.SerializeObject(obj, Formatting.Indented, jsonsettings);

            return sJSON;
        }

        /// <summary>
        /// Ztree自定义返回字符串封装
        /// sRtJSON = UsJSONTools.UsZtreeJoin(sRtJSON);
        /// </summary>
        /// <param name="sList"></param>
        /// <returns></returns>
        public static string UsZtreeJoin(string sList)
        {
            string sRet = "";
            // The asterisk placeholder in the template is replaced by sList. The result uses
            // unquoted keys and single-quoted strings, so it is JavaScript object-literal text
            // rather than strict JSON.
            string sJson = "[{name:'" + UsConst.sHTMLRootOrgstr + "',children:[*]}]";

            sRet = sJson.Replace("*", sList);

            return sRet;
        }

        /// <summary>
        /// 枚举用JSON返回
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string SerializeObject(object obj)
        {

            // Plain Json.NET defaults: no resolver, no indentation, default date format.
            return JsonConvert.SerializeObject(obj);
        }



        /// <summary>
        /// BrateBexList 与UserMVCPage 用于接收 的Json 转换为实体或返回对象
        /// vMVC验证，提交增、退、查、充 JS调用
        /// Post用于接收JS的 JSON 对象
        /// UsUserMVCToolsDictToEntity_NoLeft(dictObj, entity);
        /// </summary>
        /// <param name="dictObj"></param>
        /// <returns></returns>

        public static void UsUserMVCToolsDictToEntity_NoLeft(string sJSON, object entity, bool isXss = false)
        {

            // Newtonsoft turns nested arrays into JArray and nested objects into JObject, so
            // arrays reach UsJSONArrayValue. With pPage null, FUserID and FDeptID are not filled.
            Dictionary<String, Object> dictObj = JsonConvert.DeserializeObject<Dictionary<String, Object>>(sJSON);

            UsUserMVCToolsDictToEntity(dictObj, entity, null, isXss);

        }

        /// <summary>
        /// 任意JSON字符串，转为DataTable
        /// </summary>
        public static DataTable UsStringTODataTable(string sJSON)
        {

            // Returns null when the text is not a JSON array or the array is empty; text that is
            // not JSON at all makes DeserializeObject throw.
            JArray jsonArray = JsonConvert.DeserializeObject(sJSON) as JArray;
            if (jsonArray != null && jsonArray.Count > 0)
            {

                //注意是object类型
                DataTable dataTable = new DataTable();
                //use the first row to add columns to DataTable.
                JObject o = jsonArray[0] as JObject;
                // Columns come from the first element's property names, so that element must be an
                // object. Columns.Add(name) creates string columns, so every cell holds text.
                foreach (JToken t in o.AsEnumerable<JToken>())
                {
                    String columnName = ((JProperty)t).Name;
                    dataTable.Columns.Add(columnName);
                }
                //Adding the Rows
                for (int i = 0; i < jsonArray.Count; i++)
                {
                    DataRow dataRow = dataTable.NewRow();
                    JObject jrow = jsonArray[i] as JObject;
                    foreach (JToken jp in jrow.AsEnumerable<JToken>())
                    {
                        string columnName = ((JProperty)jp).Name;
                        string columnValue = ((JProperty)jp).Value.ToString();
                        // Later rows may add columns the first row lacked; rows added earlier hold
                        // DBNull in those columns. Each cell gets Value.ToString, which is the
                        // JSON text for nested objects or arrays.
                        if (!dataTable.Columns.Contains(columnName)) dataTable.Columns.Add(columnName);
                        dataRow[columnName] = columnValue;
                    }
                    dataTable.Rows.Add(dataRow);
                } return dataTable;
            }

            else return null;



        }

        /// <summary>
        /// API_方法接口返回类
        /// 是一个属性类
        /// return UsReturnAPIResult(ku_r);
        /// </summary>
        /// <param name="r">返回对象</param>
        /// <param name="dFormat">日期格式</param>
        /// <returns></returns>
        public static string UsReturnAPIResult(APIResult r, UsDateToolsFormat dFormat = UsDateToolsFormat.yyyy_MM_dd_HH_mm_ss)
        {
            string rtJSON = "";

            #region 输出JSON

            JsonSerializerSettings jsonsettings = new JsonSerializerSettings();

            // Only the date format is set, from dFormat through
            // UsKDateTools.BrateBexGetDateFormatStr. No contract resolver is set, so APIResult
            // members use Json.NET's default naming.
            jsonsettings.DateFormatString = UsKDateTools.BrateBexGetDateFormatStr(dFormat);

            rtJSON = JsonConvert.SerializeObject(r, Formatting.Indented, jsonsettings);

            #endregion

            return rtJSON;

        }

        /// <summary>
        /// 返回API封装类,全英文类型
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public static string UsReturnAPIResultEntity(APIResult r, bool isRemoveLeftOne = true, bool isToLowerStr = true)
        {
            string rtJSON = "";

            #region 过滤出实体
            // Only data is reshaped: it is serialized with Us_LeftContractResolver using the two
            // flags, parsed back into a JObject and stored again in r.data. The caller's APIResult
            // is therefore modified.
            object oJObj = r.data;

            if (oJObj != null)
            {
                JsonSerializerSettings jsonsettings = new JsonSerializerSettings();
                jsonsettings.ContractResolver = new Us_LeftContractResolver() { isRemoveLeftOne = isRemoveLeftOne, isToLowerStr = isToLowerStr };
                jsonsettings.DateFormatString = BasicEntity.UsJSONDate_Entity;

                string sJSON = JsonConvert.SerializeObject(oJObj, Formatting.Indented, jsonsettings);

                try
                {
                    // JObject.Parse accepts only a JSON object. When data serializes to an array
                    // or a plain value, the exception goes to UsKLogTools.E and r.data keeps the
                    // original object, which is then serialized with default naming.
                    JObject jObj = JObject.Parse(sJSON);

                    r.data = jObj;

                }
                catch (Exception e)
                {
                    UsKLogTools.E(MethodBase.GetCurrentMethod().Name, e);
                }

            }
            #endregion

            // The envelope is written by UsReturnAPIResult with its default yyyy_MM_dd_HH_mm_ss
            // date format.
            rtJSON = UsReturnAPIResult(r);

            return rtJSON;

        }


        /// <summary>
        /// ApiMode   p返回，(由于接口返回是空，无result和msg,直接return进来的)
        /// </summary>
        /// <param name="r">UsRtPrimary</param>
        /// <param name="sModeInfo"></param>
        /// <returns></returns>
        public static string UsReturnAPIResult(APIResult r,string sModeInfo)
        {


            // msg is sModeInfo plus a KRS_Common success or failure text. For a failure code other
            // than the two BasicEntity codes, the existing r.msg is appended: result -1, msg "x"
            // and sModeInfo "Save" give "Save" + HTML_Fail + "x".
            if (r.result == 0)
            { sModeInfo = sModeInfo + KRS_Common.HTML_Success; }
            else
            {
                sModeInfo = sModeInfo + KRS_Common.HTML_Fail;

                if (r.result == BasicEntity.KeyIDIsHave)
                { sModeInfo = sModeInfo + KRF_Tools.BrateBex_PrimaryKeyExists; }

                else if (r.result == BasicEntity.NotPowerAdd)
                { sModeInfo = sModeInfo + KRF_Tools.BrateBex_NoOperationPermission; }
                else {
                    sModeInfo = sModeInfo + r.msg;
                }

            }


            // Overwrites msg on the caller's object before serializing it.
            r.msg = sModeInfo;



            return UsReturnAPIResult(r);

        }

        /// <summary>
        /// 并实现data函数处理
        /// </summary>
        /// <param name="r"></param>
        /// <param name="sDic"></param>
        /// <param name="isRemoveLeftOne"></param>
        /// <param name="isToLowerStr"></param>
        /// <returns></returns>
        public static string UsReturnAPIResultEntity(APIResult r, Dictionary<string, string> sDic, bool isRemoveLeftOne = true, bool isToLowerStr = true)
        {
            string rtJSON = "";

            #region 过滤出实体
            object oJObj = r.data;

            if (oJObj != null)
            {
                JsonSerializerSettings jsonsettings = new JsonSerializerSettings();
                jsonsettings.ContractResolver = new Us_LeftContractResolver() { isRemoveLeftOne = isRemoveLeftOne, isToLowerStr = isToLowerStr };
                jsonsettings.DateFormatString = BasicEntity.UsJSONDate_Entity;

                string sJSON = JsonConvert.SerializeObject(oJObj, Formatting.Indented, jsonsettings);

                try
                {
                    JObject jObj = JObject.Parse(sJSON);

                    // Runs only if Parse succeeded. Each sDic entry is added with a lowercased
                    // key, replacing any member of that name from data; e.g. sDic {"Total":"5"}
                    // sets total to the string 5.
                    foreach (KeyValuePair<string, string> kvp in sDic)
                    {
                        string sKey = kvp.Key.ToLower();

                        if (!jObj.ContainsKey(sKey))
                        {
                            jObj.Add(sKey, kvp.Value);
                        }
                        else
                        {
                            jObj[sKey] = kvp.Value;
                        }
                    }

                    r.data = jObj;

                }
                catch (Exception e)
                {
                    UsKLogTools.E(MethodBase.GetCurrentMethod().Name, e);
                }

            }
            #endregion

            // Unlike the other UsReturnAPIResultEntity overload, the envelope is serialized with
            // Json.NET defaults rather than through UsReturnAPIResult, so no indentation or custom
            // date format applies outside data.
            rtJSON = JsonConvert.SerializeObject(r);

            return rtJSON;

        }





        /// <summary>
        /// BrateBexPageToJson
        /// 分页转Json
        /// </summary>
        /// <param name="pPage">分页实体</param>
        /// <param name="sAdd">sAdd为附加参数，非必要参数（用于 1:3 1&2:3 等参数返回）</param>
        /// <param name="isSessionData">是否为存储Session的数据结果，是为不返回</param>
        /// <returns></returns>
        public static string BrateBexPageToJson(PaginationPage pPage, string sAdd = "", bool isSessionData = false, APIResult api = null)
        {
            // Forwards to the four-argument Us_Page_ToJson with the long date-time format.
            return Us_Page_ToJson(pPage, isSessionData, api, UsDateToolsFormat.yyyy_MM_dd_HH_mm_ss);
        }


        /// <summary>
        /// 定义Page输出JSON
        /// 输出JSON公共,/TaskController/Taskchoice.htm
        /// 从后台调用前台
        /// Page_ToJson(pPage);
        /// </summary>
        /// <param name="pPage"></param>
        /// <returns></returns>

        public static string Us_Page_ToJson(PaginationPage pPage, APIResult api = null)
        {

            return Us_Page_ToJson(pPage, false, api, UsDateToolsFormat.yyyy_MM_dd_HH_mm_ss);
        }


        public static string Us_Page_ToJson_Short(PaginationPage pPage, APIResult api = null)
        {

            // Same as Us_Page_ToJson except that dates use the yyyyMMdd format choice.
            return Us_Page_ToJson(pPage, false, api, UsDateToolsFormat.yyyyMMdd);
        }

        /// <summary>
        /// 定义Page输出JSON
        /// 输出JSON公共,兼容新版参数 DateFormat,为简单用，先方法级别实现
        /// </summary>
        /// <param name="pPage"></param>
        /// <returns></returns>
        public static string Us_Page_ToJson(PaginationPage pPage, bool issessiondata = false, APIResult api = null, UsDateToolsFormat dFormat = UsDateToolsFormat.yyyyMMdd)
        {
            #region Strom
            PaginationJSON rt = new PaginationJSON();

            rt.data = pPage.dt;
            rt.count = pPage.iRecordCount;
            rt.code = 0;
            // msg starts as a lowercased 32-character GUID. When the page is not session data and
            // carries SQL, that GUID is the key under which pPage.sSQL is stored by
            // UsKCacheTools.UsSetCache with 120, so the client receives the cache key in msg.
            rt.msg = UsKGUIDTools.UsGetGUID(32).ToLower();
            rt.page = pPage.iPageIndex;
            rt.pagesize = pPage.iPageSize;

            if (issessiondata)
            {
                // Session-data pages return an empty msg and cache nothing.
                rt.msg = "";
            }
            else
            {
                if (!string.IsNullOrEmpty(pPage.sSQL))
                {
                    UsKCacheTools.UsSetCache(rt.msg, pPage.sSQL, 120);
                }
            }


            if (api != null)
            {
                // A non-zero api.result replaces code and msg, so the cache key is missing from
                // the output even though the SQL was already cached under it.
                if (api.result != 0)
                {
                    rt.code = api.result;
                    rt.msg = api.msg;
                }

            }
            #endregion

            #region 输出JSON
            JsonSerializerSettings jsonsettings = new JsonSerializerSettings();

            // Names go through LowercaseContractResolver and dates use the format chosen by
            // dFormat; pPage.dt is serialized as the data member.
            jsonsettings.ContractResolver = new LowercaseContractResolver();

            jsonsettings.DateFormatString = UsKDateTools.BrateBexGetDateFormatStr(dFormat);
            string sJSON = JsonConvert.SerializeObject(rt, Formatting.Indented, jsonsettings);

            #endregion

            return sJSON;
        }


        #endregion

    }
}
