/*
 * Looks up one key of an INI file: each line is trimmed, a [name] line sets the current section,
 * and the first line in the wanted section whose text before its first '=' equals the key gives
 * the trimmed rest. Section and key compare case-insensitively, and a missing file, section or key
 * gives "".
 */
using System;
using System.IO;

namespace Pub_Class
{
    public class ClsIni
    {
        /// <summary>
        /// 读取INI文件中[sSection]节的sKey值,文件、节或键不存在时返回""
        /// </summary>
        public static string ReadIni(string sSection, string sKey, string sFile)
        {
            //路径中的"\"与Windows上一样作为目录分隔符
            sFile = sFile.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(sFile))
            {
                return "";
            }

            string sCurrent = "";
            foreach (string sLine in File.ReadAllLines(sFile))
            {
                string sText = sLine.Trim();
                int iPos = sText.IndexOf('=');
                if (sText.StartsWith("[") && sText.EndsWith("]"))
                {
                    sCurrent = sText.Substring(1, sText.Length - 2).Trim();
                }
                else if (iPos > 0 && sCurrent.Equals(sSection, StringComparison.OrdinalIgnoreCase)
                    && sText.Substring(0, iPos).Trim().Equals(sKey, StringComparison.OrdinalIgnoreCase))
                {
                    // Only the first '=' splits, so "PWD = a=b" gives "a=b", and a later duplicate
                    // of the key is never reached.
                    return sText.Substring(iPos + 1).Trim();
                }
            }
            return "";
        }
    }
}
