// One test per job the program offers, each going through the program's own handlers.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Xunit;
using static WindAlarm.Tests.Host;

namespace WindAlarm.Tests {
    /// <summary>
    /// Sharing the "app" collection with RuleTests makes xUnit run these tests one at a time
    /// instead of in parallel. They need that because they change the same registry key, config
    /// file, environment variables and current directory.
    /// </summary>
    [Collection("app")]
    public class JobTests {

        /// <summary>
        /// Find with true searches every level of the tree by node Name, which holds the station
        /// code. Single throws when no node or more than one node has that code, so a wrong or
        /// duplicated code fails the test at once instead of giving null.
        /// </summary>
        static TreeNode Node(FormWindAlarm f, string id) {
            return Get<TriStateTreeView>(f, "tvStations").Nodes.Find(id, true).Single();
        }

        /// <summary>
        /// A panel whose Tag holds anything other than a Metar throws InvalidCastException here
        /// rather than giving null.
        /// </summary>
        static Metar M(WeatherCtrl w) { return (Metar)w.Tag; }

        /// <summary>
        /// Standard output is read to its end before WaitForExit, so a child with a lot of output
        /// cannot block on a full pipe. Splitting on newlines with empty entries removed turns
        /// output such as "123\n456\n" into the two ids "123" and "456", with no blank last entry.
        /// </summary>
        static string[] Xdotool(string args) {
            var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The name pattern is anchored at both ends, so only windows titled exactly WindAlarm are
        /// listed and longer titles that contain the word are not.
        /// </summary>
        static string[] Windows() { return Xdotool("search --name ^WindAlarm$"); }

        /// <summary>The program in its own process, started from dir as a user starts it, no
        /// first-run question, isolated like this one.</summary>
        static Process Child(string dir, string args) {
            // Flush writes the value out before the child starts, so the separate child process
            // finds it when it reads the registry.
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\WindAlarm")) {
                k.SetValue("FirstRun", "0");
                k.Flush();
            }
            // UseShellExecute must be false for both the stderr redirect and the environment
            // changes below. WindAlarm.exe is a relative path, so mono loads the copy in dir, the
            // working directory.
            var psi = new ProcessStartInfo("mono", "WindAlarm.exe " + args) { UseShellExecute = false, WorkingDirectory = dir, RedirectStandardError = true };
            psi.EnvironmentVariables["HOME"] = Path.Combine(Temp, "home"); // the registry used here too
            // Start_MainBringsUpTheWindowAndGermanStrings copies the config file under this
            // folder, in WindAlarm/WindAlarm, so the child starts with the same saved stations as
            // the form built in this process.
            psi.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(Temp, "child");
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Temp, "child", "config");
            var p = Process.Start(psi);
            // The empty handler discards each stderr line. Reading asynchronously keeps the stderr
            // pipe drained, so the child never stalls while writing to it.
            p.ErrorDataReceived += delegate { };
            p.BeginErrorReadLine();
            return p;
        }

        /// <summary>A new WindAlarm window (not in before) whose geometry passes the test.</summary>
        static string Window(Process p, string[] before, Func<string, bool> geometry) {
            // At most 150 rounds 200 ms apart, about the 30 s named in the callers' messages. The
            // sleep sits in the loop's step part, so it only runs after a round found nothing. The
            // loop ends early once the process has exited.
            for (int i = 0; i < 150 && !p.HasExited; i++, Thread.Sleep(200)) {
                // Windows listed before the child started are skipped. For each new id the
                // geometry lines, such as "WINDOW=… X=… Y=… WIDTH=… HEIGHT=… SCREEN=…", are joined
                // with spaces, so a WIDTH=… HEIGHT=… pair from MainSize can be found with
                // Contains.
                string w = Windows().Except(before).FirstOrDefault(id => geometry(string.Join(" ", Xdotool("getwindowgeometry --shell " + id))));
                if (w != null)
                    return w;
            }
            // Null on timeout or after the child has exited, which is why the callers test for
            // both.
            return null;
        }

        /// <summary>
        /// Uses the same "WIDTH=w HEIGHT=h" form, words in the same order, as the joined geometry
        /// text in Window. A window with the main form's client size is then picked out by a
        /// substring test.
        /// </summary>
        static string MainSize(FormWindAlarm f) {
            return Ui(() => "WIDTH=" + f.ClientSize.Width + " HEIGHT=" + f.ClientSize.Height);
        }

