// The rules the jobs rest on, related cases grouped.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static WindAlarm.Tests.Host;

namespace WindAlarm.Tests {
    /// <summary>
    /// Same "app" collection as JobTests, so no test here runs alongside one there.
    /// </summary>
    [Collection("app")]
    public class RuleTests {

        [Fact]
        public void Metar_WindUnitsDirectionsAndGusts() {
            // 27018G28KT splits into direction 270, speed 18 and gust 28. Comparing boxed values
            // through object arrays checks several fields in one assertion.
            var m = new Metar("EDDH 141150Z 27018G28KT 9999 08/06 Q1008");
            Assert.Equal(new object[] { "EDDH", 270.0, "W", 18.0, 28.0 }, new object[] { m.StationId, m.WindDirectionDeg, m.WindDirectionText, m.WindSpeed, m.WindGusts });
            m = new Metar("UUEE 141150Z 09010MPS CAVOK");
            Assert.Equal("E", m.WindDirectionText);
            // Metres per second are expected to be divided by 0.5144, so 10 MPS gives about 19.44.
            Assert.Equal(10 / 0.5144, m.WindSpeed, 6);
            m = new Metar("LEMD 141150Z 18036G54KMH 190V250");
            // Kilometres per hour are divided by 3.6 first. 36 KMH gives 10, then about 19.44; the
            // 54 gust gives 15, then about 29.16. The 190V250 group fills the range bounds.
            Assert.Equal(36 / 3.6 / 0.5144, m.WindSpeed, 6);
            Assert.Equal(54 / 3.6 / 0.5144, m.WindGusts, 6);
            Assert.Equal(new[] { 190.0, 250.0 }, new[] { m.WindDirectionBegin, m.WindDirectionEnd });
            m = new Metar("EDDW 141150Z VRB03KT 6000");
            // VRB gives -1 degrees and no gust. NaN matches here because boxed doubles compare
            // with Equals, which treats NaN as equal to NaN, unlike ==.
            Assert.Equal(new object[] { -1.0, "VRB", 3.0, double.NaN }, new object[] { m.WindDirectionDeg, m.WindDirectionText, m.WindSpeed, m.WindGusts });
            // 350 degrees falls under N, so directions just short of 360 count as north.
            Assert.Equal("N", new Metar("EKCH 141120Z 35009KT").WindDirectionText);
        }

        [Fact]
        public void Metar_VisibilityTemperatureAndPressure() {
            // 9999 is read as 10000 and 0000 as 50, not as their face values.
            Assert.Equal(10000, new Metar("EDDH 141150Z 9999").Visibility);
            Assert.Equal(50, new Metar("EDDH 141150Z 0000 FG").Visibility);
            Assert.Equal(6000, new Metar("EDDW 141150Z 6000 BR").Visibility);
            // Statute-mile distances are divided by 0.00062. A whole number and a fraction in two
            // tokens add up: 1 + 1/2 = 1.5 gives about 2419.35, 1/2 alone about 806.45, and 10
            // about 16129.03.
            Assert.Equal(1.5 / 0.00062, new Metar("KJFK 141151Z 1 1/2SM BR").Visibility, 6);
            Assert.Equal(0.5 / 0.00062, new Metar("KJFK 141151Z 1/2SM FG").Visibility, 6);
            Assert.Equal(10 / 0.00062, new Metar("KJFK 141151Z 10SM").Visibility, 6);
            var m = new Metar("EKCH 141120Z 35009KT M05/M12 Q1018");
            // An M prefix makes the value negative (M05 → -5, M12 → -12), while Q1018 is taken as
            // it stands.
            Assert.Equal(new[] { -5.0, -12.0, 1018.0 }, new[] { m.Temperature, m.TemperatureDewPoint, m.Pressure });
            // A missing dew point after the slash leaves it NaN. A2992 is read as 29.92 and
            // multiplied by the factor below, giving about 1013.25.
            m = new Metar("KJFK 141151Z 12/ A2992");
            Assert.Equal(12, m.Temperature);
            Assert.True(double.IsNaN(m.TemperatureDewPoint));
            Assert.Equal(29.92 * 33.86530748663102, m.Pressure, 6);
            // The T group overrides the main group. Its leading 1 marks a negative value and the
            // tenths are dropped, so 1056 → -5.6 → -5 and 1083 → -8.3 → -8.
            m = new Metar("KJFK 141151Z 01/M01 T10561083");
            Assert.Equal(new[] { -5.0, -8.0 }, new[] { m.Temperature, m.TemperatureDewPoint });
            // A T group alone supplies both values: 0156 → 15.6 → 15 and 0083 → 8.3 → 8.
            m = new Metar("KJFK 141151Z T01560083");
            Assert.Equal(new[] { 15.0, 8.0 }, new[] { m.Temperature, m.TemperatureDewPoint });
        }

