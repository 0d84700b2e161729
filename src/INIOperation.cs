/*
 * Looks up one value in an INI file by scanning its lines in order. A line in brackets starts a
 * section, and later `key=value` lines count only while the most recent section name matches. It
 * reads the whole file on every call.
 */
using System;
using System.IO;

namespace ConvertAudioLogToKazam
{
    /// <summary>
    /// INI文件读取
    /// </summary>
    class INIOperation
    {
        /// <summary>
        /// 读取[section]中key的值。section和key不区分大小写，忽略前后空格，取第一个匹配项。
        /// </summary>
        /// <returns>去掉前后空格的值；section或key不存在时返回defaultValue</returns>
        public static string INIGetStringValue(string iniFile, string section, string key, string defaultValue)
        {
            bool inSection = false;
            foreach (string line in File.ReadAllLines(iniFile))
            {
                string str = line.Trim();
                if (str.StartsWith("[") && str.EndsWith("]"))
                {
                    // A header with another name sets inSection back to false, so keys after it
                    // are not matched even if a matching section appeared earlier.
                    inSection = string.Equals(str.Substring(1, str.Length - 2).Trim(), section.Trim(), StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection)
                {
                    int index = str.IndexOf('=');
                    // index > 0 skips lines with no '=' and lines that begin with '='. For
                    // example, with key "spk_fr", the line "SPK_FR = a.csv" returns "a.csv".
                    if (index > 0 && string.Equals(str.Substring(0, index).Trim(), key.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        return str.Substring(index + 1).Trim();
                    }
                }
            }
            return defaultValue;
        }
    }
}
