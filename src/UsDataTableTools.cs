/*
 * Drops columns from a DataTable, either a fixed set of progress and styling columns or a single
 * named one, skipping names the table lacks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;

namespace Us.Core.FrameWork.BrateBex
{
    public class UsDataTableTools
    {
        /// <summary>
        /// 移除临时的进度状态信息
        /// </summary>
        /// <param name="dt"></param>
        public static void UsDataTableRemoveDefault(ref DataTable dt)
        {
            String vRemoveCol = "";
            vRemoveCol = ("istatus,cgridstyles,csstyle,dtstarttime,vrowid").ToLower();
            // The list is split on BasicEntity.sStringSplit, so it yields five separate names only
            // when that separator is a comma.
            String[] rowcol = UsExten.UsSplit(vRemoveCol);

            for (int i = 0; i < rowcol.Length; i++)
            {
                String s = rowcol[i];
                if (dt.Columns.Contains(s))
                {
                    dt.Columns.Remove(s);
                }

            }
        }

        /// <summary>
        /// 移除临时的进度状态信息
        /// </summary>
        /// <param name="dt"></param>
        public static void UsDataTableRemoveColumns(ref DataTable dt, String sKey)
        {
                // The Contains check comes first because DataColumnCollection.Remove throws
                // ArgumentException for a name that is not present.
                if (dt.Columns.Contains(sKey))
                {
                    dt.Columns.Remove(sKey);
                }
        }


        /// <summary>
        /// 移除临时的进度状态信息
        /// </summary>
        /// <param name="dt"></param>
        public static void UsDataTableRemoveColumns(ref PaginationPage pPage, String sKey)
        {

           DataTable dt = pPage.dt;
            // A page with no table is left alone, and the table is assigned back only when a
            // column was actually removed.
            if (dt != null)
            {
                if (dt.Columns.Contains(sKey))
                {
                    dt.Columns.Remove(sKey);
                    pPage.dt = dt;
                }
          }

        }

    }

}