        [Fact]
        public void Metar_HumidityWindChillRemarksAndDate() {
            var m = new Metar("EDDH 141150Z 36020KT 20/10");
            // 20 °C with a dew point of 10 °C gives 53 percent, a whole number.
            Assert.Equal(53, m.Humidity);
            Assert.True(double.IsNaN(m.TemperatureWindChill)); // above 10 °C
            // At 20 kts, 0 °C gives -7 and -10 °C gives -20. At 3 kts there is too little wind and
            // the value stays NaN.
            Assert.Equal(-7, new Metar("EDDH 141150Z 36020KT 00/M03").TemperatureWindChill);
            Assert.Equal(-20, new Metar("EDDH 141150Z 36020KT M10/M15").TemperatureWindChill);
            Assert.True(double.IsNaN(new Metar("EDDH 141150Z 36003KT 00/M03").TemperatureWindChill));
            // Everything after RMK is a remark. Q0999 and 9999 there set neither pressure nor
            // visibility, and the remarks keep the text.
            m = new Metar("EDDW 141150Z 24010KT 6000 BR 06/05 RMK Q0999 9999");
            Assert.True(double.IsNaN(m.Pressure));
            Assert.Equal(6000, m.Visibility);
            Assert.Contains("RMK", m.Remarks);
            // Groups after BECMG do not replace the visibility read before it.
            Assert.Equal(6000, new Metar("EDDW 141150Z VRB03KT 6000 BR BECMG 4000 BR").Visibility);
            DateTime utc = DateTime.UtcNow;
            // The report holds only day, hour and minute; year and month come from the current UTC
            // date.
            m = new Metar(string.Format("EDDH {0:00}1150Z 27010KT", utc.Day));
            Assert.Equal(new DateTime(utc.Year, utc.Month, utc.Day, 11, 50, 0), m.TimeMetar);
            // Day + 1 must exist in last month. A day below 28 keeps it at 28 or less, which every
            // month has, February included.
            if (utc.Day < 28) { // a later day than today is last month's
                DateTime last = utc.AddMonths(-1);
                m = new Metar(string.Format("EDDH {0:00}0920Z 27010KT", utc.Day + 1));
                Assert.Equal(new DateTime(last.Year, last.Month, utc.Day + 1, 9, 20, 0), m.TimeMetar);
            }
        }

        [Fact]
        public void Alarm_OnceThenRearmedBelowLimit() {
            var f = Form(new[] { "EDHK" }, "<WindspeedAlarm>20</WindspeedAlarm><Action>1</Action>");
            Metar m = Ui(() => (Metar)Panels(f)[0].Tag);
            m.Decode("EDHK 141150Z 27020KT 9999 07/04 Q0998");
            // Sets the speed on the panel's Metar, runs UpdateAlarm and returns the count from
            // that call. With Action 1, each alarm raised is expected to count once.
            Func<double, int> alarms = speed => { m.WindSpeed = speed; return Ui(() => { Call(f, "UpdateAlarm"); }).Count; };
            Assert.Equal(1, alarms(20)); // at the limit
            Assert.Equal(0, alarms(30)); // still above: once only
            Assert.Equal(0, alarms(19)); // below: re-armed
            Assert.Equal(1, alarms(21));
        }

