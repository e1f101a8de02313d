/*
 * Cleans a file name by deleting path-reserved and control characters and the standalone word aux.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ToolsHelper.SysLog;
namespace ToolsHelper.Tool
{
    public static class DirectoryNameValidater
    {
        public static string CorrectFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                LogMessager.WriteInfo("Export FileNameValidate parameter is null");
                return "";
            }
            string pattern = @"[\\\?\/\*\|<>:\""\a\b\f\n\r\t\v\0]";
            string s = Regex.Replace(fileName, pattern, "");
            StringBuilder newStr = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                int tmpUnicode = Convert.ToInt32(s[i]);
                // Keeps code points above 31 plus tab; all other control characters are dropped.
                if (tmpUnicode > 31 || tmpUnicode == 9)
                {
                    newStr.Append(s[i]);
                }
            }
            string target= newStr.ToString();
            // \b makes this match aux only as a whole word, ignoring case: "Aux copy" becomes "
            // copy", while "myaux" is kept.
            target = Regex.Replace(target, @"\baux\b", "", RegexOptions.IgnoreCase);
            return target;
        }
    }
}