        [Fact]
        public void Start_MainBringsUpTheWindowAndGermanStrings() {
            // One station saved, so the main window (known by its size) is the only one.
            string size = MainSize(Form(new[] { "EDHK" }, NoAlarm));
            // Directory.CreateDirectory also makes any missing parent folders and returns the
            // folder when it already exists, so repeated runs do not fail here.
            string cfg = Directory.CreateDirectory(Path.Combine(Temp, "child", "WindAlarm", "WindAlarm")).FullName;
            File.Copy(ConfigFile, Path.Combine(cfg, "windalarm.config.xml"), true);
            // The in-process forms are closed before the window list is taken, so the child's main
            // window is the only window of that size that can appear.
            CloseForms();
            string[] before = Windows();
            using (Process p = Child(Out, "-lang=de"))
                try {
                    // The child must also still be running, so a window that shows just before the
                    // child dies does not count as a successful start.
                    Assert.True(Window(p, before, g => g.Contains(size)) != null && !p.HasExited, "no main window within 30 s");
                } finally {
                    // Runs even when the assertion fails, so no child process is left behind for
                    // the later tests.
                    if (!p.HasExited) p.Kill();
                }
            // Main in this process, as "WindAlarm.exe -lang=de": the strings come in German.
            Config(new string[0], NoAlarm);
            var de = CultureInfo.GetCultureInfo("de");
            // Reads the German strings straight from the assembly's resources, without depending
            // on the culture the program sets up.
            var rm = new System.Resources.ResourceManager("WindAlarm.strings", typeof(FormWindAlarm).Assembly);
            string status = null;
            var shown = RunMain("-lang=de", main => status = Get<StatusBarPanel>(main, "statusBarPanelProgress").Text);
            // Checked first because if both languages held the same text, the next assertion would
            // pass even when -lang=de were ignored.
            Assert.NotEqual(Str("STATUS_START"), rm.GetString("STATUS_START", de));
            Assert.Equal(rm.GetString("STATUS_START", de), status);
            Assert.Contains(shown, d => d.Contains(rm.GetString("MSG_SELECTSTATION", de)));
        }