        /// <summary>
        /// Near the end of a minute, waits 4 s so the minute cannot roll over between taking the
        /// reference time and the program computing its interval. A roll-over there would shift the
        /// expected due minute by one.
        /// </summary>
        static void WaitForWholeMinute() {
            if (DateTime.Now.Second >= 57)
                Thread.Sleep(4000);
        }

        [Fact]
        public void Timer_IntervalAndAutoModes() {
            var f = Form(new[] { "EDDH", "EDHK" }, NoAlarm + "<UpdateMode>1</UpdateMode><UpdateInterval>7</UpdateInterval>");
            Metar a = Ui(() => (Metar)Panels(f)[0].Tag), b = Ui(() => (Metar)Panels(f)[1].Tag);
            // Cuts a time down to its whole minute, for example 10:15:20 → 10:15:00.
            Func<DateTime, DateTime> minute = t => new DateTime(t.Year, t.Month, t.Day, t.Hour, t.Minute, 0);
            // Recomputes the interval and accepts a value up to 1.5 s under the exact gap, since
            // the program reads the clock after now was taken, and at most 1 ms over.
            Action<DateTime, DateTime> due = (target, now) => {
                int interval = Ui(() => { Call(f, "UpdateTimerInterval"); return Get<System.Windows.Forms.Timer>(f, "timerUpdate").Interval; });
                Assert.InRange(interval, (target - now).TotalMilliseconds - 1500, (target - now).TotalMilliseconds + 1);
            };
            WaitForWholeMinute();
            DateTime t0 = DateTime.Now;
            // For example, t0 10:15:20 gives a due time of 10:23:00, an interval of about 460000
            // ms.
            due(minute(t0).AddMinutes(1 + 7), t0); // Interval: next whole minute + 7

            Set(f, "configUpdateMode", 0); // Auto: oldest report's minute + 25
            a.Decode("EDDH 141150Z 24016KT 9999 08/06 Q1004");
            b.Decode("EDHK 141150Z 27026G38KT 9000 07/04 Q0998");
            WaitForWholeMinute();
            t0 = DateTime.Now;
            a.TimeMetar = DateTime.UtcNow.AddMinutes(-3);
            b.TimeMetar = DateTime.UtcNow.AddMinutes(-10);
            // The oldest report, 10 minutes old, decides: for t0 10:15:20 the due time is 10:05:00
            // + 25 minutes = 10:30:00.
            due(minute(t0.AddMinutes(-10)).AddMinutes(25), t0);
            // Now the oldest report is 40 minutes old, so its minute + 25 lies 15 minutes in the
            // past. For t0 10:15:20 the due time is then 10:21:00.
            a.TimeMetar = DateTime.UtcNow.AddMinutes(-40); // already expired: next minute + 5
            due(minute(t0).AddMinutes(1 + 5), t0);
        }

        /// <summary>
        /// Compares the pixel at (8, 8) of the tray icon with the same pixel of each embedded level
        /// icon, returning the first match, or "?" when none fits. This only tells levels apart
        /// while the four icons differ at that pixel.
        /// </summary>
        static string Level(Icon icon) {
            int argb = icon.ToBitmap().GetPixel(8, 8).ToArgb();
            foreach (string level in new[] { "Low", "Medium", "High", "Unk" })
                using (Stream s = typeof(FormWindAlarm).Assembly.GetManifestResourceStream("WindAlarm.res.WindAlarm" + level + ".ico"))
                    if (new Icon(s).ToBitmap().GetPixel(8, 8).ToArgb() == argb)
                        return level;
            return "?";
        }

