/*
 * Drives frmMain through FormRun against a fresh temporary tree of logs named ex plus yyMMdd, then
 * checks what each rule archives under out/LogFiles and which logs it deletes. Archives come from
 * the rar stub and are read back as zip files. Manual runs use a fixed date, while unattended runs
 * start BackIIsLog.exe as its own process. xUnit makes a new instance for each test, so each test
 * gets its own root, which Dispose removes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace BackIIsLog.Tests
{
    public class FrmMainTests : IDisposable
    {
        private const string Month = "当前时间之前的一个月";
        private const string Done = "已经全部完成!\n是否打开生成文件夹?";
        /// <summary>
        /// With this date the month before is 2611, the day before is 261212, and days 1-9 of the
        /// current month start with 26120.
        /// </summary>
        private static readonly DateTime Date = new DateTime(2026, 12, 13);

        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private string Source => Path.Combine(root, "src");
        private string Target => Path.Combine(root, "out");
        private string Logs => Path.Combine(Source, "LogFiles", "W3SVC1");

        /// <summary>
        /// src/LogFiles/W3SVC1 with one log a day given as yyMMdd.
        /// </summary>
        private void Tree(params string[] days)
        {
            Directory.CreateDirectory(Logs);
            foreach (string day in days)
                File.WriteAllText(Path.Combine(Logs, "ex" + day + ".log"), day);
        }

        public void Dispose()
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        private string[] LogsLeft() => Directory.GetFiles(Logs).Select(Path.GetFileName).OrderBy(n => n).ToArray();

        /// <summary>
        /// Opens out/LogFiles/folder/prefix.rar as a zip and sorts the entry names, so the order in
        /// which the stub packed them does not matter.
        /// </summary>
        private string[] Archived(string folder, string prefix)
        {
            using (ZipArchive zip = new ZipArchive(File.OpenRead(Path.Combine(Target, "LogFiles", folder, prefix + ".rar"))))
                return zip.Entries.Select(e => e.Name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void ParamsQueryTurnsEachRuleIntoItsPrefix()
        {
            FormRun.WriteSettings(FormRun.Rar);
            string[] prefixes = null;
            FormRun.Run(run =>
            {
                // The prefixes derive from 2026-03-01: the day before is 260228 because 2026 is
                // not a leap year, the month before is 2602, and the year before is 25.
                run.Control<DateTimePicker>("dateTimePicker1").Value = new DateTime(2026, 3, 1);
                ComboBox rules = run.Control<ComboBox>("cbDefined");
                // ParamsQuery runs on the UI thread for each of the twelve rules plus an unknown
                // name, and the unknown name yields exxxxxxxxxxx.
                prefixes = rules.Items.Cast<string>().Concat(new[] { "no such rule" }).Select(run.Form.ParamsQuery).ToArray();
            }, run => true);

            // Prefixes ex26030 to ex26033 match March days 01-09, 10-19, 20-29 and 30-31, and
            // ex26020 to ex26023 match the same groups of days in February.
            Assert.Equal(new[] { "ex260228", "ex2602", "ex25", "ex26030", "ex26031", "ex26032", "ex26033",
                "ex26020", "ex26021", "ex26022", "ex26023", "ex260228", "exxxxxxxxxxx" }, prefixes);
        }

        [Fact]
        public void StartWritesDefaultSettingsAndRarTextReplacesThePath()
        {
            // With no settings file the form writes a default one whose Rar path does not exist
            // here, so the missing-path message is expected twice.
            File.Delete(FormRun.Settings);
            string[] shown = null;
            FormRun run = FormRun.Run(r =>
            {
                ComboBox rules = r.Control<ComboBox>("cbDefined");
                shown = new[] { rules.Items.Count.ToString(), (string)rules.SelectedItem,
                    r.Control<DateTimePicker>("dateTimePicker1").Value.Date.ToString("d") };
                r.Control<Button>("btnStart").PerformClick();
            }, r => r.Boxes.Count == 2);

            string missing = @"WinRar 路径错误。C:\Program Files\winrar\Rar.exe 找不到";
            Assert.Equal(new[] { missing, missing }, run.Boxes);
            // These are the defaults the user sees: twelve rules, the month rule selected, and
            // today's date in the picker.
            Assert.Equal(new[] { "12", Month, DateTime.Today.ToString("d") }, shown);
            XmlDocument settings = new XmlDocument();
            settings.Load(FormRun.Settings);
            XmlElement child = (XmlElement)settings.SelectSingleNode("/root/child");
            Assert.Equal(new[] { "", "", "", @"C:\Program Files\winrar\Rar.exe" }, new[] {
                child.GetAttribute("SourcePath"), child.GetAttribute("TargetPath"), child.GetAttribute("Poly"), child.InnerText });

            FormRun.WriteSettings(FormRun.Rar);
            // Pointing the element text at the stub makes the message go away, so the Rar path is
            // read from that text.
            Assert.Empty(FormRun.Run(r => { }, r => true).Boxes);

            // An entry without its attributes is reported, and the window still opens.
            File.WriteAllText(FormRun.Settings, "<root><child SourcePath=\"\" TargetPath=\"\" Poly=\"\">" + FormRun.Rar + "</child><child /></root>");
            Assert.Single(FormRun.Run(r => { }, r => true).Boxes);
        }

        [Fact]
        public void ManualBackupArchivesEachRuleIntoItsFolder()
        {
            FormRun.WriteSettings(FormRun.Rar);
            Tree("261013", "261105", "261130", "261201", "261212");

            // The month rule packs 261105 and 261130 into Month/ex2611.rar and deletes them, while
            // the October and December logs stay.
            FormRun run = FormRun.Backup(Source, Target, Month, Date);
            Assert.Equal(new[] { Done }, run.Boxes);
            Assert.Equal("全部完成!", run.Info);
            Assert.Equal(new[] { "ex261105.log", "ex261130.log" }, Archived("Month", "ex2611"));
            Assert.Equal(new[] { "ex261013.log", "ex261201.log", "ex261212.log" }, LogsLeft());

            // These three rules archive without deleting: 1-9 picks 261201, the day before picks
            // 261212, and the increment rule files the day before into the month archive ex2612.
            FormRun.Backup(Source, Target, "本月的1-9号", Date);
            Assert.Equal(new[] { "ex261201.log" }, Archived("Day", "ex26120"));
            FormRun.Backup(Source, Target, "当前时间之前的一天", Date);
            Assert.Equal(new[] { "ex261212.log" }, Archived("Day", "ex261212"));
            FormRun.Backup(Source, Target, "按月备份（每一天增量）", Date);
            Assert.Equal(new[] { "ex261212.log" }, Archived("MonthIncrement", "ex2612"));
            Assert.Equal(new[] { "ex261013.log", "ex261201.log", "ex261212.log" }, LogsLeft());
        }

        [Fact]
        public void BackupNeedsAnExistingSourceAndATarget()
        {
            FormRun.WriteSettings(FormRun.Rar);
            Tree("261105");

            // An empty or missing source and an empty target are each refused with a message
            // before anything is created or deleted.
            Assert.Equal(new[] { "请重新选择源文件夹!" }, FormRun.Backup("", Target, Month, Date).Boxes);
            Assert.Equal(new[] { "请重新选择源文件夹!" }, FormRun.Backup(Path.Combine(root, "missing"), Target, Month, Date).Boxes);
            Assert.Equal(new[] { "请重新选择保存路径!" }, FormRun.Backup(Source, "", Month, Date).Boxes);
            Assert.False(Directory.Exists(Target));
            Assert.Equal(new[] { "ex261105.log" }, LogsLeft());
        }

        [Fact]
        public void UnattendedBackupRunsBySettingsAndExits()
        {
            // The month before the real clock, so the month rule in the settings finds this log
            // whenever the test runs.
            string month = DateTime.Now.AddMonths(-1).ToString("yyMM");
            Tree(month + "01");
            FormRun.WriteSettings(FormRun.Rar, Source, Target, Month);

            // The settings carry source, target and rule, so the program backs up without input
            // and must exit by itself with code 0.
            RunUnattended("mono");
            Assert.Equal(new[] { "ex" + month + "01.log" }, Archived("Month", "ex" + month));
            Assert.Empty(LogsLeft());

            // On the first of a month the daily rule also deletes the logs of two months before,
            // in each log folder, and every folder is archived by the same day.
            string second = Path.Combine(Source, "LogFiles", "W3SVC2");
            Directory.CreateDirectory(second);
            foreach (string folder in new[] { Logs, second })
                foreach (string day in new[] { "261031", "261130" })
                    File.WriteAllText(Path.Combine(folder, "ex" + day + ".log"), day);
            FormRun.WriteSettings(FormRun.Rar, Source, Target, "当前时间之前的一天");
            // faketime sets the clock to 2026-12-01 02:00, so the day before is 261130 and
            // October's 261031 logs are two months back.
            RunUnattended("faketime", "\"2026-12-01 02:00:00\" mono ");
            // The Day folder holds exactly one archive, although both log folders had a 261130
            // log.
            Assert.Equal(new[] { "ex261130.rar" }, Directory.GetFiles(Path.Combine(Target, "LogFiles", "Day")).Select(Path.GetFileName));
            Assert.Equal(new[] { "ex261130.log" }, LogsLeft());
            Assert.Equal(new[] { "ex261130.log" }, Directory.GetFiles(second).Select(Path.GetFileName));
        }

        private static void RunUnattended(string command, string arguments = "")
        {
            // The arguments come before the quoted program path, so the faketime run becomes
            // faketime, the quoted time, mono, then the path.
            Process program = Process.Start(new ProcessStartInfo(command, arguments + "\"" + Path.Combine(Application.StartupPath, "BackIIsLog.exe") + "\"")
            {
                UseShellExecute = false
            });
            Assert.True(program.WaitForExit(60000));
            Assert.Equal(0, program.ExitCode);
        }

        [Fact]
        public void StopAsSoonAsItCanBePressedArchivesNothing()
        {
            FormRun.WriteSettings(FormRun.Rar);
            Tree("261105");

            FormRun run = FormRun.Run(r =>
            {
                Button stop = r.Control<Button>("btnStop");
                // Stop is clicked the moment the run enables it.
                stop.EnabledChanged += (s, e) => { if (stop.Enabled) stop.PerformClick(); };
                r.Start(Source, Target);
            }, r => r.Boxes.Count > 0);

            Assert.Equal(new[] { "已经取消!\n是否打开生成所在文件夹?" }, run.Boxes);
            Assert.Equal("已取消!", run.Info);
            // Listing a missing folder would throw, so this also shows the run created the target
            // before it was cancelled.
            Assert.Empty(Directory.GetFileSystemEntries(Target));
            Assert.Equal(new[] { "ex261105.log" }, LogsLeft());
        }

        [Fact]
        public void ClosingDuringARunEndsIt()
        {
            FormRun.WriteSettings(FormRun.Rar);
            Tree("261105");

            FormRun run = FormRun.Run(r =>
            {
                r.Start(Source, Target);
                // done never holds, so only the form's own Close can end the run, and FormRun's
                // 60-second join fails if the window stays open.
                r.Form.Close();
            }, r => false);

            Assert.Empty(run.Boxes);
            Assert.Equal(new[] { "ex261105.log" }, LogsLeft());
        }

        [Fact]
        public void BrowseFillsSourceAndAnEmptyTarget()
        {
            FormRun.WriteSettings(FormRun.Rar);
            Tree();
            string[] texts = null;
            FormRun.Run(r =>
            {
                // The form's private folder dialog is preset, and FormRun answers it OK, so each
                // browse button receives that path.
                FolderBrowserDialog dialog = (FolderBrowserDialog)typeof(frmMain)
                    .GetField("folderBrowserDialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(r.Form);
                dialog.SelectedPath = Source;
                r.Control<Button>("btnBrowserSource").PerformClick();
                string[] afterSource = { r.Control<TextBox>("txtSource").Text, r.Control<TextBox>("txtTarget").Text };
                dialog.SelectedPath = Logs;
                r.Control<Button>("btnBrowserTarget").PerformClick();
                texts = afterSource.Concat(new[] { r.Control<TextBox>("txtTarget").Text }).ToArray();
            }, r => true);

            // Browsing the source also fills the still-empty target, and browsing the target
            // replaces only the target.
            Assert.Equal(new[] { Source, Source, Logs }, texts);
        }

        [Fact]
        public void LogGetsTheDelOutputOfMonthAndYearRuns()
        {
            FormRun.WriteSettings(FormRun.Rar);
            Tree("261105");
            // error.txt beside the program collects the delete command's output, and it is removed
            // first so that only this test's lines are found.
            string log = Path.Combine(Application.StartupPath, "error.txt");
            File.Delete(log);

            FormRun.Backup(Source, Target, Month, Date);
            Assert.Contains("Deleted file - " + Path.Combine(Logs, "ex261105.log"), File.ReadAllText(log));

            // Hourly logs of a year: cmd prints more than a pipe holds before it exits.
            Tree(Enumerable.Range(0, 1200).Select(hour => new DateTime(2025, 1, 1).AddHours(hour).ToString("yyMMddHH")).ToArray());
            // The year rule matches prefix ex25, so all 1200 logs are archived and deleted.
            FormRun.Backup(Source, Target, "当前时间之前的一年", Date);
            Assert.Empty(LogsLeft());
            // 1200 hours from 2025-01-01 end at hour 1199, which is 2025-02-19 23:00, the last
            // file, so finding its line shows the output was read to the end.
            Assert.Contains("Deleted file - " + Path.Combine(Logs, "ex25021923.log"), File.ReadAllText(log));
        }

        [Fact]
        public void FailingRarDeletesNothing()
        {
            // /bin/false exits with failure, so the run still shows the completion prompt but
            // keeps the log.
            FormRun.WriteSettings("/bin/false");
            Tree("261105");

            Assert.Equal(new[] { Done }, FormRun.Backup(Source, Target, Month, Date).Boxes);
            Assert.Equal(new[] { "ex261105.log" }, LogsLeft());
        }
    }
}
