/*
 * Converts per-frequency audio test results and their limits into a four-row CSV: upper limits,
 * lower limits, test names, and one row of values that starts with the serial number. AME_Function
 * takes a '|'-separated key=value string and reads paths, unit counts, item lists and the
 * delimiter from the named INI file into instance fields. It then calls StartConvert, which runs
 * HandleLimitFile, HandleResultsFile and SaveResults in that order. Both handlers use
 * ParseConfigOrResultsFile to fill shared dictionaries keyed by item name and unit index, and
 * SaveResults flattens those dictionaries through HandleResults. Each method rethrows errors with
 * its own name in front, and AME_Function turns them into a "0|Msg=..." reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;

namespace ConvertAudioLogToKazam
{
    /// <summary>
    /// Constants and helpers
    /// </summary>
    class Common
    {
        //-----------------------------------------------------
        //定义INI文件键名称相关的常量
        //-----------------------------------------------------
        /// <summary>
        /// 数据键名
        /// </summary>
        public const string SrcPath = "SRCFILE_PATH";        //(文件路径)
        /// <summary>
        /// INI key in section Common naming the folder that holds the limit files;
        /// ParseConfigOrResultsFile joins this folder with the per-item file names from the Limits
        /// section.
        /// </summary>
        public const string LimitsPath = "LIMITSFILE_PATH"; //
        /// <summary>
        /// INI key for the output CSV path; SaveResults creates the file's folder when it is
        /// missing and replaces any existing file.
        /// </summary>
        public const string DestFilePathName = "DESTFILE_PATHNAME"; //(文件名)
        /// <summary>
        /// Unlike the INI keys around it, this key and SN are looked up in the '|'-separated input
        /// string passed to AME_Function, not in the INI file.
        /// </summary>
        public const string ConfigFilePathName = "CONFIGFILE_PATHNAME";//kazam配置文件

        /// <summary>
        /// Its value is written as the first cell of the last CSV row, in front of the measured
        /// values.
        /// </summary>
        public const string SNName = "SN";//欲存储kazam数据的sn号
        /// <summary>
        /// Parsed as a ushort unit count N: each speaker item then takes either one shared file or
        /// exactly N files, and its data are kept under unit indexes 0 to N-1.
        /// </summary>
        public const string SrcSpkCount = "SPK_COUNT";//数据中spk个数
        public const string SrcMicsCount = "MICS_COUNT";//数据中mics个数
        /// <summary>
        /// Comma-separated item names; each name is also the key looked up in the Limits and
        /// Results INI sections.
        /// </summary>
        public const string SrcMicsTestItems = "MICS_TEST_ITEMS";//MICS test项
        public const string SrcSpkTestItems = "SPK_TEST_ITEMS";//SPK test项
        /// <summary>
        /// Only the first character is used, except that an empty value means a space and the
        /// two-character texts \t and \n mean tab and newline.
        /// </summary>
        public const string ContentDelimiter = "CONTENT_DELIMITER";//test项限制值的分隔符
        /// <summary>
        /// A nonzero value makes HandleResults throw when a result frequency has no exact match
        /// among the unit's limit frequencies; zero writes blank limit cells instead.
        /// </summary>
        public const string FreqPointsCheckFlag = "FREQPOINTS_CHECK";//是否检查频率点：当limis文件频率点不够时
        #region GetParameterKey
        /// <summary> 
        /// 从给定字符串中根据KEY得到对应的VALUE值
        /// </summary>
        /// <param name="strParams">"ImagePath=D:\Test|Table=ItemInfo"</param>
        /// <param name="key">"Table"</param>
        /// <returns>VALUE值 "ItemInfo" </returns>
        public static string GetParamterByKey(string strParams, string key)
        {
            //初始化默认值
            string val = "";
            //从strParams得到行参数的数组集合
            string[] str = strParams.Split('|');
            if (str.Length == 0)
                return "";
            //给定类型的循环 foreach
            foreach (var p in str)
            {
                //得到每一个参数 ImagePath     D:\Test
                string[] n = p.Split('=');
                //如果字符串中包含属性的KEY
                if (n.Length > 1)
                {
                    // Keys are compared after trimming and ignoring case, and the loop goes on
                    // after a match, so a key given twice yields its last value. Example:
                    // "SN=A1|sn=B2" with key "SN" gives "B2". With no match, the empty default is
                    // returned.
                    if (n[0].Trim().ToUpper() == key.Trim().ToUpper())
                    {
                        // Only the text between the first and second '=' is kept, so "A=x=y" gives
                        // "x".
                        val = n[1].Trim();
                    }
                }
            }
            return val;
        }
        #endregion
    }

    /// <summary>
    /// 功能：将audio测试结果文件和limit文件转为kazam可接受的csv文件格式
    /// 函数名：AME_Function 
    /// 系统集成方法(函数名不能变化)，所有操作都是在本文中实现。步骤：
    /// 1.初始化参数,读取配置文件
    /// 2.解析limit文件和result文件，保存csv文件
    /// 
    /// 文件说明：
    ///     audio limit文件：频率	上限	下限
    ///     
    ///     audio result文件：频率	结果
    /// </summary>
    public class ConvertAudioLogToKazam
    {
        /// <summary>
        /// Item names in INI order; this order fixes the output column order, with speaker items
        /// before microphone items.
        /// </summary>
        private List<string> gSpkTestItems = new List<string>();//ini配置文件SPK TEST项
        private List<string> gMicsTestitems = new List<string>();//ini配置文件MICS TEST项
        /// <summary>
        /// For each item, the limits per unit index: the inner dictionary maps row names such as
        /// FREQ, USL and LSL to their numbers. HandleLimitFile fills it and HandleResults reads it.
        /// </summary>
        private Dictionary<string, ResultInfos> gLimitInfos = new Dictionary<string, ResultInfos>();//security配置limits文件
        /// <summary>
        /// Same shape as the limits map, but after ParseConfigOrResultsFile splits the result
        /// files, each unit normally holds a frequency row and a row under the key RESULT.
        /// </summary>
        private Dictionary<string, ResultInfos> gResultsInfo = new Dictionary<string, ResultInfos>();//security配置results文件
        /// <summary>
        /// Unit counts from the INI. HandleResults visits unit indexes 0 to count-1, and
        /// ParseConfigOrResultsFile accepts either one file or exactly this many files per item.
        /// </summary>
        private ushort gSpkCount;//个数
        private ushort gMicsCount;//个数
        /// <summary>
        /// Separator used to split lines of the limit and result files; the output CSV always uses
        /// commas, whatever this is set to.
        /// </summary>
        private char gContentDelimiter = ',';//文件内容的分隔符
        private Boolean gFreqPointsCheckFlag;//频率点不够的处理方式

        /// <param name="sIn">以'|'分隔的输入参数，如CONFIGFILE_PATHNAME=...|SN=...</param>
        /// <returns>运行成功返回"1|Msg=OK"，否则返回"0|Msg=错误信息"</returns>
        public string AME_Function(string sIn)
        {
            string strSrcPath,
                strLimitPath,
                strDestFilePathName,
                strConfigFilePathName,
                strSn;

            strSrcPath = "";
            strLimitPath = "";
            strDestFilePathName = "";

            // Only the config path and SN come from the input string. A missing key yields an
            // empty string, and for the config path that is rejected just below.
            strConfigFilePathName = Common.GetParamterByKey(sIn, Common.ConfigFilePathName);
            strSn  = Common.GetParamterByKey(sIn, Common.SNName);
            try
            {
                if(strConfigFilePathName == "")
                {
                    throw new Exception("Config File Path Name is empty");
                }
                if (!Path.IsPathRooted(strConfigFilePathName))
                {
                    // A relative config path is resolved against the process working directory.
                    // The source, limit and destination paths are instead resolved against the
                    // assembly folder further down.
                    strConfigFilePathName = Path.GetFullPath(strConfigFilePathName);
                }
                if (!File.Exists(strConfigFilePathName))
                {
                    throw new Exception("Can't find Config File");
                }
                //读取当前配置文件参数
                strSrcPath = INIOperation.INIGetStringValue(strConfigFilePathName, "Common", Common.SrcPath, @"C:\Kazam");
                // The source and limit values name folders, not files. The last argument is the
                // fallback passed to INIOperation, so these fall back to C:\Kazam.
                strLimitPath = INIOperation.INIGetStringValue(strConfigFilePathName, "Common", Common.LimitsPath, @"C:\Kazam");
                strDestFilePathName = INIOperation.INIGetStringValue(strConfigFilePathName, "Common", Common.DestFilePathName, @"C:\Kazam\obretiaAudioToKazam.csv");
                // Any nonzero number turns the strict frequency check on; " 0 " gives false after
                // Trim. Non-numeric text makes int.Parse throw, and the catch below turns that
                // into a "0|Msg=..." reply.
                gFreqPointsCheckFlag = (int.Parse(INIOperation.INIGetStringValue(strConfigFilePathName, "Common", Common.FreqPointsCheckFlag, "0").Trim())==0?false:true);
                
                // Example: ";" gives ';', a backslash followed by t gives a tab, and an empty
                // value gives a space. Trim runs first, so a value made only of spaces also ends
                // up as a space.
                string tmp = INIOperation.INIGetStringValue(strConfigFilePathName, "Common", Common.ContentDelimiter, ",").Trim();
                if(tmp.Length == 0)
                {
                    gContentDelimiter = ' ';
                }
                else if(tmp == @"\t")
                {
                    gContentDelimiter = '\t';
                }
                else if(tmp == @"\n")
                {
                    gContentDelimiter = '\n';
                }
                else
                {
                    gContentDelimiter = tmp[0];
                }
                
                // An empty path stops the run here, before any limit or result file is opened.
                if (strSrcPath == ""||strLimitPath==""||strDestFilePathName=="")
                {
                    throw new Exception("Src Path,limit file empty or dest file path name empty");
                }

                // Folder of the running assembly, taken from its CodeBase URI and converted to a
                // local path. Relative source, limit and output paths are joined to it, so unlike
                // the config path they do not depend on the working directory.
                string strCurrPath = System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                if (!Path.IsPathRooted(strSrcPath))
                {
                    strSrcPath = System.IO.Path.Combine(strCurrPath, strSrcPath);
                }
                if (!Path.IsPathRooted(strLimitPath))
                {
                    strLimitPath = System.IO.Path.Combine(strCurrPath, strLimitPath);
                }
                if (!Path.IsPathRooted(strDestFilePathName))
                {
                    strDestFilePathName = System.IO.Path.Combine(strCurrPath, strDestFilePathName);
                }

                // Emptied so that a second call on the same instance does not append to the item
                // lists or keep the limits from the previous run.
                gLimitInfos.Clear();
                gSpkTestItems.Clear();
                gMicsTestitems.Clear();

                // ushort.Parse throws on negative, non-numeric or too-large text (above 65535),
                // which ends the call with a "0|Msg=..." reply.
                gSpkCount = ushort.Parse(INIOperation.INIGetStringValue(strConfigFilePathName, "Common", Common.SrcSpkCount, "0"));
                gMicsCount = ushort.Parse(INIOperation.INIGetStringValue(strConfigFilePathName, "Common", Common.SrcMicsCount, "0"));
                string tmpSpkStr = INIOperation.INIGetStringValue(strConfigFilePathName, "Common", Common.SrcSpkTestItems, "");
                // Items are split on commas and empty pieces are dropped, so "A,,B," gives A and
                // B. The names are not trimmed here.
                foreach (string spkItem in tmpSpkStr.Split(','))
                {
                    if (spkItem.Length > 0)
                        gSpkTestItems.Add(spkItem);
                }
                string tmpMicsStr = INIOperation.INIGetStringValue(strConfigFilePathName, "Common", Common.SrcMicsTestItems, "");
                foreach (string micsItem in tmpMicsStr.Split(','))
                {
                    if (micsItem.Length > 0)
                        gMicsTestitems.Add(micsItem);
                }
                // At least one group must have units and at least one group must list items. A
                // group that lists items but has a zero count adds no columns, because the unit
                // loops in HandleResults then run zero times.
                if (gSpkCount == 0 && gMicsCount == 0)
                {
                    throw new Exception(Common.SrcSpkCount + " and " + Common.SrcMicsCount + " can't set to 0 both!");
                }
                if (gSpkTestItems.Count == 0 && gMicsTestitems.Count == 0)
                {
                    throw new Exception(Common.SrcMicsTestItems + " and " + Common.SrcSpkTestItems + " can't set to 0 both!");
                }

                // Both parsing passes must finish before SaveResults, which only reads the two
                // dictionaries they fill.
                StartConvert(strSrcPath,strLimitPath,strDestFilePathName,strConfigFilePathName,strSn);//打包数据

                return "1|Msg=OK";
            }
            catch (Exception ex)
            {
                //ex.Message: 具体代码出错的原因
                return string.Format("0|Msg={0}",ex.Message);
            }

        }

        /// <summary>
        /// Failures are rethrown with this method's name in front, so a message reads like
        /// "StartConvert :SaveResults :..." and the chain shows which method failed first.
        /// </summary>
        private void StartConvert(string SrcPath, string LimitsFilePath, string DestFilePathName, string strConfigFilePathName, string strSn)
        {
            try
            {
                HandleLimitFile(strConfigFilePathName, LimitsFilePath);
                HandleResultsFile(strConfigFilePathName, SrcPath);
                SaveResults(DestFilePathName,strSn);
            }
            catch (Exception ex)
            {
                throw new Exception("StartConvert :" + ex.Message);
            }
        }

        #region 保存文件
        /// <summary>
        /// 保存文件
        /// </summary>
        private void SaveResults(string DestFilePathName,string strSn)
        {
            try
            {
                // The folder part of the output path is everything up to the last backslash. It is
                // created when missing so the FileStream below can open the file.
                string directoryPath = DestFilePathName.Substring(0, DestFilePathName.LastIndexOf('\\'));
                if (!System.IO.Directory.Exists(directoryPath))
                {
                    System.IO.Directory.CreateDirectory(directoryPath);
                }

                // Parallel lists, one entry per output column. HandleResults appends names and
                // limits for each frequency value and results for each RESULT value, so the lists
                // only line up when those rows match in length.
                List<string> lTestnames = new List<string>();//test name
                List<string> lUppers = new List<string>();//upperlimit
                List<string> lLowers = new List<string>();//lowerlimit
                List<string> lResults = new List<string>();//results

                // Speaker columns come first, then microphone columns, each group in its INI item
                // order.
                HandleResults(gSpkTestItems,gSpkCount, ref lTestnames, ref lUppers, ref lLowers, ref lResults);
                HandleResults(gMicsTestitems,gMicsCount, ref lTestnames, ref lUppers, ref lLowers, ref lResults);

                // A mismatch means some result row had a different length than its frequency row.
                // The check stops the file from being written with shifted columns.
                if (lTestnames.Count != lResults.Count || lUppers.Count != lResults.Count || lLowers.Count != lResults.Count)
                {
                    throw new Exception("The number of result not equal to test name ot limit's");
                }

                // The old output is deleted before writing, so a failed run earlier in this method
                // leaves the previous file in place, while a failure after this point leaves no
                // file.
                if (File.Exists(DestFilePathName))
                {
                    System.IO.File.Delete(DestFilePathName);
                }
                FileStream myfileStream = new FileStream(DestFilePathName, FileMode.Create, FileAccess.Write);
                StreamWriter writer = new StreamWriter(myfileStream, System.Text.Encoding.ASCII);

                // Each row starts with a label cell so it lines up with the names row. Example:
                // one unit of item SPK with results at 100 and 200 gives "Uppperlimit,3,3",
                // "Lowlimit,-3,-3", "Serial,SPK_100,SPK_200" and "SN1,0.5,-1.2".
                string strRow = string.Join(",", lUppers.ToArray());
                writer.WriteLine("Uppperlimit," + strRow);
                strRow = string.Join(",", lLowers.ToArray());
                writer.WriteLine("Lowlimit," + strRow);
                strRow = string.Join(",", lTestnames.ToArray());
                writer.WriteLine("Serial," + strRow);
                strRow = string.Join(",", lResults.ToArray());
                writer.WriteLine(strSn + "," + strRow);

                // The writer is closed before the stream so its buffered text is flushed into the
                // file.
                writer.Close();
                myfileStream.Close();

            }
            catch (Exception ex)
            {
                throw new Exception("SaveResults :" + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Adds the columns for one group of items. For each item that has results, and for each
        /// unit index that has data, it pairs every frequency value with its USL and LSL from the
        /// same item and unit in gLimitInfos. Items or units missing from the results are skipped.
        /// Items that are missing only from the limits get blank limit cells.
        /// </summary>
        private void HandleResults(List<string> testItems, ushort count,
            ref List<string> lTestnames, ref List<string> lUsls,
            ref List<string> lLsls, ref List<string> lResults)
        {
            try
            {
                foreach (string item in testItems)
                {
                    if (gResultsInfo.ContainsKey(item))
                    {
                        ResultInfos resultInfos = gResultsInfo[item];
                        for (ushort i = 0; i < count; i++)
                        {
                            // Unit indexes with no parsed results are skipped, for example units
                            // beyond the rows a single result file supplied, so they add no
                            // columns.
                            if (resultInfos.results.ContainsKey(i))
                            {
                                List<double> usls = new List<double>();
                                List<double> lsls = new List<double>();
                                List<double> freqs = new List<double>();
                                Dictionary<string, List<double>> results = resultInfos.results[i];
                                // Every row name other than USL and LSL is taken as the frequency
                                // list; if there is more than one such row, the last one
                                // enumerated wins.
                                if (gLimitInfos.ContainsKey(item) && gLimitInfos[item].results.ContainsKey(i))
                                {
                                    foreach (string key in gLimitInfos[item].results[i].Keys)
                                    {
                                        if (key.ToUpper() == "USL")
                                        {
                                            usls = gLimitInfos[item].results[i][key];
                                        }
                                        else if (key.ToUpper() == "LSL")
                                        {
                                            lsls = gLimitInfos[item].results[i][key];
                                        }
                                        else
                                        {
                                            freqs = gLimitInfos[item].results[i][key];
                                        }
                                    }
                                }

                                foreach (string key in results.Keys)
                                {
                                    foreach (double value in results[key])
                                    {
                                        // RESULT values go only to the results row. Every other
                                        // key's values, which is normally FREQ, produce one test
                                        // name and one USL/LSL pair each. For this reason, the
                                        // FREQ and RESULT lists need equal lengths for the length
                                        // check in SaveResults to pass.
                                        if (key.ToUpper() == "RESULT")
                                        {
                                            lResults.Add(string.Format("{0}", value));
                                        }
                                        else
                                        {
                                            // Names include the unit number only when the item has
                                            // more than one unit entry. Example: item MIC_FR at
                                            // 1000 gives MIC_FR_1000 with one unit, and
                                            // MIC_FR_2_1000 for unit index 1 of two. A NaN value
                                            // drops the frequency part of the name.
                                            if (resultInfos.results.Count == 1)
                                            {
                                                if (double.IsNaN(value))
                                                {
                                                    lTestnames.Add(string.Format("{0}", item));
                                                }
                                                else
                                                {
                                                    lTestnames.Add(string.Format("{0}_{1}", item, value));
                                                }
                                            }
                                            else
                                            {
                                                if (double.IsNaN(value))
                                                {
                                                    lTestnames.Add(string.Format("{0}_{1}", item, i + 1));
                                                }
                                                else
                                                {
                                                    lTestnames.Add(string.Format("{0}_{1}_{2}", item, i + 1, value));
                                                }
                                            }

                                            // Frequencies must match exactly as doubles. The
                                            // matching position picks the USL and LSL at the same
                                            // index, and a shorter USL or LSL list gives a blank
                                            // cell. Example: freqs [100,200], usls [5,6] and value
                                            // 200 give index 1 and USL 6.
                                            if (freqs.Contains(value))
                                            {
                                                int index = freqs.IndexOf(value);

                                                if (usls.Count > index)
                                                {
                                                    lUsls.Add(string.Format("{0}", usls[index]));
                                                }
                                                else
                                                {
                                                    lUsls.Add("");
                                                }

                                                if (lsls.Count > index)
                                                {
                                                    lLsls.Add(string.Format("{0}", lsls[index]));
                                                }
                                                else
                                                {
                                                    lLsls.Add("");
                                                }
                                            }
                                            else if ( (results[key].Count > 1) && (freqs.Count == 1))
                                            {
                                                lLsls.Add(lsls.Count > 0 ? string.Format("{0}", lsls[0]) : "");
                                                lUsls.Add(usls.Count > 0 ? string.Format("{0}", usls[0]) : "");
                                            }
                                            else
                                            {
                                                // Having no limit frequencies at all, as when the
                                                // item has no limit entry, always gives blank
                                                // limits, whatever the check flag says.
                                                if (freqs.Count == 0)
                                                {
                                                    lLsls.Add("");
                                                    lUsls.Add("");
                                                }
                                                else
                                                {
                                                    if (gFreqPointsCheckFlag)
                                                    {
                                                        // The message names the value and the test name just
                                                        // added. The exception ends the whole run, so the
                                                        // lists left unequal by that name are never written.
                                                        throw new Exception(value.ToString() + " of " + lTestnames[lTestnames.Count-1] + " Can't be found in limit range:" + String.Join(",", freqs.ToArray()));
                                                    }
                                                    else
                                                    {
                                                        lLsls.Add("");
                                                        lUsls.Add("");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("HandleResults :" + ex.Message);
            }
        }

        /// <summary>
        /// Speaker items are parsed before microphone items, and both look for their files in the
        /// same limit folder.
        /// </summary>
        private void HandleLimitFile(string strConfigFilePathName, string filePath)
        {
            try
            {
                ParseConfigOrResultsFile(gSpkTestItems, gSpkCount, strConfigFilePathName, filePath, PARSE_TYPE.PARSE_LIMIT);
                ParseConfigOrResultsFile(gMicsTestitems, gMicsCount, strConfigFilePathName, filePath, PARSE_TYPE.PARSE_LIMIT);
            }
            catch (Exception ex)
            {
                throw new Exception("HandleLimitFile :" + ex.Message);
            }
        }

        /// <summary>
        /// Result items without a Results INI entry throw, while limit items without an entry are
        /// only skipped.
        /// </summary>
        private void HandleResultsFile(string strConfigFilePathName, string filePath)
        {
            try
            {
                ParseConfigOrResultsFile(gSpkTestItems, gSpkCount, strConfigFilePathName, filePath, PARSE_TYPE.PARSE_RESULT);
                ParseConfigOrResultsFile(gMicsTestitems, gMicsCount, strConfigFilePathName, filePath, PARSE_TYPE.PARSE_RESULT);
            }
            catch (Exception ex)
            {
                throw new Exception("HandleResultsFile :" + ex.Message);
            }
        }

        /// <summary>
        /// Fallback lookup for a configured file name that has no exact match on disk. Spaces are
        /// removed from each real file name and case is ignored. Example: the configured name
        /// spkfr.csv matches a file named "SPK FR.csv". It returns the full path, or an empty
        /// string when nothing matches; a missing folder raises an exception that is rethrown with
        /// this method's name.
        /// </summary>
        private string GetRequiredFileName(string path, string fileName)
        {
            try
            {
                System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(path);
                foreach (FileInfo fi in directory.GetFiles())
                {
                    //process the file here
                    string tmpStr = fi.Name.Replace(" ", "");
                    //如果和配置文件保存的一致即找到
                    if (fileName.ToLower() == tmpStr.ToLower())
                    {
                        return fi.FullName;
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                throw new Exception("GetRequiredFileName :" + ex.Message);
            }
        }

        /// <summary>
        /// Builds one ResultInfos per item and stores it in gLimitInfos or gResultsInfo under the
        /// trimmed item name. The item's INI entry names either one file, which is split into
        /// per-unit data, or one file per unit, read in order as units 0, 1 and so on. Rows are
        /// named by an explicit INI layout when one is given; otherwise row-count rules pick the
        /// names, and those rules differ for limits and results.
        /// </summary>
        private void ParseConfigOrResultsFile(List<string> items, int count, string strConfigFilePathName, string filePath, PARSE_TYPE testType)
        {
            try
            {
                foreach (string item in items)
                {
                    string testName = item.Trim();
                    ResultInfos resultInfo = new ResultInfos();
                    resultInfo.layoutInfo = new LayoutInfo();
                    // New containers are made for each item, so items that read the same file
                    // still get maps of their own.
                    resultInfo.results = new Dictionary<ushort, Dictionary<string, List<double>>>();
                    GetLayoutInfo(testName, strConfigFilePathName, testType, ref resultInfo.layoutInfo);
                    //limit文件未配置则跳过
                    if ((resultInfo.layoutInfo.fileNames == null) && (PARSE_TYPE.PARSE_LIMIT == testType))
                    {
                        // A limit item without an INI entry is left out of gLimitInfos, so
                        // HandleResults writes blank limits for it.
                        continue;
                    }
                    if ((resultInfo.layoutInfo.fileNames == null) && (PARSE_TYPE.PARSE_RESULT == testType))
                    {
                        throw new Exception(item + " result file names in ini file should not be empty!");
                    }
                    // Either one file shared by all units or exactly one file per unit; with count
                    // 1 both rules agree. Example: count 2 with three file names fails here.
                    if (resultInfo.layoutInfo.fileNames.Count != 1 && resultInfo.layoutInfo.fileNames.Count != count)
                    {
                        throw new Exception(item + "  file count error!");
                    }

                    //1 one file
                    if (resultInfo.layoutInfo.fileNames.Count == 1)
                    {
                        Dictionary<string, List<double>> testResultOrLimits = new Dictionary<string, List<double>>();                       
                        List<string> lines;

                        // The exact path is tried first; GetRequiredFileName is used only when
                        // that file is absent.
                        string file = filePath + @"\" + resultInfo.layoutInfo.fileNames[0].Trim();
                        if (!System.IO.File.Exists(file))
                        {
                            string destFile = GetRequiredFileName(filePath, resultInfo.layoutInfo.fileNames[0].Trim());
                            if (destFile.Length == 0)
                            {
                                throw new Exception(resultInfo.layoutInfo.fileNames[0] + "  not exist!");
                            }
                            lines = new List<string>(System.IO.File.ReadAllLines(destFile));
                        }
                        else
                        {
                            lines = new List<string>(System.IO.File.ReadAllLines(file));
                        }

                        //如果INI配置文件中配置了csv文件每行的数据格式，则进入该处理逻辑
                        if (resultInfo.layoutInfo.layout != null)
                        {
                            // Line n of the file becomes the row named by layout entry n. Extra
                            // lines are ignored, a shorter file just gives fewer rows, and a
                            // repeated name keeps the later line.
                            for (int index = 0; index < resultInfo.layoutInfo.layout.Count; index++)
                            {
                                if (index > lines.Count - 1)
                                {
                                    break;
                                }
                                List<double> onelayout = new List<double>();
                                string str = lines[index];
                                //末尾的空格去掉
                                int i = str.Length;
                                // Trailing delimiters are cut so that a line like "FREQ,100,200,,"
                                // does not add empty cells, which would turn into zeros below.
                                while ((i >= 1) && str[i - 1] == gContentDelimiter)
                                {
                                    str = str.Remove(i - 1);
                                    i--;
                                }

                                string[] values = str.Split(gContentDelimiter);
                                //FREQ,freq1,freq2,...或者 USL,usl11,usl12,...
                                for (int j = resultInfo.layoutInfo.nValidColumnIndex; j < values.Length; j++)
                                {
                                    double value = 0;
                                    // Cells before nValidColumnIndex are skipped. Parsing uses the
                                    // current culture's number format, and a non-numeric cell
                                    // becomes 0 so that every row keeps its column count. Example:
                                    // with index 1, "USL,3,3.5" gives [3, 3.5].
                                    if (double.TryParse(values[j], out value))
                                    {
                                        onelayout.Add(value);
                                    }
                                    else //如果测试结果数据不是纯数字的，为保持最后产生的csv文件的行的格式一致，该列输出0.0
                                    {
                                        onelayout.Add(0);
                                    }
                                }
                                testResultOrLimits[resultInfo.layoutInfo.layout[index]] = onelayout;
                            }
                        }
                        //CSV Format:  freq,usl,[lsl] ，在CSV文件里面横向值数值是多个limit node值对（freq,usl,[lsl])依次排列
                        else if (PARSE_TYPE.PARSE_LIMIT == testType)
                        {
                            string[] layout = null;

                            //非空行
                            List<string> textlines=new List<string>();
                            foreach (string l in lines)
                            {
                                // Only null or empty lines are dropped; a line of spaces stays and
                                // counts toward the line total that chooses the layout.
                                if(string.IsNullOrEmpty (l)==false )
                                {
                                    textlines.Add(l);
                                }
                            }

                            // Non-empty lines per unit picks the layout once the 2- and 3-line
                            // cases are ruled out. For example, 6 lines with count 2 gives col 3,
                            // so the layout is FREQ,USL,LSL. Integer division drops any remainder,
                            // so 7 lines with count 2 also gives 3.
                            // A count of 0 gives col 0, and no unit reads the lines.
                            int col = count > 0 ? textlines.Count / count : 0;
                            
                            //Fixed FREQ, USL
                            if (textlines.Count < 2)//最少一组FREQ,USL
                            {
                                throw new Exception("Limits format error in " + resultInfo.layoutInfo.fileNames[0]);
                            }
                            // The 2- and 3-line cases are checked before col, so such a file gives
                            // one row set reused by every unit, even when count is larger.
                            if (textlines.Count == 2)//如果只有2行一个freq，一个usl
                            {
                                layout = new string[] { "FREQ", "USL" };
                            }
                            else if (textlines.Count == 3)//如果用3行一个freq，2个usl/lsl
                            {
                                layout = new string[] { "FREQ", "USL", "LSL" };
                            }
                            else if (col == 2)//limits隔列，此处得出一共几列
                            {
                                layout = new string[] { "FREQ", "USL" };
                            }
                            else if (col == 3)
                            {
                                layout = new string[] { "FREQ", "USL", "LSL" };
                            }
                            else
                            {
                                // In the four-row layout, both FREQ rows write the same dictionary
                                // key below. The later FREQ row replaces the earlier one, so
                                // USL and LSL are both matched against that single FREQ list.
                                layout = new string[] { "FREQ", "USL", "FREQ", "LSL" };
                            }

                            // Each unit reads the next block of layout.Length rows. When a row
                            // would fall past the last line, that row comes from unit 0's block
                            // instead. Example: two lines, FREQ and USL, with count 3 give units 1
                            // and 2 the same rows as unit 0.
                            for (ushort i = 0; i < count; i++)
                            {
                                int nItems = layout.Length;
                                Dictionary<string, List<double>> perCountTestLimits = new Dictionary<string, List<double>>();
                                for (int j = 0; j < nItems; j++)
                                {
                                    int k = i;
                                    List<double> onelayout = new List<double>();
                                    if ((i * nItems + j) >= textlines.Count)
                                    {
                                        k = 0;
                                    }
                                    string str = textlines[k * nItems + j];
                                    int m = str.Length;
                                    while ((m >= 1) && str[m - 1] == gContentDelimiter)
                                    {
                                        str = str.Remove(m - 1);
                                        m--;
                                    }

                                    string[] values = str.Split(gContentDelimiter);
                                    //FREQ,freq1,freq2,...或者 USL,usl11,usl12,...
                                    for (int v = resultInfo.layoutInfo.nValidColumnIndex; v < values.Length; v++)
                                    {
                                        double value = 0;
                                        if (double.TryParse(values[v], out value))
                                        {
                                            onelayout.Add(value); 
                                        }
                                        else //如果测试结果数据不是纯数字的，为保持最后产生的csv文件的行的格式一致，该列输出0.0
                                        {
                                            onelayout.Add(0);
                                        }
                                    }
                                    perCountTestLimits[layout[j]] = onelayout;
                                }
                                resultInfo.results[i] = perCountTestLimits;
                            }

                        }
                        else
                        {
                            string[] layout = null;
                            //CSV Format:  总列数或者前两列名称由Result File的Freq/Result决定
                            int lineCount = lines.Count > count * 2 ? count * 2 : lines.Count;
                            if ((lineCount != count * 2) && (lineCount != count + 1) && (lineCount != 2))
                            {
                                throw new Exception("Result format error in " + resultInfo.layoutInfo.fileNames[0]);
                            }

                            
                            // Example: count 3 gives the names FREQ, RESULT1, RESULT2 and RESULT3.
                            // With count 1, count+1 and count*2 both equal 2, and this branch is
                            // taken.
                            if (lineCount == count + 1)//一列freq, 每部分的count列result, 
                            {
                                layout = new string[lineCount];
                                for (int j = 0; j < lineCount; j++)
                                {
                                    if (j == 0)//依次把FREQ,RESULT1,RESULT2....记录到数组
                                        layout[0] = "FREQ";
                                    else
                                    {
                                        layout[j] = "RESULT" + j.ToString();
                                    }
                                }
                            }
                            else
                            {
                                // Even rows are FREQ and odd rows are RESULT plus their row
                                // number, so count 2 gives FREQ, RESULT1, FREQ, RESULT3. The
                                // second FREQ row overwrites the first in the dictionary below.
                                layout = new string[lineCount];
                                for (int j = 0; j < lineCount; j++)
                                {
                                    if (j % 2 == 0)
                                        layout[j] = "FREQ";
                                    else
                                    {
                                        layout[j] = "RESULT" + j.ToString();
                                    }
                                }
                            }
                            
                            for (int i = 0; i < lineCount; i++)//i表示第几行
                            {
                                List<double> onelayout = new List<double>();
                                string str = lines[i];
                                //末尾的空格去掉
                                int index = str.Length;
                                while ((index >= 1) && str[index - 1] == gContentDelimiter)
                                {
                                    str = str.Remove(index - 1);
                                    index--;
                                }

                                string[] values = str.Split(gContentDelimiter);
                                //FREQ,freq1,freq2,...或者 USL,usl11,usl12,...
                                for (int j = resultInfo.layoutInfo.nValidColumnIndex; j < values.Length; j++)  //第一个表示test item name
                                {
                                    double value = 0;
                                    if (double.TryParse(values[j], out value))
                                    {
                                        onelayout.Add(value);    //保存为double格式
                                    }
                                    else //如果测试结果数据不是纯数字的，为保持最后产生的csv文件的行的格式一致，该列输出0.0
                                    {
                                        onelayout.Add(0);
                                    }
                                }
                                testResultOrLimits[layout[i]] = onelayout;
                            }
                        }
                        
                        if (PARSE_TYPE.PARSE_LIMIT == testType)
                        {
                            // Rows named by a layout form one limit set, shared by every unit.
                            if (resultInfo.layoutInfo.layout != null)
                            {
                                for (ushort i = 0; i < count; i++)
                                {
                                    // The same dictionary object is stored for every unit, so a
                                    // change made through one unit shows in all of them.
                                    resultInfo.results[i] = testResultOrLimits;
                                }
                            }
                            // Limits parsed without an explicit layout were already split per unit
                            // above, so only storing them is left.
                            gLimitInfos[testName] = resultInfo;
                        }
                        else
                        {
                            // Reversal happens before the per-unit split, so every unit's result
                            // list stays aligned with the shared frequency list.
                            testResultOrLimits = SortResultsAscending(testResultOrLimits);
                            //按limit数量来解析：FREQ,RESULT1,RESULT2,[FREQ],,,
                            for (ushort i = 0; i < count; i++)
                            {
                                //第一行为表头，所以数据必需要大于两行（2，3，4）
                                if (i > (testResultOrLimits.Count - 2))
                                {
                                    // Unit i needs an entry at position i+1, because position 0 is
                                    // the frequency row. With only FREQ and RESULT1, units above
                                    // index 0 get no entry, and HandleResults skips them.
                                    break;
                                }
                                Dictionary<string, List<double>> perCountTestResults = new Dictionary<string, List<double>>();
                                // The first enumerated row is copied under its own key, normally
                                // FREQ, and the row at position i+1 is copied under the fixed key
                                // RESULT. Example: rows FREQ, RESULT1 and RESULT2 give unit 1 the
                                // FREQ list plus RESULT2 under RESULT.
                                Dictionary<string, List<double>>.Enumerator enu = testResultOrLimits.GetEnumerator();
                                for (int j = 0; j < testResultOrLimits.Count; j++)
                                {
                                    if (enu.MoveNext())
                                    {
                                        if (j == 0)
                                        {
                                            perCountTestResults[enu.Current.Key] = enu.Current.Value;
                                        }
                                        else
                                        {
                                            if (i == (j - 1))
                                            {
                                                perCountTestResults["RESULT"] = enu.Current.Value;
                                            }
                                        }
                                    }
                                }
                                resultInfo.results[i] = perCountTestResults;
                            }
                            // The item is stored even when no unit passed the check above; it then
                            // holds an empty unit map and adds no columns.
                            gResultsInfo[testName] = resultInfo;
                        }
                    }
                    //Mutiple files
                    else
                    {
                        // Each listed file becomes the next unit index, so the order of names in
                        // the INI decides which unit a file describes.
                        ushort unitIndex = 0;
                        foreach (string file in resultInfo.layoutInfo.fileNames)
                        {
                            Dictionary<string, List<double>> testResultOrLimits = new Dictionary<string, List<double>>();
                            List<string> lines;
                            
                            string filePathName = filePath + @"\" + file.Trim();

                            if (!System.IO.File.Exists(filePathName))
                            {
                                string destFile = GetRequiredFileName(filePath, file.Trim());
                                if (destFile.Length == 0)
                                {
                                    throw new Exception(file + "  not exist!");
                                }
                                lines = new List<string>(System.IO.File.ReadAllLines(destFile));
                            }
                            else
                            {
                                lines = new List<string>(System.IO.File.ReadAllLines(filePathName));
                            }

                            //如果INI配置文件中配置了csv文件每行的数据格式，则进入该处理逻辑
                            if (resultInfo.layoutInfo.layout !=null)
                            {
                                for (int index = 0; index < resultInfo.layoutInfo.layout.Count; index++)
                                {
                                    if (index > lines.Count - 1)
                                    {
                                        break;
                                    }
                                    List<double> onelayout = new List<double>();
                                    string str = lines[index];
                                    //末尾的空格去掉
                                    int i = str.Length;
                                    while ((i >= 1) && str[i - 1] == gContentDelimiter)
                                    {
                                        str = str.Remove(i - 1);
                                        i--;
                                    }

                                    string[] values = str.Split(gContentDelimiter);
                                    //FREQ,freq1,freq2,...或者 USL,usl11,usl12,...
                                    for (int j = resultInfo.layoutInfo.nValidColumnIndex; j < values.Length; j++)
                                    {
                                        double value = 0;
                                        if (double.TryParse(values[j], out value))
                                        {
                                            onelayout.Add(value);
                                        }
                                        else //如果测试结果数据不是纯数字的，为保持最后产生的csv文件的行的格式一致，该列输出0.0
                                        {
                                            onelayout.Add(0);
                                        }
                                    }
                                    testResultOrLimits[resultInfo.layoutInfo.layout[index]] = onelayout;
                                }
                            } 
                            else if (PARSE_TYPE.PARSE_RESULT == testType)
                            {
                                string[] layout = null;
                                int numlines = lines.Count;
                                // A per-unit result file needs exactly two lines, frequencies then
                                // results. Blank lines count toward the total here, unlike in the
                                // single-file limit case.
                                if (numlines != 2)//一列freq,一列结果
                                {
                                    throw new Exception("Result format error in " + file);
                                }
                                else
                                {
                                    layout = new string[2] { "FREQ", "RESULT" };
                                }

                                for (int i = 0; i < numlines; i++)//i表示第几行
                                {
                                    List<double> onelayout = new List<double>();
                                    string str = lines[i];
                                    //末尾的空格去掉
                                    int col = str.Length;
                                    while ((col >= 1) && str[col - 1] == gContentDelimiter)
                                    {
                                        str = str.Remove(col - 1);
                                        col--;
                                    }

                                    string[] values = str.Split(gContentDelimiter);
                                    //FREQ,freq1,freq2,...或者 USL,usl11,usl12,...
                                    for (int j = resultInfo.layoutInfo.nValidColumnIndex; j < values.Length; j++)  //第一个表示test item name
                                    {
                                        double value = 0;
                                        if (double.TryParse(values[j], out value))
                                        {
                                            onelayout.Add(value);    //保存为double格式
                                        }
                                        else //如果测试结果数据不是纯数字的，为保持最后产生的csv文件的行的格式一致，该列输出0.0
                                        {
                                            onelayout.Add(0);
                                        }
                                    }
                                    testResultOrLimits[layout[i]] = onelayout;
                                }
                            }
                            else
                            {
                                string[] layout = null;
                                // Only the first four lines are read: 2 lines mean FREQ,USL, 3
                                // mean FREQ,USL,LSL, and 4 mean FREQ,USL,FREQ,LSL, where the
                                // second FREQ row replaces the first. Blank lines are not dropped
                                // here.
                                int lineCount = lines.Count > 4 ? 4 : lines.Count;
                                //CSV Format:  freq,usl,[lsl] ，在CSV文件里面横向值数值是多个limit node值对（freq,usl(,lsl)）依次排列
                                //Fixed FREQ, USL
                                if (lineCount < 2)//最少一组FREQ,USL
                                {
                                    throw new Exception("Limits format error in " + file);
                                }
                                if (lineCount < 3)//如果只有2行一个freq，一个usl
                                {
                                    layout = new string[] { "FREQ", "USL" };
                                }
                                else if (lineCount < 4)//如果用3行一个freq，2个usl/lsl
                                {
                                    layout = new string[] { "FREQ", "USL", "LSL" };
                                }
                                else
                                {
                                    layout = new string[] { "FREQ", "USL", "FREQ", "LSL" };
                                }
                                for (int i = 0; i < lineCount; i++)//i表示第几行，最多4行
                                {
                                    List<double> onelayout = new List<double>();
                                    string str = lines[i];
                                    //末尾的空格去掉
                                    int col = str.Length;
                                    while ((col >= 1) && str[col - 1] == gContentDelimiter)
                                    {
                                        str = str.Remove(col - 1);
                                        col--;
                                    }

                                    string[] values = str.Split(gContentDelimiter);
                                    //FREQ,freq1,freq2,...或者 USL,usl11,usl12,...
                                    for (int j = resultInfo.layoutInfo.nValidColumnIndex; j < values.Length; j++)  //第一个表示test item name
                                    {
                                        double value = 0;
                                        if (double.TryParse(values[j], out value))
                                        {
                                            onelayout.Add(value);    //保存为double格式
                                        }
                                        else //如果测试结果数据不是纯数字的，为保持最后产生的csv文件的行的格式一致，该列输出0.0
                                        {
                                            onelayout.Add(0);
                                        }
                                    }
                                    testResultOrLimits[layout[i]] = onelayout;
                                }
                            }

                            // Each result file gets the ascending reversal on its own; limit files
                            // are stored in file order without it.
                            if (testType==PARSE_TYPE.PARSE_RESULT)
                            {
                                resultInfo.results[unitIndex++] = SortResultsAscending(testResultOrLimits);
                            }
                            else
                            {
                                resultInfo.results[unitIndex++] = testResultOrLimits;
                            }
                        }
                        
                        if (PARSE_TYPE.PARSE_LIMIT == testType)
                        {
                            gLimitInfos[testName] = resultInfo;
                        }
                        else
                        {
                            gResultsInfo[testName] = resultInfo;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("ParseConfigOrResultsFile :" + ex.Message);
            }
        }

        /// <summary>
        /// Reads the item's entry from the Limits or Results section. Its format is comma-separated
        /// file names, optionally followed by '|' and a layout made of a column index and then row
        /// names. Example: "a.csv,b.csv|1,FREQ,RESULT" gives two files, data from column 1 on, and
        /// rows FREQ and RESULT. An empty value leaves fileNames unset, which the caller checks
        /// for.
        /// </summary>
        private void GetLayoutInfo(string testName, string strConfigFilePathName, PARSE_TYPE testType, ref LayoutInfo layoutInfo)
        {
            try
            {
                string itemInfo = "";
                string sectionName = "";

                if (PARSE_TYPE.PARSE_LIMIT == testType)
                {
                    sectionName = @"Limits";
                }
                else
                {
                    sectionName = @"Results";
                }
                itemInfo = INIOperation.INIGetStringValue(strConfigFilePathName, sectionName, testName, "");
                if (itemInfo.Length != 0)
                {
                    //test item file name 和 layout 解析
                    string[] lines = itemInfo.Split('|');
                    if (lines.Length == 0)
                    {
                        throw new Exception(testName + "  Test item format of limit error!");
                    }
                    layoutInfo.fileNames = new List<string>();
                    foreach (string str in lines[0].Split(','))
                    {
                        if (str.Length > 0)
                        {
                            layoutInfo.fileNames.Add(str.Trim());
                        }
                    }
                    if (lines.Length > 1)
                    {
                        string[] layoutInfos = lines[1].Split(',');
                        // A column index and at least one more piece are required, so "1" alone
                        // fails. "1," passes with an empty layout list, because empty names are
                        // skipped. A non-numeric index makes ushort.Parse throw.
                        if (layoutInfos.Length < 2)
                        {
                            throw new Exception(testName + "  layout format of limit error!");
                        }
                        layoutInfo.nValidColumnIndex = ushort.Parse(layoutInfos[0]);
                        layoutInfo.layout = new List<string>();
                        for (int i = 1; i < layoutInfos.Length; i++)
                        {
                            if (layoutInfos[i].Length > 0)
                            {
                                layoutInfo.layout.Add(layoutInfos[i].Trim());
                            }
                        }
                    }
                    else
                    {
                        // Without a layout part, data start at VALID_COLUMN_INDEX from section
                        // Common, with 3 passed as the fallback.
                        layoutInfo.nValidColumnIndex = ushort.Parse(INIOperation.INIGetStringValue(strConfigFilePathName, "Common", "VALID_COLUMN_INDEX", "3"));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("GetLayoutInfo :" + ex.Message);
            }
        }

        /// <summary>
        /// The order is judged from the first and last frequency only. When the first is larger,
        /// every row is reversed so the values stay paired. Example: FREQ [8000,1000,100] with
        /// RESULT [1,2,3] becomes [100,1000,8000] and [3,2,1]. A missing FREQ row, or one with
        /// fewer than two values, leaves the data unchanged.
        /// </summary>
        private Dictionary<string, List<double>> SortResultsAscending(Dictionary<string, List<double>> results)
        {
            try
            {
                // The lists are reversed in place, so the reversal also changes the caller's
                // dictionary.
                if (results.ContainsKey("FREQ"))
                {
                    List<double> freq = results["FREQ"];
                    if (freq.Count > 1)
                    {
                        if (freq[0] > freq[freq.Count - 1])
                        {
                            foreach (string key in results.Keys)
                            {
                                results[key].Reverse();
                            }
                            return results;
                        }
                        else
                        {
                            return results;
                        }
                    }
                    else
                    {
                        return results;
                    }
                }
                else
                {
                    return results;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SortResultsAscending :" + ex.Message);
            }
        }

    }
}