        [Fact]
        public void StationTree_FilledFromStationsXml_ExitWithoutIt() {
            var f = Form(new string[0], NoAlarm);
            var doc = new XmlDocument();
            doc.Load(Path.Combine(Out, "stations.xml"));
            // Sorted, like the tree's codes below, so the comparison depends on neither file order
            // nor tree order.
            var codes = doc.SelectNodes("//station/code").Cast<XmlNode>().Select(n => n.InnerText).OrderBy(c => c);
            Ui(() => {
                var tv = Get<TriStateTreeView>(f, "tvStations");
                // Exactly one root node is expected, with the countries beneath it in this order.
                Assert.Equal("Europe", tv.Nodes.Cast<TreeNode>().Single().Text);
                Assert.Equal(new[] { "Denmark", "Germany", "Netherlands" }, tv.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                // Stations sit on the third level (root, countries, then each country's stations)
                // and are flattened into one list.
                var stations = tv.Nodes[0].Nodes.Cast<TreeNode>().SelectMany(c => c.Nodes.Cast<TreeNode>()).ToList();
                Assert.Equal(codes, stations.Select(n => n.Name).OrderBy(c => c));
                Assert.Equal("Kiel-Holtenau", Node(f, "EDHK").Text);
                // Each station node keeps its XML node in Tag.
                Assert.All(stations, n => Assert.IsAssignableFrom<XmlNode>(n.Tag));
            });
            // Without stations.xml beside the exe: a message (a window other than the main one),
            // then the program ends.
            string size = MainSize(f), app = Directory.CreateDirectory(Path.Combine(Temp, "nostations")).FullName;
            foreach (string file in Directory.GetFiles(Out, "System.*.dll").Concat(new[] { Path.Combine(Out, "WindAlarm.exe") }))
                File.Copy(file, Path.Combine(app, Path.GetFileName(file)), true);
            CloseForms();
            string[] before = Windows();
            using (Process p = Child(app, ""))
                try {
                    // Any new WindAlarm window whose size differs from the main window's is taken
                    // as the message.
                    string box = Window(p, before, g => !g.Contains(size));
                    Assert.True(box != null && !p.HasExited, "no message within 30 s");
                    // Return is pressed up to five times, stopping as soon as the child exits, so
                    // a key press that does not close the box is repeated.
                    for (int i = 0; i < 5 && !p.HasExited; i++)
                        Xdotool("windowfocus --sync " + box + " key Return");
                    // After the message is dismissed, the child must end by itself within 10 s.
                    // The finally block only kills it when this fails.
                    Assert.True(p.WaitForExit(10000), "did not exit");
                } finally {
                    if (!p.HasExited) p.Kill();
                }
        }

        [Fact]
        public void PickStations_PanelConfigAndNextStart() {
            var f = Form(new string[0], NoAlarm);
            // With no stations saved, loading is expected to record the select-station message and
            // open the Stations tab.
            Assert.Contains(Loaded, d => d.Contains(Str("MSG_SELECTSTATION")));
            Assert.Same(Get<TabPage>(f, "tabPageStations"), Ui(() => Get<TabControl>(f, "tabControl").SelectedTab));
            // Checking one station node is enough to add its panel and write its code into the
            // saved config, with no save step in between.
            Ui(() => Get<TriStateTreeView>(f, "tvStations").SetChecked(Node(f, "EDDH"), TriStateTreeView.CheckState.Checked));
            Assert.Equal("EDDH", M(Ui(() => Panels(f).Single())).StationId);
            Assert.Contains("<Station>EDDH</Station>", File.ReadAllText(ConfigFile));

            // Form(null) is expected to start from the config written above: no message during
            // loading, started minimised, and EDDH already checked.
            f = Form(null);
            Assert.Empty(Loaded);
            Assert.True(Until(() => f.WindowState == FormWindowState.Minimized), "not started minimised" + Wm);
            Assert.True(Ui(() => Node(f, "EDDH").Checked));
            // Unchecking undoes both effects: the panel goes and the code is no longer in the
            // config file.
            Ui(() => Get<TriStateTreeView>(f, "tvStations").SetChecked(Node(f, "EDDH"), TriStateTreeView.CheckState.Unchecked));
            Assert.Empty(Ui(() => Panels(f)));
            Assert.DoesNotContain("EDDH", File.ReadAllText(ConfigFile));
        }

        [Fact]
        public void Search_SelectsTheStationFound() {
            var f = Form(new string[0], NoAlarm);
            var shown = Ui(() => {
                // "FUHLS" is upper case while the station name is "Hamburg-Fuhlsbuettel", so the
                // search must ignore case and match part of a name.
                Get<TextBox>(f, "edtSearchStation").Text = "FUHLS";
                Click(f, "btnSearchStation_Click");
            });
            // A successful search shows no message.
            Assert.Empty(shown);
            Assert.Equal("Hamburg-Fuhlsbuettel", Ui(() => Get<TriStateTreeView>(f, "tvStations").SelectedNode.Text));
        }

        [Fact]
        public void Refresh_ShowsReportsStatusAndErrors() {
            var f = Form(new[] { "EKBI", "EDHK" }, NoAlarm);
            // EKBI and EDHK are refreshed in that order, so EKBI's fetch is not the last one.
            Ui(() => Click(f, "btnRefresh_Click"));
            Ui(() => {
                WeatherCtrl ekbi = Panels(f)[0], edhk = Panels(f)[1];
                // EDHK's report, 27026G38KT as History_StoredOncePerNewReport shows, gives a speed
                // of 26 kts with the 38 kts gust in brackets.
                Assert.Equal("26 kts (38)", Text(edhk, "lblWindSpeed"));
                Assert.StartsWith("W (270", Text(edhk, "lblWindDir"));
                Assert.Equal(7, M(edhk).Temperature);
                // EKBI has no report, so its panel shows the 404 error text while EDHK's report
                // still decodes.
                Assert.Contains("404", Text(ekbi, "lblWeather"));
                // The status bar shows ready although EKBI failed, because the fetch done last,
                // EDHK's, succeeded.
                Assert.Equal(Str("STATUS_READY"), Get<StatusBarPanel>(f, "statusBarPanelProgress").Text);
                // With EDHK unchecked, EKBI is the only station left. The menu refresh then ends
                // with a failed fetch, and its 404 text reaches the status bar.
                Get<TriStateTreeView>(f, "tvStations").SetChecked(Node(f, "EDHK"), TriStateTreeView.CheckState.Unchecked);
                Click(f, "menuItemRefresh_Click"); // from the tray menu; the last fetch fails now
                Assert.Contains("404", Get<StatusBarPanel>(f, "statusBarPanelProgress").Text);
            });
        }

        [Fact]
        public void Timer_TickRefreshesAndSchedulesNextUpdate() {
            // Mode 1 with interval 7 is the interval mode, due at the next whole minute plus 7
            // minutes, as Timer_IntervalAndAutoModes checks.
            var f = Form(new[] { "EDHK" }, NoAlarm + "<UpdateMode>1</UpdateMode><UpdateInterval>7</UpdateInterval>");
            // The tick handler is called directly rather than waiting for the timer.
            Ui(() => Click(f, "timerUpdate_Tick"));
            Ui(() => {
                var timer = Get<System.Windows.Forms.Timer>(f, "timerUpdate");
                // The due time is at least seven minutes ahead, so any interval over a minute
                // shows the timer was set again.
                Assert.True(timer.Enabled && timer.Interval > 60000, "not rescheduled");
                Assert.Equal("26 kts (38)", Text(Panels(f)[0], "lblWindSpeed"));
                string next = Get<StatusBarPanel>(f, "statusBarPanelNextUpdate").Text;
                Assert.StartsWith(Str("STATUS_NEXTUPDATE"), next);
                // The text after the prefix is parsed with the current culture, so the program is
                // expected to write the time in that culture too.
                DateTime at = DateTime.Parse(next.Substring(Str("STATUS_NEXTUPDATE").Length));
                // The parsed time may be up to 2 s earlier than now plus the interval. That allows
                // for the time between the program scheduling the update and this check.
                Assert.InRange(at, DateTime.Now.AddMilliseconds(timer.Interval - 2000), DateTime.Now.AddMilliseconds(timer.Interval));
                // Stopped so the timer cannot fire while later tests run.
                timer.Stop();
            });
        }

        [Fact]
        public void TrayIcon_TooltipDoubleClickAndMenu() {
            var f = Form(new[] { "EDDH", "EDHK" }, NoAlarm);
            Ui(() => Click(f, "btnRefresh_Click"));
            // The tooltip names a single station, Kiel-Holtenau, although two are shown. It gives
            // direction, degrees, speed, the gust in brackets, then the name.
            Assert.Equal("W (270°) 26kts(38) Kiel-Holtenau", Ui(() => Get<NotifyIcon>(f, "notifyIcon").Text));
            // The form is expected to be minimised after the refresh, before the double-clicks
            // toggle it.
            Assert.True(Until(() => f.WindowState == FormWindowState.Minimized), "not minimised" + Wm);
            // Each double-click toggles between shown and minimised.
            Ui(() => Click(f, "notifyIcon_DoubleClick"));
            Assert.True(Until(() => f.WindowState == FormWindowState.Normal), "double-click did not show it" + Wm);
            Ui(() => Click(f, "notifyIcon_DoubleClick"));
            Assert.True(Until(() => f.WindowState == FormWindowState.Minimized), "double-click did not hide it" + Wm);
            Ui(() => {
                // Restore is expected to be enabled while the form is minimised, and disabled
                // after Config has shown the form again.
                Click(f, "notifyMenu_Popup");
                Assert.True(Get<MenuItem>(f, "menuItemRestore").Enabled);
                // Config both selects the config tab and brings the window back.
                Click(f, "menuItemConfig_Click");
                Assert.Same(Get<TabPage>(f, "tabPageConfig"), Get<TabControl>(f, "tabControl").SelectedTab);
            });
            Assert.True(Until(() => f.WindowState == FormWindowState.Normal), "Config did not restore it" + Wm);
            Ui(() => {
                Click(f, "notifyMenu_Popup");
                Assert.False(Get<MenuItem>(f, "menuItemRestore").Enabled);
                Click(f, "menuItemExit_Click");
                // After Exit, either closed or just hidden is accepted.
                Assert.True(f.IsDisposed || !f.Visible);
            });
        }

        /// <summary>
        /// Clears the stored alarm key and sets the action before UpdateAlarm runs, so each call
        /// starts without the state left by the action tested before it.
        /// </summary>
        static System.Collections.Generic.List<string> Alarm(FormWindAlarm f, int action) {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\WindAlarm\Alarms", false);
            Set(f, "configAction", action);
            return Ui(() => Call(f, "UpdateAlarm"), DialogResult.Abort);
        }

        [Fact]
        public void Alarm_EachAction() {
            // A shell script named shutdown.exe, placed first on PATH, records its arguments in
            // shutdown.args. The shutdown action can then be checked without shutting anything
            // down.
            string bin = Path.Combine(Temp, "bin"), args = Path.Combine(Temp, "shutdown.args");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "shutdown.exe"), "#!/bin/sh\necho \"$@\" > " + args + "\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "shutdown.exe")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            // The finally block puts PATH and the outbox variable back for the tests that follow.
            try {
                // The outbox is emptied first, so the mail action's file is the only one found
                // later.
                ClearOutbox();
                // Alarm limit 20 with Action 1, the message box. EDHK blows 26 kts, over the
                // limit.
                var f = Form(new[] { "EDHK" }, "<WindspeedAlarm>20</WindspeedAlarm><Action>1</Action><Mail>wind@example.org</Mail>");
                // MsgBox: the alarm window lists the station; its third button starts shutdown.exe.
                var shown = Ui(() => Click(f, "btnRefresh_Click"), DialogResult.Abort);
                Assert.Contains("Kiel-Holtenau", Assert.Single(shown));
                // The script runs in its own process, so the test waits up to 5 s for its output
                // file.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(args), 5000), "shutdown.exe not started");
                Assert.StartsWith("-s -t 00", File.ReadAllText(args));
                Assert.Empty(Alarm(f, 0)); // Quiet: a balloon with the windiest station
                Assert.Contains(Ui(() => Application.OpenForms.Cast<Form>().Where(b => b.GetType().Name == "BalloonWindow").Select(b => b.Text).ToList()),
                    t => t.Contains("26kts(38) Kiel-Holtenau"));
                // The built-in sound is expected to be reported by its byte count, which is the
                // length of the embedded WAV resource. A configured file is reported by its path.
                long wav = typeof(FormWindAlarm).Assembly.GetManifestResourceStream("WindAlarm.res.yippee.wav").Length;
                Assert.Contains("PlaySound: " + wav + " bytes of WAV from memory", StdErr(() => Alarm(f, 2))); // Sound
                string gust = Path.Combine(Temp, "gust.wav");
                // A four-byte file is enough here, as only its path is checked in the output.
                File.WriteAllText(gust, "RIFF");
                Set(f, "configSound", gust);
                Assert.Contains("PlaySound: " + gust, StdErr(() => Alarm(f, 2)));
                // Minimised first, so the Restore action has a visible effect to check.
                Ui(() => f.WindowState = FormWindowState.Minimized);
                Assert.True(Until(() => f.WindowState == FormWindowState.Minimized), "not minimised" + Wm);
                Assert.Empty(Alarm(f, 3)); // Restore
                Assert.True(Until(() => f.WindowState == FormWindowState.Normal), "Restore did not show the window" + Wm);
                Assert.Empty(Alarm(f, 4)); // Mail
                // Single holds because the outbox was emptied at the start and only this action
                // sent mail.
                string mail = File.ReadAllText(Directory.GetFiles(Outbox).Single());
                Assert.StartsWith("To: wind@example.org <wind@example.org>\nSubject: WindAlarm - ", mail);
                Assert.Contains("Kiel-Holtenau W (270°) 26kts(38)", mail);
                // A folder under /proc cannot be written to, so sending fails and exactly one
                // error message is expected.
                Environment.SetEnvironmentVariable("WINDALARM_OUTBOX", "/proc/nope");
                Assert.Contains(Str("ERR_SENDMAIL"), Assert.Single(Alarm(f, 4)));
            } finally {
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("WINDALARM_OUTBOX", Outbox);
            }
        }

