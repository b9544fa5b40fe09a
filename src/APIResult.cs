/*
 * Plain data shapes with no logic. APIResult carries a status code, a message and an untyped
 * payload. PaginationPage holds the paging inputs (index, size, search, order, SQL) beside a
 * result table and a record count. PaginationJSON is the shape of a paged answer.
 */
using System.Data;

namespace Us.Core.FrameWork
{
    /// <summary>
    /// 接口返回：result 0为成功
    /// </summary>
    public class APIResult
    {
        public int result { get; set; }
        public string msg { get; set; }
        /// <summary>
        /// Typed as object, so any payload fits. The screenshot methods put the updated request
        /// item here on success and leave it null on failure.
        /// </summary>
        public object data { get; set; }
    }

    /// <summary>
    /// 分页信息
    /// </summary>
    public class PaginationPage
    {
        public DataTable dt { get; set; }
        public int iPageIndex { get; set; }
        public int iPageSize { get; set; }
        public int iRecordCount { get; set; }
        public string sSearch { get; set; }
        public string sOrder { get; set; }
        public string sKeyID { get; set; }
        public string sSQL { get; set; }
        public string sMVCUserID { get; set; }
        public string sMVCOID { get; set; }
    }

    /// <summary>
    /// 分页输出的JSON
    /// </summary>
    public class PaginationJSON
    {
        public object data { get; set; }
        public int count { get; set; }
        public int code { get; set; }
        public string msg { get; set; }
        public int page { get; set; }
        public int pagesize { get; set; }
    }
}
