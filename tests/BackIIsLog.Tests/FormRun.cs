using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly)]

namespace BackIIsLog.Tests
{
    /// <summary>
    /// Runs frmMain on a UI thread of its own, as Program does, with settings.xml beside the test
    /// program. Each box or dialog that opens is answered No or OK, and its text is kept.
    /// </summary>
    internal sealed class FormRun
    {
        public static readonly string Rar = Path.Combine(FindStubs(AppContext.BaseDirectory), "rar");
        public static string Settings => Path.Combine(Application.StartupPath, "settings.xml");

        public frmMain Form;
        public readonly List<string> Boxes = new List<string>();
        /// <summary>The progress label as the window closed.</summary>
        public string Info;

        public T Control<T>(string name) where T : Control => (T)Form.Controls[name];

        public static void WriteSettings(string rar, string source = "", string target = "", string poly = "")
        {
            File.WriteAllText(Settings, "<?xml version=\"1.0\"?><root><child SourcePath=\"" + source + "\" TargetPath=\"" + target
                + "\" Poly=\"" + poly + "\">" + rar + "</child></root>");
        }

        /// <summary>
        /// Shows the window, calls shown once it is up, and closes it as soon as done holds.
        /// </summary>
        public static FormRun Run(Action<FormRun> shown, Func<FormRun, bool> done)
        {
            FormRun run = new FormRun();
            Thread ui = new Thread(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) => run.Tick(done);
                timer.Start();
                run.Form = new frmMain();
                run.Form.Shown += (s, e) => shown(run);
                Application.Run(run.Form);
                timer.Dispose();
            });
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(TimeSpan.FromSeconds(60)), "the window did not close");
            return run;
        }

        /// <summary>
        /// Runs the backup with the given rule and date, pressing 开始 as a user does, until the
        /// completion prompt or another box has been answered.
        /// </summary>
        public static FormRun Backup(string source, string target, string rule, DateTime date)
        {
            return Run(run =>
            {
                run.Control<ComboBox>("cbDefined").SelectedItem = rule;
                run.Control<DateTimePicker>("dateTimePicker1").Value = date;
                run.Start(source, target);
            }, run => run.Boxes.Count > 0 && run.Control<Button>("btnStart").Enabled);
        }

        /// <summary>
        /// Types the folders and presses 开始.
        /// </summary>
        public void Start(string source, string target)
        {
            Control<TextBox>("txtSource").Text = source;
            Control<TextBox>("txtTarget").Text = target;
            Control<Button>("btnStart").PerformClick();
        }

        private void Tick(Func<FormRun, bool> done)
        {
            List<Form> boxes = Application.OpenForms.Cast<Form>().Where(f => f != Form).ToList();
            foreach (Form box in boxes)
            {
                FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                Boxes.Add(text == null ? box.Text : (string)text.GetValue(box));
                Descendants(box).OfType<Button>().First(b => b.Text == "No" || b.Text == "OK").PerformClick();
            }
            if (boxes.Count == 0 && Form != null && Form.Visible && done(this))
            {
                Info = Control<Label>("lblInfo").Text;
                Form.Close();
            }
        }

        private static IEnumerable<Control> Descendants(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandchild in Descendants(child))
                    yield return grandchild;
            }
        }

        private static string FindStubs(string folder)
        {
            while (!Directory.Exists(Path.Combine(folder, "stubs")))
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(folder, "stubs");
        }
    }
}
