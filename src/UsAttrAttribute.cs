/*
 * An attribute attaches an AttrType and an optional description to code elements. Because no
 * AttributeUsage is given, it can be put on any target, only once per element, and it is
 * inherited.
 */
using System;


namespace Us.Core.FrameWork.BrateBex
{
    public class UsAttrAttribute : Attribute
    {
        private string description;

        private AttrType attrType;



        public string _Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        public AttrType _Attr
        {
            get { return attrType; }
            set { attrType = value; }
        }

        /// <summary>
        /// 操作类型24位
        /// </summary>
        /// <param name="attr">类型</param>
        /// <param name="Description">备注</param>
        public UsAttrAttribute(AttrType attr, string Description = "")
        {
            this._Attr = attr;
            // An omitted description is stored as an empty string, not null.
            this._Description = Description;
        }


    }
}
