/*
 * Contract resolver that lowercases each property name and drops its first character, so "SName"
 * serializes as "name" and a one-letter name becomes empty.
 */
using Newtonsoft.Json.Serialization;
using System;


namespace Us.Core.FrameWork.BrateBex
{
    public class LowercaseLeftContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
    {

        protected override string ResolvePropertyName(string propertyName)
        {
            var res = propertyName.ToLower();
            res = res.Substring(1, res.Length - 1);
            return res;
        }


    }



}