        [Fact]
        public void ConfigTab_SavedOnLeaveAndOnClose() {
            var f = Form(new[] { "EDDH" }, NoAlarm);
            Ui(() => {
                Get<TextBox>(f, "edtWindspeedAlarm").Text = "22";
                // The leave handler is called directly, as leaving the text box would call it, and
                // it saves the config on its own.
                Click(f, "LeaveConfigControl");
            });
            Assert.Contains("<WindspeedAlarm>22</WindspeedAlarm>", File.ReadAllText(ConfigFile));
            Ui(() => {
                // These two changes stay unsaved until Close, which must write them.
                Get<RadioButton>(f, "rbAlarmActionMail").Checked = true;
                Get<TextBox>(f, "edtWindAlarmMail").Text = "me@example.org";
                f.Close();
            });
            Assert.Contains("<Mail>me@example.org</Mail>", File.ReadAllText(ConfigFile));
            // A new form reads the config back: the limit, the mail action and the address.
            f = Form(null);
            Ui(() => {
                Assert.Equal("22", Text(f, "edtWindspeedAlarm"));
                Assert.True(Get<RadioButton>(f, "rbAlarmActionMail").Checked);
                Assert.Equal("me@example.org", Text(f, "edtWindAlarmMail"));
            });
        }

        [Fact]
        public void Autostart_FirstRunQuestionAndCheckbox() {
            // Removing FirstRun makes this start count as the first run, so the autostart question
            // is asked and answered Yes.
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\WindAlarm"))
                k.DeleteValue("FirstRun", false);
            string lnk = Path.Combine(AutostartDir, "WindAlarm.lnk");
            // The link is deleted first, so the test sees it created by this run.
            File.Delete(lnk);
            var f = Form(new[] { "EDDH" }, NoAlarm, DialogResult.Yes);
            Assert.Contains(Str("ADD_AUTOSTART"), Assert.Single(Loaded));
            var link = new ShellLink();
            link.Open(lnk);
            // The link points at the exe in the output folder and starts in that folder.
            Assert.Equal(Path.Combine(Out, "WindAlarm.exe"), link.Target);
            Assert.Equal(Out, link.WorkingDirectory);

            f = Form(null);
            Assert.Empty(Loaded); // asked on the first run only
            // The checkbox reflects the link made on the first run.
            Assert.True(Ui(() => Get<CheckBox>(f, "chkAutostart").Checked));
            // Unchecking asks before deleting, and Yes removes the link.
            var shown = Ui(() => Get<CheckBox>(f, "chkAutostart").Checked = false, DialogResult.Yes);
            Assert.Contains(Str("DEL_AUTOSTART"), Assert.Single(shown));
            Assert.False(File.Exists(lnk));
            // Checking asks before adding. With No, the box goes back to unchecked and no link is
            // made.
            shown = Ui(() => Get<CheckBox>(f, "chkAutostart").Checked = true, DialogResult.No);
            Assert.Contains(Str("ADD_AUTOSTART"), Assert.Single(shown));
            Assert.False(Ui(() => Get<CheckBox>(f, "chkAutostart").Checked));
            Assert.False(File.Exists(lnk));
        }

