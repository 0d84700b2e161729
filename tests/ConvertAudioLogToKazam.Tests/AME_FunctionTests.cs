/*
 * Tests the plug-in end to end. Each run writes an INI config and CSV files into a fresh temporary
 * folder and calls AME_Function with "CONFIGFILE_PATHNAME=...|SN=...". The tests then check the
 * reply ("1|Msg=OK" or "0|Msg=" plus a reason) and the rows of the Kazam CSV that was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ConvertAudioLogToKazam.Tests
{
    public class AME_FunctionTests
    {
        // Two speakers share one result file and one limit file; each microphone has its own.
        private const string Config = @"[Common]
SRCFILE_PATH={0}
LIMITSFILE_PATH={0}
DESTFILE_PATHNAME={0}/out\Kazam.csv
SPK_COUNT=2
MICS_COUNT=2
SPK_TEST_ITEMS=SPK_FR
MICS_TEST_ITEMS=MIC_FR
FREQPOINTS_CHECK=1
VALID_COLUMN_INDEX=1
[Limits]
SPK_FR=spk_limit.csv
MIC_FR=mic1_limit.csv,mic2_limit.csv
[Results]
SPK_FR=spk.csv
MIC_FR=mic1.csv,mic2.csv
";

        /// <summary>
        /// Returns a new dictionary on each call, so a test can change its copy. In spk.csv the
        /// frequencies are 1000,100 while the limit file has 100,1000. The expected output puts
        /// -2.5 under 100, so each value follows its frequency, not its column position.
        /// </summary>
        private static Dictionary<string, string> Files()
        {
            return new Dictionary<string, string>
            {
                { "spk.csv", "FREQ,1000,100\nL,-1.5,-2.5\nR,-3,-4\n" },
                { "spk_limit.csv", "FREQ,100,1000\nUSL,0,1\nLSL,-5,-6\n" },
                { "mic1.csv", "FREQ,100,1000\nRESULT,-30,-31\n" },
                { "mic1_limit.csv", "FREQ,100,1000\nUSL,-20,-21\n" },
                { "mic2.csv", "FREQ,100,1000\nRESULT,-32,-33\n" },
                { "mic2_limit.csv", "FREQ,100,1000\nUSL,-22,-23\nLSL,-40,-41\n" },
            };
        }

        /// <summary>Writes the config and files into a fresh folder, calls the plug-in as the host does.</summary>
        private static string Run(string config, Dictionary<string, string> files, out string[] csv)
        {
            // A unique folder per run keeps files from one run out of the next.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (KeyValuePair<string, string> file in files)
            {
                File.WriteAllText(Path.Combine(dir, file.Key), file.Value);
            }
            string ini = Path.Combine(dir, "Kazam.ini");
            File.WriteAllText(ini, string.Format(config, dir));
            string reply = new ConvertAudioLogToKazam().AME_Function("CONFIGFILE_PATHNAME=" + ini + "|SN=SN0001");
            string dest = dir + @"/out\Kazam.csv";
            // csv is null when no output file was written, for example after an error.
            csv = File.Exists(dest) ? File.ReadAllLines(dest) : null;
            return reply;
        }

        [Fact]
        public void ConvertsSpeakersAndMicrophonesToKazamRows()
        {
            Assert.Equal("1|Msg=OK", Run(Config, Files(), out string[] csv));
            // Both speakers take 0,1 and -5,-6 from the shared limit file. mic1_limit.csv has no
            // LSL row, so its two Lowlimit cells are empty. Headers are item_unit_frequency.
            Assert.Equal(new[]
            {
                "Uppperlimit,0,1,0,1,-20,-21,-22,-23",
                "Lowlimit,-5,-6,-5,-6,,,-40,-41",
                "Serial,SPK_FR_1_100,SPK_FR_1_1000,SPK_FR_2_100,SPK_FR_2_1000,MIC_FR_1_100,MIC_FR_1_1000,MIC_FR_2_100,MIC_FR_2_1000",
                "SN0001,-2.5,-1.5,-4,-3,-30,-31,-32,-33",
            }, csv);

            // With no speakers, the speaker items' shared limit file adds no columns.
            Assert.Equal("1|Msg=OK", Run(Config.Replace("SPK_COUNT=2", "SPK_COUNT=0"), Files(), out csv));
            // csv[2] is the Serial header row.
            Assert.Equal("Serial,MIC_FR_1_100,MIC_FR_1_1000,MIC_FR_2_100,MIC_FR_2_1000", csv[2]);

            // A shared limit file with its own layout gives the same limits to every speaker.
            Assert.Equal("1|Msg=OK", Run(Config.Replace("SPK_FR=spk_limit.csv", "SPK_FR=spk_limit.csv|1,FREQ,USL,LSL"), Files(), out csv));
            Assert.Equal("Uppperlimit,0,1,0,1,-20,-21,-22,-23", csv[0]);
            Assert.Equal("Lowlimit,-5,-6,-5,-6,,,-40,-41", csv[1]);
        }

        [Fact]
        public void ResultEntryWithItsOwnLayoutUsesItsColumnIndexAndRows()
        {
            // The result layout maps the file's rows by position. The row labelled THD is read as
            // RESULT1, and the third row falls outside the layout.
            string config = @"[Common]
SRCFILE_PATH={0}
LIMITSFILE_PATH={0}
DESTFILE_PATHNAME={0}/out\Kazam.csv
SPK_COUNT=1
SPK_TEST_ITEMS=THD
[Limits]
THD=thd_limit.csv
[Results]
THD=thd.csv|1,FREQ,RESULT1
";
            // The limit file has no layout of its own, so VALID_COLUMN_INDEX's default of 3 applies;
            // its single frequency's limits stand for every result frequency.
            var files = new Dictionary<string, string>
            {
                { "thd.csv", "FREQ,100,200\nTHD,0.5,0.7\nignored,9,9\n" },
                { "thd_limit.csv", "FREQ,,,100\nUSL,,,3\nLSL,,,0\n" },
            };
            Assert.Equal("1|Msg=OK", Run(config, files, out string[] csv));
            // The limit file's one frequency, 100, gives 3 and 0 for both result frequencies, 100
            // and 200.
            Assert.Equal(new[] { "Uppperlimit,3,3", "Lowlimit,0,0", "Serial,THD_100,THD_200", "SN0001,0.5,0.7" }, csv);
        }

        [Fact]
        public void ErrorsAreAnsweredWithTheirReason()
        {
            string[] csv;
            // There is no CONFIGFILE_PATHNAME key in the argument.
            Assert.Equal("0|Msg=Config File Path Name is empty", new ConvertAudioLogToKazam().AME_Function("SN=SN0001"));
            Assert.Equal("0|Msg=Can't find Config File",
                new ConvertAudioLogToKazam().AME_Function("CONFIGFILE_PATHNAME=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "none.ini") + "|SN=SN0001"));
            Assert.Equal("0|Msg=SPK_COUNT and MICS_COUNT can't set to 0 both!",
                Run(Config.Replace("SPK_COUNT=2", "SPK_COUNT=0").Replace("MICS_COUNT=2", "MICS_COUNT=0"), Files(), out csv));
            Assert.Equal("0|Msg=Src Path,limit file empty or dest file path name empty",
                Run(Config.Replace("SRCFILE_PATH={0}", "SRCFILE_PATH="), Files(), out csv));

            Dictionary<string, string> files = Files();
            files.Remove("spk.csv");
            // The reply ends with the missing file's name, two spaces, and "not exist!".
            Assert.EndsWith("spk.csv  not exist!", Run(Config, files, out csv));

            files = Files();
            // A result file with only its FREQ row.
            files["mic2.csv"] = "FREQ,100,1000\n";
            Assert.EndsWith("Result format error in mic2.csv", Run(Config, files, out csv));
            files = Files();
            files["mic2_limit.csv"] = "FREQ,100,1000\n";
            Assert.EndsWith("Limits format error in mic2_limit.csv", Run(Config, files, out csv));
            // The output file is null here, so nothing was written in this run.
            Assert.Null(csv);
        }

        [Fact]
        public void FrequencyMissingFromLimitsFailsOnlyWhenChecked()
        {
            Dictionary<string, string> files = Files();
            files["mic2_limit.csv"] = "FREQ,100,500\nUSL,-22,-23\nLSL,-40,-41\n";
            // mic2's limits lack 1000. With the check on, the reply names that frequency, its
            // column, and the limit frequencies.
            Assert.EndsWith("1000 of MIC_FR_2_1000 Can't be found in limit range:100,500", Run(Config, files, out string[] csv));

            Assert.Equal("1|Msg=OK", Run(Config.Replace("FREQPOINTS_CHECK=1", "FREQPOINTS_CHECK=0"), files, out csv));
            // With the check off, the unmatched 1000 column gets empty limit cells, while 100
            // still gets -22 and -40.
            Assert.Equal("Uppperlimit,0,1,0,1,-20,-21,-22,", csv[0]);
            Assert.Equal("Lowlimit,-5,-6,-5,-6,,,-40,", csv[1]);
        }
    }
}
