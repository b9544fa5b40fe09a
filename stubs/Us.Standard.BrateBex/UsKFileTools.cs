// Stand-in for the maker's base library (Us.Standard.*): results, files, folders and saved settings under the application folder.
using System;
using System.IO;
using System.Text;

namespace Us.Standard.BrateBex
{
    /// <summary>
    /// 基础返回：result 0为成功
    /// </summary>
    public class KAPIResult_Basic
    {
        public int result { get; set; }
        public string msg { get; set; }
    }

    /// <summary>
    /// 方法返回
    /// </summary>
    public class KAPIResult : KAPIResult_Basic
    {
    }

    /// <summary>
    /// 程序目录下(虚拟路径)的文件读写
    /// </summary>
    public class UsKFileTools
    {
        /// <summary>
        /// 虚拟路径转为程序目录下的物理路径
        /// </summary>
        public static string UsMapVirtual(string sPath)
        {
            return Path.GetFullPath(AppContext.BaseDirectory + sPath.Replace('\\', '/'));
        }

        /// <summary>
        /// 读取文件，msg为文件内容
        /// </summary>
        public static KAPIResult UsFileReadVirtual(string sPath, Encoding encoding = null)
        {
            var r = new KAPIResult();
            try
            {
                var sFile = UsMapVirtual(sPath);
                if (!File.Exists(sFile))
                {
                    r.result = -1;
                    r.msg = "文件不存在:" + sPath;
                    return r;
                }
                r.msg = File.ReadAllText(sFile, encoding ?? Encoding.UTF8);
            }
            catch (Exception e)
            {
                r.result = -2;
                r.msg = e.Message;
            }
            return r;
        }

        /// <summary>
        /// 写入文件，目录不存在时创建
        /// </summary>
        public static KAPIResult UsFileWriteVirtual(string sPath, string sText, bool isAppend = false, Encoding encoding = null)
        {
            var r = new KAPIResult();
            try
            {
                var sFile = UsMapVirtual(sPath);
                Directory.CreateDirectory(Path.GetDirectoryName(sFile));
                if (isAppend)
                {
                    File.AppendAllText(sFile, sText, encoding ?? Encoding.UTF8);
                }
                else
                {
                    File.WriteAllText(sFile, sText, encoding ?? Encoding.UTF8);
                }
            }
            catch (Exception e)
            {
                r.result = -2;
                r.msg = e.Message;
            }
            return r;
        }
    }

    /// <summary>
    /// 配置保存
    /// </summary>
    public class UsKConfigTools
    {
        /// <summary>
        /// 对象以JSON保存到程序目录下的文件
        /// </summary>
        public static KAPIResult UsK_SaveConfig(object o, string sPath)
        {
            return UsKFileTools.UsFileWriteVirtual(sPath, UsKJSONTools.SerializeObject(o, true));
        }
    }

    /// <summary>
    /// 目录操作
    /// </summary>
    public class UsKDirTools
    {
        /// <summary>
        /// 删除目录
        /// </summary>
        /// <param name="sDir">目录</param>
        /// <param name="isSub">是否包含子目录</param>
        /// <param name="isSelf">是否删除目录本身，否则只清空</param>
        public static KAPIResult UsK_Dir_Delete(string sDir, bool isSub, bool isSelf)
        {
            var r = new KAPIResult();
            if (!Directory.Exists(sDir))
            {
                r.result = -1;
                r.msg = "目录不存在:" + sDir;
                return r;
            }
            try
            {
                if (isSelf)
                {
                    Directory.Delete(sDir, isSub);
                    return r;
                }
                foreach (var f in Directory.GetFiles(sDir))
                {
                    File.Delete(f);
                }
                if (isSub)
                {
                    foreach (var d in Directory.GetDirectories(sDir))
                    {
                        Directory.Delete(d, true);
                    }
                }
            }
            catch (Exception e)
            {
                r.result = -2;
                r.msg = e.Message;
            }
            return r;
        }
    }

    /// <summary>
    /// 图片操作
    /// </summary>
    public class UsK_ImagesTools
    {
        public static byte[] UsK_ReadImage_FromPath(string sPath)
        {
            return File.ReadAllBytes(sPath);
        }
    }
}