        [Fact]
        public void TrayIcon_LevelFromLimits() {
            var f = Form(new[] { "EDDH", "EDHK" }, NoAlarm + "<WindspeedMedium>15</WindspeedMedium><WindspeedHigh>20</WindspeedHigh>");
            Metar a = Ui(() => (Metar)Panels(f)[0].Tag), b = Ui(() => (Metar)Panels(f)[1].Tag);
            // Each call decodes both reports afresh and then overrides the speeds, so earlier
            // calls leave nothing behind.
            Func<double, double, string> level = (sa, sb) => {
                a.Decode("EDDH 141150Z 24016KT"); b.Decode("EDHK 141150Z 27026KT");
                a.WindSpeed = sa; b.WindSpeed = sb;
                return Ui(() => { Call(f, "UpdateNotifyIcon"); return Level(Get<NotifyIcon>(f, "notifyIcon").Icon); });
            };
            // 14 is below the medium limit of 15, so the level is Low.
            Assert.Equal("Low", level(14, 3));
            Assert.Equal("Medium", level(12, 15)); // the windiest station counts
            // Reaching the limit exactly counts, so 20 gives High.
            Assert.Equal("High", level(20, 3));
            Set(f, "configWindspeedHigh", 0); // a limit of 0 is off
            Assert.Equal("Medium", level(30, 3));
            // Cleared reports give the unknown icon and the no-data tooltip.
            Ui(() => { a.Clear(); b.Clear(); Call(f, "UpdateNotifyIcon"); });
            Assert.Equal("Unk", Ui(() => Level(Get<NotifyIcon>(f, "notifyIcon").Icon)));
            Assert.Equal(Str("NOTIFY_NODATA"), Ui(() => Get<NotifyIcon>(f, "notifyIcon").Text));
        }

        [Fact]
        public void Config_SavedAndReadBack() {
            string dir = Path.Combine(Temp, "store-config");
            var f = Form(new[] { "EKCH", "EDDH" }, NoAlarm);
            Ui(() => {
                Get<TextBox>(f, "edtWindspeedAlarm").Text = "18";
                Get<TextBox>(f, "edtWindspeedMedium").Text = "12";
                // An empty limit is saved and read back as empty.
                Get<TextBox>(f, "edtWindspeedHigh").Text = ""; // off
                Get<RadioButton>(f, "rbAlarmActionSound").Checked = true;
                Get<TextBox>(f, "edtWindAlarmSound").Text = "/tmp/gust.wav";
                Get<TextBox>(f, "edtWindAlarmMail").Text = "a@example.org;b@example.org";
                Get<RadioButton>(f, "rbUpdateInterval").Checked = true;
                Get<TextBox>(f, "edtUpdateInterval").Text = "7";
                Get<TextBox>(f, "edtStorageDir").Text = dir;
                Get<CheckBox>(f, "chkStoreData").Checked = true;
                f.SaveConfig();
            });
            f = Form(null);
            Ui(() => {
                Assert.Equal(new[] { "18", "12", "", "/tmp/gust.wav", "a@example.org;b@example.org", "7", dir },
                    new[] { "edtWindspeedAlarm", "edtWindspeedMedium", "edtWindspeedHigh", "edtWindAlarmSound", "edtWindAlarmMail", "edtUpdateInterval", "edtStorageDir" }.Select(n => Text(f, n)));
                Assert.True(Get<RadioButton>(f, "rbAlarmActionSound").Checked);
                Assert.False(Get<RadioButton>(f, "rbAlarmActionMsgBox").Checked);
                Assert.True(Get<RadioButton>(f, "rbUpdateInterval").Checked);
                Assert.True(Get<CheckBox>(f, "chkStoreData").Checked);
                // Sorted, so panel order does not matter.
                Assert.Equal(new[] { "EDDH", "EKCH" }, Panels(f).Select(w => ((Metar)w.Tag).StationId).OrderBy(s => s));
            });
        }