        /// <summary>
        /// Counts lines starting with "&lt;data&gt;" in the station's .data file, one per stored
        /// report. A missing file counts as 0, so a station never stored reads as none.
        /// </summary>
        static int Records(string dir, string id) {
            string data = Path.Combine(dir, id + ".data");
            return File.Exists(data) ? File.ReadAllLines(data).Count(l => l.StartsWith("<data>")) : 0;
        }

        [Fact]
        public void History_StoredOncePerNewReport() {
            // Each history test uses its own folder under Temp, so records from other tests cannot
            // change the counts.
            string dir = Path.Combine(Temp, "history11");
            var f = Form(new[] { "EDHK", "EKBI" }, NoAlarm); // EKBI has no report
            Ui(() => Click(f, "btnRefresh_Click"));
            Ui(() => {
                // The folder is set before the checkbox, since checking the box writes at once
                // into the folder named.
                Get<TextBox>(f, "edtStorageDir").Text = dir;
                Get<CheckBox>(f, "chkStoreData").Checked = true; // stores the current report at once
            });
            Assert.Equal(1, Records(dir, "EDHK"));
            // EKBI's fetch failed, so nothing is stored for it and no file exists.
            Assert.Equal(0, Records(dir, "EKBI"));
            // The raw report text goes into the .data file, and the station name into the .xml
            // file beside it.
            Assert.Contains("EDHK 141150Z 27026G38KT", File.ReadAllText(Path.Combine(dir, "EDHK.data")));
            Assert.Contains("Kiel-Holtenau", File.ReadAllText(Path.Combine(dir, "EDHK.xml")));
            Assert.Contains("<StoreData>1</StoreData>", File.ReadAllText(ConfigFile));
            // The second refresh fetches an identical report, which must add no record.
            Ui(() => Click(f, "btnRefresh_Click")); // the same report again
            Assert.Equal(1, Records(dir, "EDHK"));
        }

