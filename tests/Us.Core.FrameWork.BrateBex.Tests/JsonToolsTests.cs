/*
 * Fixes the expected behaviour of UsJSONTools, which turns entities, dictionaries, DataTables and
 * pages into JSON and turns request bodies and dictionaries back into entities. Person uses
 * prefixed names (sName, iAge), so the tests can show that names come out with the prefix dropped
 * and in lower case (name, age), and that unprefixed keys still find those properties. Typed has
 * plain names of several types for the conversion test. Requests are built by TestRequest.New from
 * a query, a method and a body.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Us.Core.FrameWork;
using Us.Core.FrameWork.BrateBex;
using Us.Core.FrameWork.Resources;
using Us.Standard.BrateBex;
using Xunit;

namespace Us.Core.FrameWork.BrateBex.Tests
{
    public class JsonToolsTests
    {
        /// <summary>
        /// FUserID is not filled from the input. It is filled from PaginationPage.sMVCUserID, as
        /// the dictionary test shows.
        /// </summary>
        public class Person
        {
            public string sName { get; set; }
            public int iAge { get; set; }
            public string sRoles { get; set; }
            public string FUserID { get; set; }
        }

        public class Typed
        {
            public int Age { get; set; }
            public double Score { get; set; }
            public bool Active { get; set; }
            public string Name { get; set; }
            public string Tags { get; set; }
            public float Ratio { get; set; }
            public DateTime Day { get; set; }
        }

        [Fact]
        public void Object_and_extra_keys_make_one_valid_json_object()
        {
            // Extra keys are merged into the entity's object and lower-cased ("Extra" becomes
            // "extra"). Their quotes and backslashes are escaped, so the whole result still
            // parses.
            var json = UsJSONTools.BrateBexObjectToJSON(new Person { sName = "张三", iAge = 18 },
                new Dictionary<string, string> { ["Extra"] = "x", ["Other"] = "y\"\\" });

            var jo = JObject.Parse(json);
            Assert.Equal("张三", (string)jo["name"]);
            Assert.Equal(18, (int)jo["age"]);
            Assert.Equal("x", (string)jo["extra"]);
            Assert.Equal("y\"\\", (string)jo["other"]);
            Assert.Equal("张三", (string)JObject.Parse(UsJSONTools.BrateBexObjectToJSON(new Person { sName = "张三" }))["name"]);
            // When the extras come as an object, the entity's own sName "a" wins over the extra
            // sName "b". New keys are still added with their quote and newline escaped.
            var merged = JObject.Parse(UsJSONTools.BrateBexObjectToJSON(new Person { sName = "a" }, new { sName = "b", sCity = "c\"\n" }));
            Assert.Equal("a", (string)merged["name"]);
            Assert.Equal("c\"\n", (string)merged["city"]);
        }

        [Fact]
        public void Return_json_adds_the_outcome_and_the_known_failure_reasons()
        {
            // Code 0 appends the success word to the action: "保存" becomes "保存成功".
            Assert.Equal("保存成功", JObject.Parse(UsJSONTools.UsReturnJSON(0, "保存"))["msg"]);
            // KeyIDIsHave appends the failure word and then the primary-key reason text.
            var keyExists = JObject.Parse(UsJSONTools.UsReturnJSON(BasicEntity.KeyIDIsHave, "保存"));
            Assert.Equal("保存失败" + KRF_Tools.BrateBex_PrimaryKeyExists, (string)keyExists["msg"]);
            // For any other code, the third argument is put under "data".
            Assert.Equal("d", JObject.Parse(UsJSONTools.UsReturnJSON(-9, "保存", "d"))["data"]);
            // For the same code, UsReturnJSONV2 leaves msg as the bare action.
            Assert.Equal("保存", JObject.Parse(UsJSONTools.UsReturnJSONV2(-9, "保存", new { a = 1 }))["msg"]);

            // DateTime data is written as "yyyy-MM-dd HH:mm:ss" rather than in the default ISO
            // form.
            var api = JObject.Parse(UsJSONTools.UsReturnAPIResult(new APIResult { result = 0, data = new DateTime(2026, 1, 2, 3, 4, 5) }));
            Assert.Equal("2026-01-02 03:04:05", (string)api["data"]);
            // For a failed result the message is built as action + failure word + the result's own
            // msg.
            var failed = JObject.Parse(UsJSONTools.UsReturnAPIResult(new APIResult { result = -9, msg = "磁盘已满" }, "保存"));
            Assert.Equal("保存失败磁盘已满", (string)failed["msg"]);
            // The permission code ends the message with the no-permission text, whatever msg was
            // set to.
            var denied = JObject.Parse(UsJSONTools.UsReturnAPIResult(new APIResult { result = BasicEntity.NotPowerAdd, msg = "x" }, "保存"));
            Assert.EndsWith(KRF_Tools.BrateBex_NoOperationPermission, (string)denied["msg"]);
        }

        [Fact]
        public void Api_result_entities_lose_their_prefix_and_take_extra_keys()
        {
            var plain = JObject.Parse(UsJSONTools.UsReturnAPIResultEntity(new APIResult { data = new Person { sName = "a" } }));
            Assert.Equal("a", (string)plain["data"]["name"]);

            // Here the extra "Name" replaces the entity's name. This is the opposite of
            // BrateBexObjectToJSON above, where the entity's value wins.
            var extra = JObject.Parse(UsJSONTools.UsReturnAPIResultEntity(new APIResult { data = new Person { sName = "a" } },
                new Dictionary<string, string> { ["Name"] = "b", ["Note"] = "n" }));
            Assert.Equal("b", (string)extra["data"]["name"]);
            Assert.Equal("n", (string)extra["data"]["note"]);
        }

        [Fact]
        public void Dictionary_to_entity_by_name_without_prefix()
        {
            // The keys differ in case from the properties, "roles" is an array, and "age" is a
            // string.
            var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>("{\"Name\":\" <b>x</b> \",\"roles\":[\"a\",\"b\"],\"age\":\"7\"}");
            var page = new PaginationPage { sMVCUserID = "u1" };

            var p = (Person)UsJSONTools.UsUserMVCToolsDictToEntity(dict, new Person(), page, true);

            // The value is trimmed and HTML-escaped.
            Assert.Equal("&lt;b&gt;x&lt;/b&gt;", p.sName);
            // An array value is joined with commas.
            Assert.Equal("a,b", p.sRoles);
            Assert.Equal(0, p.iAge);
            // FUserID comes from page.sMVCUserID even though the dictionary has no such key.
            Assert.Equal("u1", p.FUserID);

            var q = new Person();
            // The _NoLeft variant takes a JSON string and, unlike the call above, leaves "<i>"
            // unescaped.
            UsJSONTools.UsUserMVCToolsDictToEntity_NoLeft("{\"name\":\"<i>\"}", q);
            Assert.Equal("<i>", q.sName);
        }

        [Fact]
        public void Dictionary_to_entity_by_full_name_converts_types()
        {
            var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(
                "{\"age\":\"42\",\"score\":\"9.5\",\"active\":\"true\",\"name\":\" n \",\"tags\":[\"x\",\"y\"],\"ratio\":\"1.5\"}");
            dict["day"] = "2026-01-02";

            // Every value arrives as a string or an array, so each property type has to be
            // converted by parsing.
            var t = (Typed)UsJSONTools.UsUserMVCToolsDictToEntityRTM(dict, new Typed(), new PaginationPage(), false);

            Assert.Equal(42, t.Age);
            Assert.Equal(9.5, t.Score);
            Assert.True(t.Active);
            // Surrounding spaces are trimmed: " n " becomes "n".
            Assert.Equal("n", t.Name);
            Assert.Equal("x,y", t.Tags);
            Assert.Equal(1.5f, t.Ratio);
            // A date-only string becomes midnight of that day.
            Assert.Equal(new DateTime(2026, 1, 2), t.Day);
        }

        [Fact]
        public void Json_array_to_datatable_and_back()
        {
            var dt = UsJSONTools.UsStringTODataTable("[{\"ID\":\"1\",\"Name\":\"a\"},{\"ID\":\"2\",\"Name\":\"b\"}]");
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("b", dt.Rows[1]["Name"]);
            // JSON that is not an array gives null rather than an empty table.
            Assert.Null(UsJSONTools.UsStringTODataTable("{\"a\":1}"));

            // On the way back, column ID keeps its case while Name comes out as "name".
            var back = JArray.Parse(UsJSONTools.BrateBexDataTableToJSON(dt));
            Assert.Equal("1", (string)back[0]["ID"]);
            Assert.Equal("a", (string)back[0]["name"]);
        }

        [Fact]
        public void Page_to_json_caches_its_sql_under_the_returned_key()
        {
            var dt = new DataTable();
            dt.Columns.Add("Name");
            dt.Rows.Add("a");
            // The values are chosen so that the count (11) differs from the single row in dt,
            // which shows that count comes from iRecordCount.
            var page = new PaginationPage { dt = dt, iRecordCount = 11, iPageIndex = 2, iPageSize = 10, sSQL = "select * from t" };

            var jo = JObject.Parse(UsJSONTools.BrateBexPageToJson(page));

            Assert.Equal(11, (int)jo["count"]);
            Assert.Equal("a", (string)jo["data"][0]["name"]);
            // The msg field is a cache key, and sSQL is stored under that key.
            Assert.Equal("select * from t", UsKCacheTools.UsGetCache<string>((string)jo["msg"]));
            // With an empty second argument and true, msg comes back empty.
            Assert.Equal("", (string)JObject.Parse(UsJSONTools.BrateBexPageToJson(page, "", true))["msg"]);
            // The failed result's code and msg replace those of the page.
            var failed = JObject.Parse(UsJSONTools.Us_Page_ToJson(page, new APIResult { result = -5, msg = "err" }));
            Assert.Equal(-5, (int)failed["code"]);
            Assert.Equal("err", (string)failed["msg"]);
        }

        [Fact]
        public void Ztree_key_lookup_and_contract_resolvers()
        {
            // The given nodes become the children of one root node named UsConst.sHTMLRootOrgstr.
            // The text uses unquoted names and single quotes, so it is a JavaScript literal rather
            // than strict JSON.
            Assert.Equal("[{name:'" + UsConst.sHTMLRootOrgstr + "',children:[{a:1}]}]", UsJSONTools.UsZtreeJoin("{a:1}"));
            // The value is trimmed, and a missing key gives "".
            Assert.Equal("v", UsJSONTools.UsJSONGetKey(JObject.Parse("{\"k\":\" v \"}"), "k"));
            Assert.Equal("", UsJSONTools.UsJSONGetKey(JObject.Parse("{}"), "k"));

            var obj = new { ID = 1, sName = "a" };
            // By default every name is lower-cased with its prefix kept: "ID" is checked as is and
            // "sName" becomes "sname".
            var lower = JObject.Parse(UsJSONTools.BrateBexObjToJSON(obj));
            Assert.NotNull(lower["ID"]);
            Assert.NotNull(lower["sname"]);
            // With true, the one-letter prefix is dropped as well, so "sName" becomes "name".
            Assert.NotNull(JObject.Parse(UsJSONTools.BrateBexObjToJSON(obj, true))["name"]);
            // isRemoveLeftOne cuts the first character of every name and keeps the case, so "ID"
            // becomes "D" and "sName" becomes "Name".
            var left = JsonConvert.SerializeObject(obj, new JsonSerializerSettings { ContractResolver = new Us_LeftContractResolver { isRemoveLeftOne = true } });
            Assert.Equal("{\"D\":1,\"Name\":\"a\"}", left);
            Assert.Equal("a", UsJSONTools.DeserializeJsonToObject<Person>("{\"sName\":\"a\"}").sName);
        }

        [Fact]
        public void Request_body_becomes_a_dictionary_and_the_query_a_page()
        {
            // page=20 with limit=10 must give iPageIndex 3 (20 / 10 + 1), so page acts as a row
            // offset. The quote and semicolon in search are filtered out.
            var context = TestRequest.New("?page=20&limit=10&search=a'b;c&order=name", "POST", "{\"name\":\"x\",\"n\":1}");
            var page = new PaginationPage();
            var body = "";

            var dict = UsJSONTools.UserMVCToolsGetJson(context.Request, page, ref body);

            Assert.Equal("x", dict["name"]);
            // The raw body text is handed back through the ref argument.
            Assert.Equal("{\"name\":\"x\",\"n\":1}", body);
            Assert.Equal(3, page.iPageIndex);
            Assert.Equal("abc", page.sSearch);
            // The body stream must be left at position 0, so a later reader starts from the
            // beginning.
            Assert.Equal(0, context.Request.Body.Position);
        }

        [Fact]
        public void Request_body_rules_get_base64_and_encoded_bodies()
        {
            var page = new PaginationPage();
            var body = "";
            // A GET request gives an empty dictionary and its body is ignored.
            Assert.Empty(UsJSONTools.UserMVCToolsGetJson(TestRequest.New("", "GET", "{\"a\":1}").Request, page, ref body));

            var b64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("{\"a\":\"b\"}"));
            // With USBase64=1 the body is Base64-decoded before parsing, and the ref argument
            // receives the decoded text.
            Assert.Equal("b", UsJSONTools.UserMVCToolsGetJson(TestRequest.New("?USBase64=1", "POST", b64).Request, page, ref body)["a"]);
            Assert.Equal("{\"a\":\"b\"}", body);

            // A body that starts with "USK" followed by plain JSON gives an empty dictionary.
            Assert.Empty(UsJSONTools.UserMVCToolsGetJson(TestRequest.New("", "POST", "USK{\"a\":1}").Request, page, ref body));
            // A top-level JSON array also gives an empty dictionary.
            Assert.Empty(UsJSONTools.UserMVCToolsGetJson(TestRequest.New("", "POST", "[1,2]").Request, page, ref body));
        }
    }
}
