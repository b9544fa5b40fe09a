/*
 * Newtonsoft.Json contract resolver that writes every property name in lower case, except names
 * that lower to "id", which keep their original casing.
 */
using Newtonsoft.Json.Serialization;
using System;


namespace Us.Core.FrameWork.BrateBex
{
    public class LowercaseContractResolver : DefaultContractResolver
    {

        protected override string ResolvePropertyName(string propertyName)
        {
            var res = propertyName.ToLower();
            if (res == "id")
            {
                return propertyName;
            }
            return res;
        }


    }



}