        [Fact]
        public void HistoryReport_ChosenDayToHtml() {
            string dir = Path.Combine(Temp, "history12");
            // Local midnight of today. The two records below fall on yesterday at noon and today
            // at 06:00.
            DateTime today = DateTime.Now.Date;
            var w = Ui(() => Keep(new WeatherCtrl { HistoryDataDirectory = dir }));
            var m = new Metar { StationId = "EKCH", StationName = "Copenhagen Kastrup" };
            // TimeMetar is set after each Decode and so overrides the report's own time group. The
            // day of each record comes from that assignment, not from the text.
            m.Decode("EKCH 010000Z 35009KT 9999 M02/M05 Q1018");
            m.TimeMetar = today.AddDays(-1).AddHours(12);
            w.SaveData(m);
            m.Decode("EKCH 010000Z 21017KT 9999 04/01 Q1003");
            m.TimeMetar = today.AddHours(6);
            w.SaveData(m);
            // The panel is given the station's Metar, so the history click has a station to report
            // on.
            Ui(() => w.SetData(m));
            // The day picker is accepted with OK and the day it starts on. The report must then
            // hold today's record only.
            var shown = Ui(() => Click(w, "picHistory_Click"), DialogResult.OK);
            Assert.Equal("WindAlarm", shown[0].Split('\n')[0]); // the day picker, then the failed open
            string html = File.ReadAllText(Path.Combine(dir, "EKCH.html"));
            Assert.Contains(today.ToString("yyyy-MM-dd"), html);
            Assert.Contains("21017KT", html);
            Assert.DoesNotContain("35009KT", html);
        }

