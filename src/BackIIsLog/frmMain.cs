/*
 * A Windows Forms window that archives log files with the Rar command-line tool and can delete the
 * archived originals. The constructor reads settings.xml. A complete first entry starts an
 * archiving worker at once, and that run closes the program when it ends; otherwise the user picks
 * folders, a rule and a date, then presses Start. The workers started by the constructor and by
 * Start begin by invoking a start delegate on the UI thread, which fills sourcePath, targetPath,
 * poly and polyString. They then walk each subdirectory of the source, find the W3SVC* folders
 * beneath it and archive the logs whose names begin with poly. Progress, completion and errors go
 * back to the UI thread through the four delegate fields, and btnStop, Dispose and OnClosing stop
 * the worker through the shared timedProgress field.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Xml;

namespace BackIIsLog
{
	public class frmMain : System.Windows.Forms.Form
	{
        /// <summary>
        /// Entries read from settings.xml by LoadXmlStartDate. Only the first entry drives the
        /// unattended run, and the field is null if loading failed.
        /// </summary>
        private PathColl<PathInfo> infocoll = new PathColl<PathInfo>();
        private DateTime startDateTime;
        /// <summary>
        /// The running worker. Stop paths set this to null, and the workers check for null before
        /// each source subdirectory, so a stop ends their loop at that point.
        /// </summary>
        private Thread timedProgress;
        private String sourcePath;
        private String targetPath;
        /// <summary>
        /// The file-name prefix built by ParamsQuery, "ex" followed by date digits. Its length
        /// picks the archive folder and decides whether archived logs are deleted.
        /// </summary>
        private String poly;
        /// <summary>
        /// The rule text the prefix was built from. The workers compare it with the
        /// monthly-increment rule, which shares its prefix length with the one-day rule.
        /// </summary>
        private String polyString;
        private string[] dirs;
        /// <summary>
        /// Lives beside the executable. LoadXmlStartDate writes it with empty values when it is
        /// missing or can't be parsed.
        /// </summary>
        private string configXmlPath = Path.Combine(Application.StartupPath, "settings.xml");
        /// <summary>
        /// Default Rar location. A non-empty inner text in a settings entry replaces it during
        /// loading, before the constructor checks that the file exists.
        /// </summary>
        private String rarPath = @"C:\Program Files\winrar\Rar.exe";

        /// <summary>
        /// Assigned in the constructor and run on the UI thread by the workers through Invoke, so
        /// workers change form controls on the UI thread.
        /// </summary>
        public DelegateStart DelegateStart;
        public DelegateDoException DelegateDoException;
        public DelegateThreadFinished DelegateThreadFinished;
        public DelegateProgressBarPerformStep DelegateProgressBarPerformStep;

        private System.Windows.Forms.Button btnBrowserSource;
        private System.Windows.Forms.TextBox txtSource;
        private System.Windows.Forms.TextBox txtTarget;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cbDefined;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnBrowserTarget;
        private FolderBrowserDialog folderBrowserDialog;
        private Button btnStop;
        private Label label4;
        private DateTimePicker dateTimePicker1;
        private Label label5;

        /// <summary>
        /// Progress total shown in the label and used as the bar's Maximum; Start or AutoStart sets
        /// it from the folders they list.
        /// </summary>
        int totalFileCount = 0;
        /// <summary>
        /// Set on the first OnClosing call, so the nested call raised by Application.Exit only
        /// closes.
        /// </summary>
        private bool exiting;

		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public frmMain()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();

            // Selects the second rule, which ParamsQuery turns into the previous month's prefix.
            this.cbDefined.SelectedIndex = 1;

            // Settings load before the Rar check because a settings entry can replace rarPath.
            infocoll = this.LoadXmlStartDate();

            if (!File.Exists(rarPath))
            {
                MessageBox.Show("WinRar 路径错误。" + rarPath + " 找不到", "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
                if (infocoll != null && infocoll.Count > 0 && infocoll[0].Poly != string.Empty && infocoll[0].SourcePath != string.Empty && infocoll[0].TargetPath != string.Empty)
                {
                    // A first entry with all three values set runs unattended. The start delegate
                    // reads the settings instead of the form, and the worker is the parameterless
                    // WinRarFile, which closes the program when done. A freshly created settings
                    // file has empty values, so it lands in the manual branch below.
                    this.DelegateStart = new DelegateStart(this.AutoStart);
                    this.DelegateThreadFinished = new DelegateThreadFinished(this.ThreadFinished);
                    this.DelegateDoException = new DelegateDoException(this.DoException);
                    this.DelegateProgressBarPerformStep = new DelegateProgressBarPerformStep(this.ProgressBarPerformStep);

                    timedProgress = new Thread(new ThreadStart(this.WinRarFile));
                    timedProgress.IsBackground = true;
                    // The worker's first Invoke needs the window handle.
                    this.CreateHandle();
                    timedProgress.Start();
                }
                else
                {
                    // Manual mode: Start reads the text boxes and combo box once the Start button
                    // has launched a worker.
                    this.DelegateStart = new DelegateStart(this.Start);
                    this.DelegateThreadFinished = new DelegateThreadFinished(this.ThreadFinished);
                    this.DelegateDoException = new DelegateDoException(this.DoException);
                    this.DelegateProgressBarPerformStep = new DelegateProgressBarPerformStep(this.ProgressBarPerformStep);
                }
        }

		private void btnStart_Click(object sender, System.EventArgs e)
		{
            if (!File.Exists(rarPath))
            {
                MessageBox.Show("WinRar 路径错误。" + rarPath + " 找不到", "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                string source = this.txtSource.Text;
                string target = this.txtTarget.Text;

                // The source must already exist. A missing target is created below, and a failure
                // to create it is treated as a bad path.
                if (source.Length == 0 || !Directory.Exists(source))
                {
                    txtSource.Focus();
                    MessageBox.Show("请重新选择源文件夹!", "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                if (target.Length == 0)
                {
                    txtTarget.Focus();
                    MessageBox.Show("请重新选择保存路径!", "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                if (!Directory.Exists(target))
                {
                    try
                    {
                        Directory.CreateDirectory(target);
                    }
                    catch
                    {
                        txtTarget.Focus();
                        MessageBox.Show("请重新选择保存路径!", "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }
                // The worker first calls Start on the UI thread, so sourcePath and poly are read
                // from the controls at that moment, not here.
                timedProgress = new Thread(new ThreadStart(this.TimedProgressProc2));
                timedProgress.IsBackground = true;
                timedProgress.Start();
            }
		}

        /// <summary>
        /// Builds the prefix "ex" plus date digits from the picker's date for the given rule text.
        /// Resulting lengths: 4 for the year rule, 6 for the month rule, 7 for the ten-day ranges,
        /// 8 for the day and monthly-increment rules, and 12 for unknown text. For example, days
        /// 10-19 of the picker's month give "ex" + yy + MM + "1", and with "*.log" appended this
        /// matches names whose day digits start with 1.
        /// </summary>
        public string ParamsQuery(string para)
        {
            string str = "ex";
            DateTime now = dateTimePicker1.Value;
            // ToLower leaves the Chinese rule texts unchanged, so the cases compare against the
            // combo box items exactly.
            switch (para.ToLower())
            {
                case "当前时间之前的一天":
                    str += now.AddDays(-1).ToString("yy") + now.AddDays(-1).ToString("MM") + now.AddDays(-1).ToString("dd");
                    break;
                case "当前时间之前的一个月":
                    str += now.AddMonths(-1).ToString("yy") + now.AddMonths(-1).ToString("MM");
                    break;
                case "当前时间之前的一年":
                    str += now.AddYears(-1).ToString("yy");
                    break;
                case "本月的1-9号":
                    str += now.ToString("yy") + now.ToString("MM") + "0";
                    break;
                case "本月的10-19号":
                    str += now.ToString("yy") + now.ToString("MM") + "1";
                    break;
                case "本月的20-29号":
                    str += now.ToString("yy") + now.ToString("MM") + "2";
                    break;
                case "本月的30-31号":
                    str += now.ToString("yy") + now.ToString("MM") + "3";
                    break;
                case "前一月的1-9号":
                    str += now.AddMonths(-1).ToString("yy") + now.AddMonths(-1).ToString("MM") + "0";
                    break;
                case "前一月的10-19号":
                    str += now.AddMonths(-1).ToString("yy") + now.AddMonths(-1).ToString("MM") + "1";
                    break;
                case "前一月的20-29号":
                    str += now.AddMonths(-1).ToString("yy") + now.AddMonths(-1).ToString("MM") + "2";
                    break;
                case "前一月的30-31号":
                    str += now.AddMonths(-1).ToString("yy") + now.AddMonths(-1).ToString("MM") + "3";
                    break;
                // Same prefix as the one-day rule; the workers tell the two rules apart by
                // polyString.
                case "按月备份（每一天增量）":
                    str += now.AddDays(-1).ToString("yy") + now.AddDays(-1).ToString("MM") + now.AddDays(-1).ToString("dd");
                    break;
                // Twelve characters, so the workers route it to the Day branch.
                default:
                    str += "xxxxxxxxxx";
                    break;
            }
            return str;
        }
        #region 自动开始
        /// <summary>
        /// Runs on the UI thread through DelegateStart at the start of the unattended worker. It
        /// takes the paths and rule from the first settings entry and uses the picker's default
        /// date.
        /// </summary>
        public void AutoStart()
        {
            sourcePath = infocoll[0].SourcePath;
            targetPath = infocoll[0].TargetPath;

            poly = ParamsQuery(infocoll[0].Poly);
            polyString = infocoll[0].Poly;

            // Returning only skips the UI setup below; the worker that invoked this method carries
            // on with the fields already set.
            if (!Directory.Exists(sourcePath))
            {
                MessageBox.Show("请重新选择源文件夹!", "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (!Directory.Exists(targetPath))
            {
                try
                {
                    Directory.CreateDirectory(targetPath);
                }
                catch
                {
                    txtTarget.Focus();
                    MessageBox.Show("请重新选择保存路径!", "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            // Counts W3SVC* folders at any depth under the source, matching the workers' single
            // progress step for each such folder that holds matching logs.
            dirs = GetDirctoryNames(sourcePath);
            totalFileCount = dirs.Length;

            lblInfo.Text = string.Format("0/{0}", totalFileCount);
            progressBar.Maximum = totalFileCount;

            this.btnStart.Enabled = false;
            this.btnStop.Enabled = true;

        }

        #endregion
        #region Delegate method
        /// <summary>
        /// 取的子目录的名称列表
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <returns></returns>
        public string[] GetDirctoryNames(string sourcePath)
        {
            // Returns null for an empty or missing path. The workers pass subdirectories they have
            // just listed.
            if (sourcePath.Length == 0 || !Directory.Exists(sourcePath))
            {
                txtSource.Focus();
                return null;
            }

            // AllDirectories returns matches at every depth below sourcePath but never sourcePath
            // itself, so a W3SVC folder passed in is not part of its own result.
            return Directory.GetDirectories(sourcePath, "W3SVC*", SearchOption.AllDirectories);
        }
        /// <summary>
        /// Manual counterpart of AutoStart, run on the UI thread through DelegateStart. It reads
        /// the text boxes and combo box, which btnStart_Click has already checked.
        /// </summary>
        public void Start()
        {
            sourcePath = txtSource.Text;
            targetPath = txtTarget.Text;

            poly = this.ParamsQuery(this.cbDefined.SelectedItem.ToString());
            polyString = this.cbDefined.SelectedItem.ToString();

            if (!Directory.Exists(sourcePath))
            {
                MessageBox.Show("请重新选择源文件夹!", "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (!Directory.Exists(targetPath))
            {
                try
                {
                    Directory.CreateDirectory(targetPath);
                }
                catch
                {
                    txtTarget.Focus();
                    MessageBox.Show("请重新选择保存路径!", "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            // Counts only direct subdirectories, while the workers step once per W3SVC* folder
            // with matching logs. The bar may therefore reach its Maximum early, and PerformStep
            // stops there.
            dirs = Directory.GetDirectories(sourcePath);
            totalFileCount = dirs.Length;

            lblInfo.Text = string.Format("0/{0}", totalFileCount);
            progressBar.Maximum = totalFileCount;

            this.btnStart.Enabled = false;
            this.btnStop.Enabled = true;

        }

        /// <summary>
        /// Called on the UI thread at the end of a manual run, and directly by btnStop. A Yes
        /// answer opens the target folder before the controls are reset.
        /// </summary>
        public void ThreadFinished(string message)
        {
            if (MessageBox.Show(message, "系统提示", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
            {
                // Opens the target folder in the shell. Mono's shell never runs the desktop's
                // folder opener, so there it is named.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    Process.Start("xdg-open", "\"" + targetPath + "\"");
                else
                    Process.Start(targetPath);
            }
            btnStart.Enabled = true;
            btnStop.Enabled = false;
            progressBar.Value = 0;
            lblInfo.Text = "全部完成!";
        }

        /// <summary>
        /// Shows the full exception text, including its stack trace, then resets the buttons and
        /// bar. lblInfo keeps its last text.
        /// </summary>
        public void DoException(Exception ex)
        {
            MessageBox.Show(ex.ToString(), "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
            btnStart.Enabled = true;
            btnStop.Enabled = false;
            progressBar.Value = 0;
        }

        /// <summary>
        /// fileIndex is the worker's counter before incrementing, so the first folder shows 0. The
        /// workers pass the source subdirectory, and GetDirectoryName turns ...\logs\site into
        /// ...\logs, the folder above it.
        /// </summary>
        public void ProgressBarPerformStep(int fileIndex, string filename)
        {
            progressBar.PerformStep();
            filename = Path.GetDirectoryName(filename);
            lblInfo.Text = string.Format("{0}/{1}, 当前文件: {2}", fileIndex, totalFileCount, filename);
        }
        #endregion

        /// <summary>
        /// Appends a wildcard chosen by prefix length: 4 or 6 gets "*.*", 7 or 8 gets "*.log", and
        /// any other length gets ".*". For example, the six-character month prefix exYYMM becomes
        /// exYYMM*.*.
        /// </summary>
        private string GetSourceFileName(string str)
        {
            switch (str.Length)
            {
                case 4:
                    str += "*.*";
                    break;
                case 6:
                    str += "*.*";
                    break;
                case 7:
                    str += "*.log";
                    break;
                case 8:
                    str += "*.log";
                    break;
                default:
                    str += ".*";
                    break;
            }
            return str;
        }

		/// <summary>
		/// Worker body in which year and month prefixes read from a Month or Day folder inside each
		/// source subdirectory and delete those files after a successful archive. Other prefixes
		/// archive the logs of each W3SVC* folder into a Day folder and delete nothing.
		/// </summary>
		private void TimedProgressProc()
		{
            int i;
            string name, monthName;
            string[] fileNames;
            string[] dirs;


			//显示进度条
			try
			{
                this.Invoke(this.DelegateStart);
				i=0;
                dirs = Directory.GetDirectories(this.sourcePath);
                foreach(string subPath in dirs)
				{
                    if (timedProgress == null) return;

                    // Splits on a literal backslash, whereas the other workers use
                    // Path.DirectorySeparatorChar.
                    string name1 = subPath.Substring(subPath.LastIndexOf("\\"));

                    switch (poly.Length)
                    {
                        case 4:
                        case 6:
                            // A year prefix is looked up in the Month folder and a month prefix in
                            // the Day folder; the archive goes to Year or Month under the target.
                            monthName = poly.Length == 4 ? "\\Month" : "\\Day";
                            if (!Directory.Exists(subPath + monthName))
                            {
                                break;
                            }
                            fileNames = Directory.GetFileSystemEntries(subPath + monthName, GetSourceFileName(poly));
                            if (fileNames.Length == 0)
                            {
                                break;
                            }

                            this.progressBar.Invoke(this.DelegateProgressBarPerformStep, new object[] { i++, subPath });

                            name = poly.Length == 4 ? "Year" : "Month";

                            if (!Directory.Exists(targetPath + name1 + "\\" + name))
                            {
                                // A failed create is ignored; the archive call's result decides
                                // what happens next.
                                try
                                {
                                    Directory.CreateDirectory(targetPath + name1 + "\\" + name);
                                }
                                catch
                                { }
                            }
                            // Deletion runs only when Rar exits with 0, so files that failed to
                            // archive stay in place.
                            if (this.WinRarFile(targetPath + name1 + @"\" + name + "\\" + poly + ".rar", subPath + monthName + @"\" + GetSourceFileName(poly)))
                            {
                                // del /S also removes files matching the pattern in subfolders.
                                // cmd's output ends up in error.txt through CmdCommand.
                                string strCmd = "del /F /S /Q \"" + subPath + monthName + "\\" + GetSourceFileName(poly) + "\"";
                                this.CmdCommand(strCmd);
                            }
                            break;
                        case 5:
                        default:

                            // This path only archives; the logs stay after archiving.
                            string[] subDirs = this.GetDirctoryNames(subPath);
                            foreach (string dirPath in subDirs)
                            {
                                fileNames = Directory.GetFileSystemEntries(dirPath, GetSourceFileName(poly));
                                if (fileNames.Length == 0)
                                { continue; }
                                this.progressBar.Invoke(this.DelegateProgressBarPerformStep, new object[] { i++, subPath });
                                if (!Directory.Exists(targetPath + name1 + "\\" + "Day"))
                                {
                                    try
                                    {
                                        Directory.CreateDirectory(targetPath + name1 + "\\" + "Day");
                                    }
                                    catch
                                    {
                                    }
                                }
                                this.WinRarFile(targetPath + name1 + @"\Day\" + poly + ".rar", dirPath + @"\" + GetSourceFileName(poly));

                            }
                            break;
                    }
				}
					
				// Invoke waits for the dialog, so the thread ends only after the user has
				// answered.
				this.Invoke(this.DelegateThreadFinished, new object[]{"已经全部完成!\n是否打开生成文件夹?"});
			}
			catch(System.Threading.ThreadInterruptedException)
			{
				//线程被终端了
			}
			catch(Exception ex)
			{
                this.Invoke(this.DelegateDoException, new object[] { ex });
			}
		}

        /// <summary>
        /// Archives like TimedProgressProc2 but without the monthly-increment rule. The logs
        /// starting with poly in each W3SVC* folder are added to one archive under Year, Month or
        /// Day, and year or month prefixes delete the logs they archived.
        /// </summary>
        private void TimedProgressProc1()
		{
            int i;
            string[] fileNames;
            string[] dirs;


			//显示进度条
			try
			{
                this.Invoke(this.DelegateStart);
				i=0;
                dirs = Directory.GetDirectories(this.sourcePath);
                foreach(string subPath in dirs)
				{
                    if (timedProgress == null) return;

                    string name1 = subPath.Substring(subPath.LastIndexOf("\\"));

                    switch (poly.Length)
                    {
                        case 4:
                        case 6:
                            name1 += poly.Length == 4 ? "\\Year" : "\\Month";
                            break;
                        case 5:
                        default:
                            name1 += "\\Day";
                            break;
                    }

                    string[] subDirs = this.GetDirctoryNames(subPath);
                    foreach (string dirPath in subDirs)
                    {
                        // Every prefix length uses the "*.log" pattern here; GetSourceFileName is
                        // not used.
                        fileNames = Directory.GetFileSystemEntries(dirPath, poly + "*.log");
                        if (fileNames.Length == 0)
                        { continue; }
                        this.progressBar.Invoke(this.DelegateProgressBarPerformStep, new object[] { i++, subPath });

                        if (!Directory.Exists(targetPath + name1))
                        {
                            try
                            {
                                Directory.CreateDirectory(targetPath + name1);
                            }
                            catch
                            { }
                        }
                        if (this.WinRarFile(targetPath + name1 + @"\" + poly + ".rar", dirPath + @"\" + poly + "*.log"))
                        {
                            if (poly.Length == 4 || poly.Length == 6)
                            {
                                string strCmd = "del /F /S /Q \"" + dirPath + @"\" + poly + "*.log\"";
                                this.CmdCommand(strCmd);
                            }
                        }
                    }

                    

				}
					
				this.Invoke(this.DelegateThreadFinished, new object[]{"已经全部完成!\n是否打开生成文件夹?"});
			}
			catch(System.Threading.ThreadInterruptedException)
			{
				//线程被终端了
			}
			catch(Exception ex)
			{
                this.Invoke(this.DelegateDoException, new object[] { ex });
			}
		}

        private void cbDefined_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void btnBrowserSource_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                txtSource.Text = folderBrowserDialog.SelectedPath;
                // Fills the target only when it is empty; Combine with an empty string returns the
                // selected path unchanged.
                if(this.txtTarget.Text.Length == 0)
                    txtTarget.Text = System.IO.Path.Combine(folderBrowserDialog.SelectedPath,"");
            }
        }

        private void btnBrowserTarget_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                txtTarget.Text = folderBrowserDialog.SelectedPath;
            }
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            if (timedProgress != null)
            {
                // Interrupt takes effect only when the worker blocks in a wait. Clearing the field
                // is what makes the worker's loop return before the next source subdirectory.
                timedProgress.Interrupt();
                timedProgress = null;

                // Called directly on the UI thread, so the worker may still be finishing its
                // current folder when the dialog appears.
                ThreadFinished("已经取消!\n是否打开生成所在文件夹?");

                lblInfo.Text = "已取消!";
            }
        }

        /// <summary>
        /// Reads each element under root into a PathInfo. A non-empty inner text in any element
        /// sets rarPath, so the last such element wins.
        /// </summary>
        private PathColl<PathInfo> LoadXmlStartDate()
        {
            try
            {
                XmlDocument xmlDoc = ReadXmlSettings(configXmlPath);
                if (xmlDoc == null)
                {
                    // The default entry has empty paths and rule, so the constructor stays in
                    // manual mode; its text records the current Rar location.
                    xmlDoc = new XmlDocument();
                    XmlNode root = xmlDoc.CreateElement("root");
                    xmlDoc.AppendChild(root);
                    XmlDeclaration xmldecl;
                    xmldecl = xmlDoc.CreateXmlDeclaration("1.0", null, null);
                    xmlDoc.InsertBefore(xmldecl, root);
                    XmlElement xe1 = xmlDoc.CreateElement("child");
                    xe1.SetAttribute("SourcePath", "");
                    xe1.SetAttribute("TargetPath", "");
                    xe1.SetAttribute("Poly", "");
                    xe1.InnerText = rarPath ;
                    xmlDoc.DocumentElement.AppendChild(xe1);
                    xmlDoc.Save(configXmlPath);
                }

                // With no root element, SelectSingleNode gives null, and the exception ends in the
                // catch below.
                XmlNodeList nl = xmlDoc.SelectSingleNode("root").ChildNodes;
                PathColl<PathInfo> infos = new PathColl<PathInfo>();
                foreach (XmlNode n in nl)
                {
                    if (n.NodeType == XmlNodeType.Element)
                    {
                        PathInfo info = new PathInfo();
                        // A missing attribute makes the indexer return null and throw, so one
                        // incomplete element makes the whole load return null and the window start
                        // in manual mode.
                        info.SourcePath = n.Attributes["SourcePath"].Value;
                        info.TargetPath = n.Attributes["TargetPath"].Value;
                        info.Poly = n.Attributes["Poly"].Value;
                        rarPath = n.InnerText == string.Empty ? rarPath : n.InnerText;
                        infos.Add(info);
                    }
                }
                return infos;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns null both when the file is missing and when loading fails, so LoadXmlStartDate
        /// overwrites a malformed file with defaults.
        /// </summary>
        private XmlDocument ReadXmlSettings(string xmldoc)
        {
            try
            {
                if (System.IO.File.Exists(xmldoc))
                {
                    XmlDocument xml = new XmlDocument();
                    xml.Load(xmldoc);
                    return xml;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Appends one line to error.txt beside the executable: OpenOrCreate keeps existing text
        /// and the seek moves to the end before writing. Worker threads call it as well as the UI
        /// thread.
        /// </summary>
        public static void WriteLog(string strLog)
        {
            string sFilePath = Path.Combine(Application.StartupPath, "error.txt");
            FileStream fs = new FileStream(sFilePath, FileMode.OpenOrCreate, FileAccess.Write);
            StreamWriter sw = new StreamWriter(fs);
            sw.BaseStream.Seek(0, SeekOrigin.End);
            sw.WriteLine(strLog);
            sw.Flush();
            sw.Close();
            fs.Close();
        }

        /// <summary>
        /// Feeds one command line to a hidden cmd.exe, waits for it to end, appends its output with
        /// a timestamp to error.txt and returns that output.
        /// </summary>
        private string CmdCommand(string command)
        {
            ProcessStartInfo start = new ProcessStartInfo();
            start.FileName = @"cmd.exe";
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.CreateNoWindow = true;
            Process p = Process.Start(start);

            // "exit" follows the command so that cmd ends. The output is read before waiting,
            // so that cmd never blocks on a full pipe.
            p.StandardInput.WriteLine(command);
            p.StandardInput.WriteLine("exit");
            string strRst = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            p.Close();
            WriteLog(DateTime.Now.ToString() + " " + strRst);
            return strRst;
        }

        /// <summary>
        /// Unattended worker started by the constructor. It archives as TimedProgressProc2 does,
        /// but on the first day of the month the increment and day rules delete logs from two
        /// months before the clock's month. It shows no completion dialog, and its finally calls
        /// OnClosing, so the program exits after the run, even after an error.
        /// </summary>
        private void WinRarFile()
        {
            try
            {
                int i;
                string[] fileNames;
                string[] dirs;


                //显示进度条
                try
                {
                    // DelegateStart is AutoStart here.
                    this.Invoke(this.DelegateStart);
                    i = 0;
                    dirs = Directory.GetDirectories(this.sourcePath);
                    foreach (string subPath in dirs)
                    {
                        if (timedProgress == null) return;

                        string name1 = subPath.Substring(subPath.LastIndexOf(Path.DirectorySeparatorChar));

                        // Increment runs collect into MonthIncrement. Otherwise the prefix length
                        // picks Year (4), Month (6) or Day (7, 8, or the 12-character default).
                        if (polyString == "按月备份（每一天增量）")
                        {
                            name1 += "\\MonthIncrement";
                        }
                        else
                        {
                            switch (poly.Length)
                            {
                                case 4:
                                case 6:
                                    name1 += poly.Length == 4 ? "\\Year" : "\\Month";
                                    break;
                                case 5:
                                default:
                                    name1 += "\\Day";
                                    break;
                            }
                        }

                        string[] subDirs = this.GetDirctoryNames(subPath);
                        foreach (string dirPath in subDirs)
                        {
                            fileNames = Directory.GetFileSystemEntries(dirPath, poly + "*.log");
                            if (fileNames.Length == 0)
                            { continue; }
                            this.progressBar.Invoke(this.DelegateProgressBarPerformStep, new object[] { i++, subPath });

                            if (!Directory.Exists(targetPath + name1))
                            {
                                try
                                {
                                    Directory.CreateDirectory(targetPath + name1);
                                }
                                catch
                                { }
                            }

                            if (polyString == "按月备份（每一天增量）")
                            {
                                // Dropping the last two characters turns the 8-character day
                                // prefix into the 6-character month prefix. Rar's a command adds
                                // to an existing archive, so each day's logs accumulate in one
                                // archive per month.
                                if (this.WinRarFile(targetPath + name1 + @"\" + poly.Remove(poly.Length - 2) + ".rar", dirPath + @"\" + poly + "*.log"))
                                {
                                    // Compares the clock, not the picker, with
                                    // DateUtil.GetMonthFirstDay(DateTime.Now).
                                    if (DateUtil.GetMonthFirstDay(DateTime.Now).Date == DateTime.Now.Date)
                                    {
                                        // With the clock in month M, AddMonths(-2) gives month
                                        // M-2, so oldPoly is "ex" plus that year and month, the
                                        // same six-character form as a month prefix.
                                        string oldPoly = "ex" + DateTime.Now.AddMonths(-2).ToString("yy") + DateTime.Now.AddMonths(-2).ToString("MM");
                                        string strCmd = "del /F /S /Q \"" + dirPath + @"\" + oldPoly + "*.log\"";
                                        this.CmdCommand(strCmd);
                                    }
                                }
                            }
                            else
                            {
                                if (this.WinRarFile(targetPath + name1 + @"\" + poly + ".rar", dirPath + @"\" + poly + "*.log"))
                                {
                                    // Year and month prefixes delete exactly the logs just
                                    // archived.
                                    if (poly.Length == 4 || poly.Length == 6)
                                    {
                                        string strCmd = "del /F /S /Q \"" + dirPath + @"\" + poly + "*.log\"";
                                        this.CmdCommand(strCmd);
                                    }
                                    else if (poly.Length == 8)
                                    {
                                        // Day prefixes keep their logs, except on the month's
                                        // first day, when logs from two months back are cleared.
                                        if (DateUtil.GetMonthFirstDay(DateTime.Now).Date == DateTime.Now.Date)
                                        {
                                            string oldPoly = "ex" + DateTime.Now.AddMonths(-2).ToString("yy") + DateTime.Now.AddMonths(-2).ToString("MM");
                                            string strCmd = "del /F /S /Q \"" + dirPath + @"\" + oldPoly + "*.log\"";
                                            this.CmdCommand(strCmd);
                                        }
                                    }
                                } 
                            }
                        }

                    }
                }
                catch (System.Threading.ThreadInterruptedException)
                {
                    //线程被终端了
                    return;
                }
                // An abort comes from closing the window; reporting it would wait on the closing UI thread.
                catch (Exception ex) when (!(ex is ThreadAbortException))
                {
                    // Invoke waits for the user to dismiss the message; the finally then still
                    // closes the program.
                    this.Invoke(this.DelegateDoException, new object[] { ex });
                }
            }
            finally
            {
                // Runs after success, a stop or an error, so the unattended run always ends in
                // OnClosing and its Application.Exit.
                this.OnClosing(null);
            }
		}

        /// <summary>
        /// Worker started by the Start button; DelegateStart is Start here. Unlike the unattended
        /// worker, it reports completion on the UI thread and leaves the window open.
        /// </summary>
        private void TimedProgressProc2()
        {
            int i;
            string[] fileNames;
            string[] dirs;


            //显示进度条
            try
            {
                this.Invoke(this.DelegateStart);
                i = 0;
                dirs = Directory.GetDirectories(this.sourcePath);
                foreach (string subPath in dirs)
                {
                    if (timedProgress == null) return;

                    // Keeps the leading separator. For ...\logs\site the result is \site, so
                    // targetPath + name1 needs no separator.
                    string name1 = subPath.Substring(subPath.LastIndexOf(Path.DirectorySeparatorChar));

                    // Same folder choice as in the unattended worker: MonthIncrement for the
                    // increment rule, otherwise Year, Month or Day by prefix length.
                    if (polyString == "按月备份（每一天增量）")
                    {
                        name1 += "\\MonthIncrement";
                    }
                    else
                    {
                        switch (poly.Length)
                        {
                            case 4:
                            case 6:
                                name1 += poly.Length == 4 ? "\\Year" : "\\Month";
                                break;
                            case 5:
                            default:
                                name1 += "\\Day";
                                break;
                        }
                    }

                    string[] subDirs = this.GetDirctoryNames(subPath);
                    foreach (string dirPath in subDirs)
                    {
                        fileNames = Directory.GetFileSystemEntries(dirPath, poly + "*.log");
                        if (fileNames.Length == 0)
                        { continue; }
                        this.progressBar.Invoke(this.DelegateProgressBarPerformStep, new object[] { i++, subPath });

                        if (!Directory.Exists(targetPath + name1))
                        {
                            try
                            {
                                Directory.CreateDirectory(targetPath + name1);
                            }
                            catch
                            { }
                        }

                        if (polyString == "按月备份（每一天增量）")
                        {
                            // The archive takes the month prefix, so daily runs add to one archive
                            // per month.
                            if (this.WinRarFile(targetPath + name1 + @"\" + poly.Remove(poly.Length - 2) + ".rar", dirPath + @"\" + poly + "*.log"))
                            {
                                // The check uses the clock, while the prefix comes from the
                                // picker's date minus one day. When the picker shows today on the
                                // 1st, the deleted logs are the previous month's, which were just
                                // completed in its archive.
                                if (DateUtil.GetMonthFirstDay(DateTime.Now).Date == DateTime.Now.Date)
                                {
                                    string strCmd = "del /F /S /Q \"" + dirPath + @"\" + poly.Remove(poly.Length - 2) + "*.log\"";
                                    this.CmdCommand(strCmd);
                                }
                            }
                        }
                        else
                        {
                            if (this.WinRarFile(targetPath + name1 + @"\" + poly + ".rar", dirPath + @"\" + poly + "*.log"))
                            {
                                // Only year and month prefixes delete here; day and ten-day
                                // prefixes keep their logs.
                                if (poly.Length == 4 || poly.Length == 6)
                                {
                                    string strCmd = "del /F /S /Q \"" + dirPath + @"\" + poly + "*.log\"";
                                    this.CmdCommand(strCmd);
                                }
                            } 
                        }
                    }

                }

                this.Invoke(this.DelegateThreadFinished, new object[] { "已经全部完成!\n是否打开生成文件夹?" });
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                //线程被终端了
            }
            // An abort comes from closing the window; reporting it would wait on the closing UI thread.
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                this.Invoke(this.DelegateDoException, new object[] { ex });
            }
        }

        /// <summary>
        /// Runs Rar to add the files matching RealFilePath to the archive at RarFilePath, waits for
        /// it, and returns true only for exit code 0. Any exception, such as a missing executable,
        /// is written to error.txt and gives false.
        /// </summary>
        public bool WinRarFile(string RarFilePath, string RealFilePath)
        {
            try
            {
                Process proc = new Process();
                proc.StartInfo.FileName = rarPath;
                // a adds files to the archive and creates it when absent, -ep1 leaves the base
                // folder out of stored names, and -m5 is the strongest compression level.
                proc.StartInfo.Arguments = " a  -ep1 -m5 " + "\"" + RarFilePath + "\" \"" + RealFilePath + "\"";
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.Start();
                proc.WaitForExit();
                int exitCode = proc.ExitCode;
                proc.Close();
                if (exitCode == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                string errMessage = DateTime.Now.ToString() + " " + RealFilePath + "  Zip Error ErrorInfo:" + ex.Message.Replace("\"", "'");
                WriteLog(errMessage);
                return false;
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Mono's Application.Exit raises OnClosing again: that nested call only closes.
            if (exiting)
            {
                base.OnClosing(e);
                return;
            }
            // Everything below runs once; a re-entrant call takes the branch above.
            exiting = true;
            try
            {
                try
                {
                    // timedProgress is null when no worker was started or after a stop. The empty
                    // catch below absorbs the resulting exception, so Exit still runs.
                    if (this.timedProgress.IsAlive)
                    {
                        // Join waits for the aborted worker to end before Exit. When OnClosing is
                        // called from the worker itself, Abort raises ThreadAbortException at once
                        // in this thread and the handler resets it, so Join is skipped.
                        this.timedProgress.Abort();
                        this.timedProgress.Join();
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    System.Threading.Thread.ResetAbort();
                }
                catch (System.Exception)
                {
                }
            }
            finally
            {
                // Placed in finally so the program exits whatever the stop attempt did.
                Application.Exit();
            }
            base.OnClosing(e);
        }
	
		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            // Interrupts and drops the reference, so a worker that is still looping returns at its
            // next null check.
            if (this.timedProgress != null)
            {
                this.timedProgress.Interrupt();
                this.timedProgress = null;
            }
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
            this.btnBrowserSource = new System.Windows.Forms.Button();
            this.txtSource = new System.Windows.Forms.TextBox();
            this.txtTarget = new System.Windows.Forms.TextBox();
            this.btnBrowserTarget = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.cbDefined = new System.Windows.Forms.ComboBox();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.label6 = new System.Windows.Forms.Label();
            this.lblInfo = new System.Windows.Forms.Label();
            this.btnStart = new System.Windows.Forms.Button();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.btnStop = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
            this.label5 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnBrowserSource
            // 
            this.btnBrowserSource.Location = new System.Drawing.Point(428, 38);
            this.btnBrowserSource.Name = "btnBrowserSource";
            this.btnBrowserSource.Size = new System.Drawing.Size(75, 22);
            this.btnBrowserSource.TabIndex = 1;
            this.btnBrowserSource.Text = "浏览...";
            this.btnBrowserSource.UseVisualStyleBackColor = true;
            this.btnBrowserSource.Click += new System.EventHandler(this.btnBrowserSource_Click);
            // 
            // txtSource
            // 
            this.txtSource.Location = new System.Drawing.Point(159, 40);
            this.txtSource.Name = "txtSource";
            this.txtSource.Size = new System.Drawing.Size(243, 21);
            this.txtSource.TabIndex = 0;
            // 
            // txtTarget
            // 
            this.txtTarget.Location = new System.Drawing.Point(159, 72);
            this.txtTarget.Name = "txtTarget";
            this.txtTarget.Size = new System.Drawing.Size(243, 21);
            this.txtTarget.TabIndex = 2;
            // 
            // btnBrowserTarget
            // 
            this.btnBrowserTarget.Location = new System.Drawing.Point(428, 70);
            this.btnBrowserTarget.Name = "btnBrowserTarget";
            this.btnBrowserTarget.Size = new System.Drawing.Size(75, 22);
            this.btnBrowserTarget.TabIndex = 3;
            this.btnBrowserTarget.Text = "浏览...";
            this.btnBrowserTarget.UseVisualStyleBackColor = true;
            this.btnBrowserTarget.Click += new System.EventHandler(this.btnBrowserTarget_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(26, 43);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(95, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = "要备份的文件夹:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(38, 75);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(83, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "将日志保存到:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(62, 113);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(59, 12);
            this.label3.TabIndex = 2;
            this.label3.Text = "备份规则:";
            // 
            // cbDefined
            // 
            this.cbDefined.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDefined.FormattingEnabled = true;
            this.cbDefined.Items.AddRange(new object[] {
            "当前时间之前的一天",
            "当前时间之前的一个月",
            "当前时间之前的一年",
            "本月的1-9号",
            "本月的10-19号",
            "本月的20-29号",
            "本月的30-31号",
            "前一月的1-9号",
            "前一月的10-19号",
            "前一月的20-29号",
            "前一月的30-31号",
            "按月备份（每一天增量）"});
            this.cbDefined.Location = new System.Drawing.Point(159, 105);
            this.cbDefined.Name = "cbDefined";
            this.cbDefined.Size = new System.Drawing.Size(243, 20);
            this.cbDefined.TabIndex = 5;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(28, 275);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(485, 22);
            this.progressBar.Step = 1;
            this.progressBar.TabIndex = 7;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(26, 260);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(35, 12);
            this.label6.TabIndex = 2;
            this.label6.Text = "进度:";
            // 
            // lblInfo
            // 
            this.lblInfo.Location = new System.Drawing.Point(67, 260);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(446, 12);
            this.lblInfo.TabIndex = 8;
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(131, 174);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(93, 83);
            this.btnStart.TabIndex = 11;
            this.btnStart.Text = "开始";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnStop
            // 
            this.btnStop.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnStop.Enabled = false;
            this.btnStop.Location = new System.Drawing.Point(339, 174);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(93, 83);
            this.btnStop.TabIndex = 12;
            this.btnStop.Text = "停止";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(26, 9);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(299, 12);
            this.label4.TabIndex = 13;
            this.label4.Text = "规则：目录为iis的log根目录。只取扩展名为log的文件";
            // 
            // dateTimePicker1
            // 
            this.dateTimePicker1.Location = new System.Drawing.Point(159, 135);
            this.dateTimePicker1.Name = "dateTimePicker1";
            this.dateTimePicker1.Size = new System.Drawing.Size(243, 21);
            this.dateTimePicker1.TabIndex = 14;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(62, 135);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(59, 12);
            this.label5.TabIndex = 15;
            this.label5.Text = "备份日期:";
            // 
            // frmMain
            // 
            this.AcceptButton = this.btnStart;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnStop;
            this.ClientSize = new System.Drawing.Size(547, 342);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.dateTimePicker1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.cbDefined);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtTarget);
            this.Controls.Add(this.txtSource);
            this.Controls.Add(this.btnBrowserTarget);
            this.Controls.Add(this.btnBrowserSource);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.Text = "备份IIS日志";
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion

	}
}