        [Fact]
        public void History_OneRecordPerReport() {
            string dir = Path.Combine(Temp, "history-rule"), data = Path.Combine(dir, "EDDW.data");
            var w = Ui(() => Keep(new WeatherCtrl { HistoryDataDirectory = dir }));
            var m = new Metar { StationId = "EDDW", StationName = "Bremen" };
            m.Decode("EDDW 010000Z VRB03KT 6000 BR 06/05 Q1006");
            // The first record is 30 minutes old. Storing the same report twice must keep one
            // record.
            m.TimeMetar = DateTime.Now.AddMinutes(-30);
            w.SaveData(m);
            w.SaveData(m);
            Assert.Single(File.ReadAllLines(data), l => l.StartsWith("<data>"));
            m.TimeMetar = DateTime.Now.AddMinutes(1); // a report newer than the last one stored
            w.SaveData(m);
            Assert.Equal(2, File.ReadAllLines(data).Count(l => l.StartsWith("<data>")));
            string xml = File.ReadAllText(Path.Combine(dir, "EDDW.xml"));
            // The .xml file refers to the .data file as an external entity named in its doctype.
            Assert.Contains("SYSTEM \"EDDW.data\"", xml);
            Assert.Contains("Bremen", xml);
        }

        [Fact]
        public void MaskEdit_LetsOnlyValidCharactersThrough() {
            Ui(() => {
                var e = Keep(new MaskEdit { ValidChars = "0123456789" });
                // Handled true means the key is swallowed; false lets it into the box.
                Func<char, bool> handled = c => { var a = new KeyPressEventArgs(c); Call(e, "OnKeyPress", a); return a.Handled; };
                Assert.True(handled('a'));
                Assert.True(handled(' '));
                Assert.False(handled('7'));
                // Backspace passes although it is not in ValidChars.
                Assert.False(handled('\b'));
                e.ConvertCase = true; // a letter passes when its converted case is valid
                e.ValidChars = "abc";
                // With ConvertCase on and "abc", 'A' passes and 'X' does not. With "ABC", 'b'
                // passes.
                Assert.False(handled('A'));
                Assert.True(handled('X'));
                e.ValidChars = "ABC";
                Assert.False(handled('b'));
                Assert.True(handled('x'));
            });
        }

        [Fact]
        public void Search_WrapsRoundNotFoundAndEmpty() {
            var f = Form(new string[0], NoAlarm);
            var tv = Get<TriStateTreeView>(f, "tvStations");
            Ui(() => {
                // The search starts after the selected node. From the last station it wraps to the
                // top and finds Billund, EKBI, even in lower case.
                tv.SelectedNode = tv.Nodes.Find("EHRD", true)[0]; // the last station
                Call(f, "SearchStation", "billund");
                Assert.Equal("EKBI", tv.SelectedNode.Name);
            });
            Assert.Empty(Ui(() => { Call(f, "SearchStation", "BILLUND"); })); // the start node is tested last
            var shown = Ui(() => { Call(f, "SearchStation", "zzz"); });
            Assert.Contains(string.Format(Str("MSG_SEARCH_NOT_FOUND"), "zzz"), Assert.Single(shown));
            // An empty search shows nothing and leaves the selection where it was.
            Assert.Empty(Ui(() => { Call(f, "SearchStation", ""); }));
            Assert.Equal("EKBI", Ui(() => tv.SelectedNode.Name));
        }

        [Fact]
        public void ShellLink_SavedAndReadBack() {
            // Spaces in paths and non-ASCII characters in the description must survive both the
            // save and the read.
            var link = new ShellLink {
                ShortCutFile = Path.Combine(Temp, "test.lnk"), Target = "/opt/wind alarm/WindAlarm.exe",
                WorkingDirectory = "/opt/wind alarm", Arguments = "-lang=de", Description = "WindAlarm – Böen", IconIndex = 2 };
            link.Save();
            var read = new ShellLink();
            read.Open(link.ShortCutFile);
            Assert.Equal(new object[] { link.Target, link.WorkingDirectory, link.Arguments, link.Description, 2 },
                new object[] { read.Target, read.WorkingDirectory, read.Arguments, read.Description, read.IconIndex });
        }
    }
}
