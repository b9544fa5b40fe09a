/*
 * Loads images from files under the application by mapping a site-relative path to a physical one
 * with UsMapPath.UsPath and opening it with System.Drawing. Two fixed background image paths are
 * public static fields, and the two shortcut methods pass them to UsGetFromPath.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.ComponentModel;
using System.Drawing;
using Us.Core.FrameWork.BrateBex;
using Us.Standard.BrateBex;
using Us.Standard.BrateBex.Core;

namespace Us.Core.FrameWork.BrateBex
{
    /// <devdoc>
    ///    <para>相关的系统资源操作</para>
    /// </devdoc>
    [Description("相关的系统资源操作")]
    public class UsResourcesTools
    {
        /// <summary>
        /// 获取内置背景图片
        /// </summary>
        public static String usyiqingline = "/Resources/Image/usyiqingline.png";
        /// <summary>
        /// 获取内置背景图片
        /// </summary>
        public static String usyiqingline2 = "/Resources/Image/usyiqingline2.png";




        /// <summary>
        /// 根据文件路径获取图片文件
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        public static Image UsGetFromPath(String sPath) {
            sPath = UsMapPath.UsPath(sPath);

            // Image.FromFile keeps the file locked until the returned Image is disposed and throws
            // FileNotFoundException for a missing file, so the caller owns and must dispose the
            // image.
            Image img = Image.FromFile(sPath);
            return img;

        }

        /// <summary>
        /// 获取内置背景图片
        /// </summary>
        /// <returns></returns>
        public static Image UsGetusyiqingline()
        {


            return UsGetFromPath(usyiqingline);

        }

        /// <summary>
        /// 获取内置背景图片
        /// </summary>
        /// <returns></returns>
        public static Image UsGetusyiqingline2()
        {
    

            return UsGetFromPath(usyiqingline2);

        }
    }
}
