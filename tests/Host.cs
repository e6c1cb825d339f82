// The tests' host: isolated per-user folders, the NOAA stand-in on 127.0.0.1, a window manager,
// one UI thread for every form, and a timer there that records and answers each modal dialog.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindAlarm.Tests {
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<Host> { }

    public sealed class Host : IDisposable {
        public const int Port = 8793; // as in App.config (NoaaMetarUrl)
        public const string Wm = " (read back from the window manager: is jwm installed?)";
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        public static string Root, Temp, Out;
        public static List<string> Loaded; // the dialogs shown while Form() loaded the main form
        static Control ui;
        static Process http, wm;
        static string[] argv;
        static volatile bool stopping;
        static readonly List<string> shown = new List<string>();
        static readonly HashSet<Form> answered = new HashSet<Form>();
        static readonly List<Control> made = new List<Control>();
        static Queue<DialogResult> answers = new Queue<DialogResult>();

        [DllImport("__Internal")] static extern int mono_runtime_set_main_args(int argc, string[] argv);
        [DllImport("libc")] static extern int open(string path, int flags, int mode);
        [DllImport("libc")] static extern int dup(int fd);
        [DllImport("libc")] static extern int dup2(int fd, int to);
        [DllImport("libc")] static extern int close(int fd);

        public Host() {
            Out = Path.GetDirectoryName(new Uri(typeof(Host).Assembly.CodeBase).LocalPath);
            for (Root = Out; !File.Exists(Path.Combine(Root, "src", "WindAlarm.csproj"));)
                Root = Path.GetDirectoryName(Root);
            // Application.StartupPath (stations.xml, date2html.xsl) and the autostart check go by
            // argv[0]: the program's copy in the test output folder, as when it runs itself.
            argv = Environment.GetCommandLineArgs();
            SetArgs(Path.Combine(Out, "WindAlarm.exe"));
            Temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "windalarm-tests-" + Process.GetCurrentProcess().Id)).FullName;
            // Mono reads these on every use; its HKCU folder is cached, so that is set directly.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Temp, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Temp, "config"));
            Environment.SetEnvironmentVariable("WINDALARM_OUTBOX", Outbox);
            KeyHandler.GetField("user_store", All).SetValue(null, Path.Combine(Temp, "home", ".mono", "registry"));

            http = Start("python3", "-m http.server --bind 127.0.0.1 " + Port + " --directory " + Path.Combine(Root, "stubs", "noaa"));
            for (int i = 0; ; i++)
                try { using (new TcpClient("127.0.0.1", Port)) break; } catch (SocketException) { if (i > 100) throw; Thread.Sleep(100); }
            // Mono reads minimised/normal back from the window manager (one already running on
            // the display makes this one quit).
            try { wm = Start("jwm", ""); Thread.Sleep(500); } catch (Exception) { }

            var ready = new ManualResetEvent(false);
            Exception failed = null;
            var thread = new Thread(() => {
                try {
                    ui = new Control();
                    ui.CreateControl();
                    var timer = new System.Windows.Forms.Timer { Interval = 100 };
                    timer.Tick += AnswerDialogs;
                    timer.Start();
                } catch (Exception e) {
                    failed = e;
                    return;
                } finally {
                    ready.Set();
                }
                while (!stopping)
                    Application.Run(); // again after a nested Run (Main's) has ended it
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            if (failed != null)
                throw new InvalidOperationException("no UI thread (DISPLAY?)", failed);
        }

        public void Dispose() {
            try { CloseForms(); stopping = true; ui.Invoke((MethodInvoker)Application.ExitThread); } catch (Exception) { }
            foreach (Process p in new[] { http, wm })
                try { p.Kill(); p.WaitForExit(5000); } catch (Exception) { }
            // Mono writes registry keys left open when they are finalised: flush them now.
            foreach (object h in ((System.Collections.Hashtable)KeyHandler.GetField("dir_to_handler", All).GetValue(null)).Values)
                KeyHandler.GetMethod("Flush", All).Invoke(h, null);
            try { Directory.Delete(Temp, true); } catch (Exception) { }
            mono_runtime_set_main_args(argv.Length, argv);
        }

        static Type KeyHandler { get { return typeof(Microsoft.Win32.RegistryKey).Assembly.GetType("Microsoft.Win32.KeyHandler"); } }

        static Process Start(string file, string args) {
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            p.OutputDataReceived += delegate { };
            p.ErrorDataReceived += delegate { };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        static void SetArgs(params string[] args) {
            mono_runtime_set_main_args(args.Length, args);
        }

        /// <summary>Runs a on the UI thread; modal dialogs that open meanwhile get the given
        /// answers in turn (then Cancel). Returns the text of each dialog shown.</summary>
        public static List<string> Ui(Action a, params DialogResult[] replies) {
            Exception err = null;
            lock (shown) { shown.Clear(); answers = new Queue<DialogResult>(replies); }
            ui.Invoke((MethodInvoker)(() => { try { a(); } catch (Exception e) { err = e; } }));
            if (err != null)
                ExceptionDispatchInfo.Capture(err).Throw();
            lock (shown) return new List<string>(shown);
        }

        public static T Ui<T>(Func<T> f) {
            T r = default(T);
            Ui(() => { r = f(); });
            return r;
        }

        static void AnswerDialogs(object sender, EventArgs e) {
            foreach (Form f in Application.OpenForms) {
                if (!f.Modal || !f.Visible || !answered.Add(f))
                    continue;
                FieldInfo exits = f.GetType().GetField("UnhandledException"); // the error dialog
                if (exits != null)
                    exits.SetValue(f, false); // would end the process when it closes
                lock (shown) {
                    shown.Add(Describe(f));
                    f.DialogResult = answers.Count > 0 ? answers.Dequeue() : DialogResult.Cancel;
                }
                return;
            }
        }

        static string Describe(Control c) {
            var sb = new StringBuilder(c.Text).Append('\n');
            FieldInfo msg = c.GetType().GetField("msgbox_text", All); // Mono's MessageBox paints it
            if (msg != null)
                sb.Append(msg.GetValue(c)).Append('\n');
            foreach (Control child in c.Controls)
                sb.Append(Describe(child));
            return sb.ToString();
        }

        /// <summary>Waits (the UI thread running meanwhile) until cond holds on the UI thread.</summary>
        public static bool Until(Func<bool> cond) {
            for (int i = 0; i < 50; i++, Thread.Sleep(50))
                if (Ui(cond))
                    return true;
            return false;
        }

        /// <summary>What is written to standard error (where the winmm stand-in reports) while a runs.</summary>
        public static string StdErr(Action a) {
            string file = Path.Combine(Temp, "stderr.txt");
            int fd = open(file, 0x241 /* O_WRONLY|O_CREAT|O_TRUNC */, 420), saved = dup(2);
            dup2(fd, 2);
            try { a(); } finally { dup2(saved, 2); close(saved); close(fd); }
            return File.ReadAllText(file);
        }

        // The program's private members.
        public static T Get<T>(object o, string name) {
            return (T)o.GetType().GetField(name, All).GetValue(o);
        }

        public static void Set(object o, string name, object value) {
            o.GetType().GetField(name, All).SetValue(o, value);
        }

        public static object Call(object o, string name, params object[] args) {
            try {
                return o.GetType().GetMethod(name, All).Invoke(o, args);
            } catch (TargetInvocationException e) {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public static void Click(object o, string handler) {
            Call(o, handler, o, EventArgs.Empty);
        }

        public static string Text(object o, string control) {
            return Get<Control>(o, control).Text;
        }

        public static List<WeatherCtrl> Panels(FormWindAlarm f) {
            var l = new List<WeatherCtrl>();
            foreach (WeatherCtrl w in Get<Panel>(f, "panelWeather").Controls)
                l.Add(w);
            return l;
        }

        public static string Str(string key) {
            return new System.Resources.ResourceManager("WindAlarm.strings", typeof(FormWindAlarm).Assembly).GetString(key);
        }

        // The program's files.
        public static string ConfigFile {
            get { string p = Application.LocalUserAppDataPath; return Path.Combine(Path.GetDirectoryName(p), "windalarm.config.xml"); }
        }

        public static string AutostartDir { get { return Path.Combine(Temp, "config", "autostart"); } }

        public static string Outbox { get { return Path.Combine(Temp, "outbox"); } }

        public static void ClearOutbox() {
            foreach (string f in Directory.GetFiles(Directory.CreateDirectory(Outbox).FullName))
                File.Delete(f);
        }

        /// <summary>Config element that turns the alarm off.</summary>
        public const string NoAlarm = "<WindspeedAlarm>0</WindspeedAlarm>";

        /// <summary>Writes the config file: the stations and extra elements (XML text).</summary>
        public static void Config(string[] stations, string extra = "") {
            var sb = new StringBuilder("<ApplicationSettings>" + extra + "<Stations>");
            foreach (string s in stations)
                sb.Append("<Station>" + s + "</Station>");
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            File.WriteAllText(ConfigFile, sb.Append("</Stations></ApplicationSettings>").ToString());
        }

        /// <summary>Closes the other forms, writes the config (unless stations is null) and loads
        /// the main form; its update timer is stopped.</summary>
        public static FormWindAlarm Form(string[] stations, string extra = "", params DialogResult[] replies) {
            CloseForms();
            if (stations != null)
                Config(stations, extra);
            FormWindAlarm f = null;
            Loaded = Ui(() => {
                made.Add(f = new FormWindAlarm());
                f.Show();
                Get<System.Windows.Forms.Timer>(f, "timerUpdate").Stop();
            }, replies);
            return f;
        }

        /// <summary>Keeps c to be disposed with the forms.</summary>
        public static T Keep<T>(T c) where T : Control {
            made.Add(c);
            return c;
        }

        /// <summary>Disposes the forms and controls made and the dialogs answered: anything left
        /// with a window (tray icon, tool tip) hangs or ends the test process when finalised.</summary>
        public static void CloseForms() {
            Ui(() => {
                foreach (Form f in Application.OpenForms)
                    made.Add(f);
                made.AddRange(answered);
                foreach (Control c in made)
                    c.Dispose();
                made.Clear();
                answered.Clear();
            });
        }

        /// <summary>Runs the program's Main as "WindAlarm.exe args" on the UI thread (which also
        /// makes WindAlarm.exe the entry assembly); during(form) runs once the main form has
        /// loaded, then the form is closed. Returns the dialogs shown.</summary>
        public static List<string> RunMain(string args, Action<FormWindAlarm> during) {
            CloseForms();
            string exe = Path.Combine(Out, "WindAlarm.exe");
            SetArgs((exe + " " + args).Trim().Split(' '));
            Exception err = null;
            var dialogs = Ui(() => {
                var culture = Thread.CurrentThread.CurrentUICulture;
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += delegate {
                    foreach (Form form in Application.OpenForms) {
                        var f = form as FormWindAlarm;
                        if (f == null || !Get<bool>(f, "bIsLoaded"))
                            continue;
                        timer.Stop();
                        made.Add(f);
                        try { during(f); } catch (Exception e) { err = e; } finally { f.Close(); }
                        return;
                    }
                };
                timer.Start();
                try {
                    AppDomain.CurrentDomain.ExecuteAssembly(exe);
                } finally {
                    timer.Dispose();
                    Application.ThreadException -= FormWindAlarm.GlobalExceptionHandler;
                    Thread.CurrentThread.CurrentUICulture = culture;
                    SetArgs(exe);
                }
            });
            if (err != null)
                ExceptionDispatchInfo.Capture(err).Throw();
            return dialogs;
        }
    }
}
