/*
 * Holds the parsed form of the INI test items: whether a file is a limit or a result file, each
 * item's file list and layout, and its parsed values.
 */
using System.Collections.Generic;

namespace ConvertAudioLogToKazam
{
    /// <summary>
    /// 解析的文件类型：limit文件或result文件
    /// </summary>
    enum PARSE_TYPE
    {
        PARSE_LIMIT,
        PARSE_RESULT
    }

    /// <summary>
    /// INI中一个test项的配置：file[,file...][|columnIndex,KEY,KEY...]
    /// </summary>
    class LayoutInfo
    {
        public List<string> fileNames;//未配置时为null
        public List<string> layout;//未配置layout时为null
        public ushort nValidColumnIndex;//第一个有效数据列
    }

    /// <summary>
    /// 一个test项的配置和按unit(0起)保存的解析数据
    /// </summary>
    class ResultInfos
    {
        public LayoutInfo layoutInfo;
        /// <summary>
        /// The outer key is the unit number, starting at 0. Each unit maps a string key to its list
        /// of parsed values.
        /// </summary>
        public Dictionary<ushort, Dictionary<string, List<double>>> results;
    }
}