        [Fact]
        public void RemovePanel_AsksThenRemoves() {
            string dir = Path.Combine(Temp, "history13");
            // Storage is on and uses a per-test folder, so the refresh writes one record that
            // removal is expected to delete.
            var f = Form(new[] { "EDHK" }, NoAlarm + "<StoreData>1</StoreData><StorageDir>" + dir + "</StorageDir>");
            Ui(() => Click(f, "btnRefresh_Click"));
            Assert.Equal(1, Records(dir, "EDHK"));
            // Cancel answers the delete question, and the panel stays.
            var shown = Ui(() => Click(Panels(f)[0], "picRemove_Click"), DialogResult.Cancel);
            Assert.Contains(Str("ASK_DELETE_DATA"), Assert.Single(shown));
            Assert.Single(Ui(() => Panels(f)));
            // Yes removes the panel, deletes the station's .data and .xml files, unchecks its tree
            // node and drops it from the config.
            Ui(() => Click(Panels(f)[0], "picRemove_Click"), DialogResult.Yes);
            Assert.Empty(Ui(() => Panels(f)));
            Assert.False(File.Exists(Path.Combine(dir, "EDHK.data")) || File.Exists(Path.Combine(dir, "EDHK.xml")));
            Assert.False(Ui(() => Node(f, "EDHK").Checked));
            Assert.DoesNotContain("EDHK", File.ReadAllText(ConfigFile));
        }

        [Fact]
        public void StationLink_CoversNameWhenPositionKnown() {
            var f = Form(new[] { "EDHK" }, NoAlarm);
            Ui(() => {
                WeatherCtrl w = Panels(f)[0];
                // The expected values fit degrees plus minutes over 60 for Kiel's "54-23N" and
                // "010-09E", as the station list test reads them: 54 + 23/60 ≈ 54.3833 and 10 +
                // 9/60 = 10.15.
                Assert.Equal(10.15f, w.StationCoordinates.X, 2);
                Assert.Equal(54.3833f, w.StationCoordinates.Y, 3);
                // With a known position, the link spans the whole station name: 13 characters for
                // "Kiel-Holtenau".
                Assert.Equal(new LinkArea(0, "Kiel-Holtenau".Length), Get<LinkLabel>(w, "lblStation").LinkArea);
                // A station not in the list has no position, so the link area shrinks to nothing.
                w.SetData(new Metar { StationId = "XXXX", StationName = "Nowhere" });
                Assert.Equal(0, Get<LinkLabel>(w, "lblStation").LinkArea.Length);
            });
        }

