/*
 * Configurable contract resolver: isToLowerStr lowercases each property name, then isRemoveLeftOne
 * drops its first character, so with both set "SName" becomes "name" and with neither set, names
 * pass through unchanged.
 */
using Newtonsoft.Json.Serialization;
using System;


namespace Us.Core.FrameWork.BrateBex
{
    public class Us_LeftContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
    {

        /// <summary>
        /// 是否去除第一个字母
        /// </summary>
        public bool isRemoveLeftOne { get; set; }

        public bool isToLowerStr { get; set; }
        protected override string ResolvePropertyName(string propertyName)
        {
            var res = propertyName;
            if (isToLowerStr)
            {
                res = res.ToLower();
            }
            if (isRemoveLeftOne)
            {
                res = res.Substring(1, res.Length - 1);
            }
            return res;
        }




    }



}