        [Fact]
        public void About_FromMenuButtonAndSystemMenu() {
            Config(new string[0], NoAlarm);
            // Main runs in this process here, and each of the three actions is expected to bring
            // up one About dialog.
            var shown = RunMain("", f => {
                Click(f, "menuItemInfo_Click");
                Click(f, "btnInfo_Click");
                // The message goes straight to WndProc, the path the system menu's command takes.
                Call(f, "WndProc", Message.Create(f.Handle, 0x112, (IntPtr)0x10, IntPtr.Zero)); // system menu
            });
            var about = shown.Where(d => d.StartsWith("About WindAlarm")).ToList();
            Assert.Equal(3, about.Count);
            // Read from the program's assembly; every About text must name this version.
            string version = typeof(FormWindAlarm).Assembly.GetName().Version.ToString(); // Main made it the entry assembly
            Assert.All(about, d => Assert.Contains(version, d));
        }

        [Fact]
        public void ReceiveStationList_WritesStationsNeu() {
            var f = Form(new[] { "EDDH" }, NoAlarm);
            string cwd = Environment.CurrentDirectory, dir = Path.Combine(Temp, "receive");
            // An extra decoded station file with no country. It is written into the stub folder
            // for this test only and deleted in the finally block.
            string nocountry = Path.Combine(Root, "stubs", "noaa", "decoded", "ZZZZ.TXT"); // no country
            Directory.CreateDirectory(dir);
            try {
                File.WriteAllText(nocountry, "Anywhere, (ZZZZ) 00-00N 000-00E 0M\n");
                // The station list is written to the current directory, so the test switches to a
                // fresh folder and switches back afterwards.
                Environment.CurrentDirectory = dir;
                Assert.Empty(Ui(() => Click(f, "btnReceiveStationList_Click")));
            } finally {
                Environment.CurrentDirectory = cwd;
                File.Delete(nocountry);
            }
            var doc = new XmlDocument();
            doc.Load(Path.Combine(dir, "stations_neu.xml"));
            // The station without a country comes first, then the rest in the order expected from
            // the stub data.
            Assert.Equal(new[] { "ZZZZ", "EKCH", "EDDW", "EDDH", "EDHK", "EHAM", "EHRD" },
                doc.SelectNodes("/wasx/area/country/station/code").Cast<XmlNode>().Select(n => n.InnerText));
            var kiel = (XmlElement)doc.SelectSingleNode("//station[code='EDHK']");
            Assert.Equal("Germany", kiel.ParentNode["name"].InnerText);
            Assert.Equal("Kiel-Holtenau", kiel["name"].InnerText);
            // Position and altitude are kept as the raw text, not converted to numbers.
            Assert.Equal(new[] { "54-23N", "010-09E", "31M" }, new[] { kiel.GetAttribute("lat"), kiel.GetAttribute("lon"), kiel.GetAttribute("alt") });
        }

        [Fact]
        public void ErrorDialog_TitleDetailsAndReportMail() {
            ClearOutbox();
            // Wraps the exception without throwing it. Its message "boom" must reach both the
            // dialog and the mail.
            var info = new Shared.Tools.AppError.ExceptionInfo(new InvalidOperationException("boom"));
            var shown = Ui(() => {
                var d = new Shared.Tools.AppError.frmExceptionInfo(info) {
                    TitleText = "WindAlarm has a problem", MailTo = "support@example.org",
                    ShowReportErrorLabel = true, CheckReportErrorLabel = true, ShowAppRestart = true };
                Click(d, "btnDetails_Click");
                Assert.Equal(390, d.ClientSize.Height);
                // The dialog is shown modally and closed with OK. With the report box checked and
                // shown, closing is expected to send the report mail.
                d.ShowDialog();
            }, DialogResult.OK);
            Assert.Contains("WindAlarm has a problem", shown.Single());
            Assert.Contains("System.InvalidOperationException: boom", shown.Single());
            // The outbox holds the single report mail, addressed to the MailTo value and carrying
            // the exception message.
            string mail = File.ReadAllText(Directory.GetFiles(Outbox).Single());
            Assert.StartsWith("To: support@example.org <support@example.org>\nSubject: ", mail);
            Assert.Contains("boom", mail);
        }
    }
}
