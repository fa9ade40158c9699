using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using AESpcNET;
using Broadcast.AddIn;
using Broadcast.AddIn.Business;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Contributor;
using Broadcast.AddIn.Controls;
using Xunit;

namespace Broadcast.Tests
{
    /// <summary>
    /// The rules the contributor link's sends rest on, through its own classes. From the start the link stays hidden:
    /// its configuration file's path is a hidden string, so BcLink.Initialize stops before it makes its cache and loads
    /// its configuration, and the schedule timer is only started once it is initialized. The tests give BcLink those
    /// parts as Initialize and the connection would.
    /// </summary>
    public class BcLinkTests : IDisposable
    {
        public BcLinkTests()
        {
            AddIn.Service.ToString();
        }

        public void Dispose()
        {
            BcLink.Disconnect();
            if (BcLink.ScheduleTimer != null)
            {
                RuleManager.Clear();
                HourManager.Clear();
                SnapshotManager.Clear();
                BcLink.ScheduleTimer.Dispose();
            }
            BcLink.ScheduleTimer = null;
            BcLink.ClientConfiguration = null;
            BcLink.ServerConfiguration = null;
        }

        /// <summary>Starts the schedule timer as the connection does and waits for the server time.</summary>
        private static void StartScheduleTimer()
        {
            BcLink.ScheduleTimer = new ScheduleTimer(Service.SpcAsync.GetInstance(), null);
            BcLink.ScheduleTimer.Start();
            Assert.True(AddIn.WaitFor(() => BcLink.ServerTime != TimeSpan.MinValue), "no server time");
        }

        /// <summary>Loads a BcLink configuration file with these entries, as Initialize would.</summary>
        private static void Configure(string entries)
        {
            if (BcLink.ScheduleTimer == null) StartScheduleTimer();
            string path = Path.Combine(AddIn.DataFolder, "bclink.xml");
            File.WriteAllText(path, "<Configuration>" + entries + "</Configuration>");
            BcLink.ClientConfiguration = new BcLinkClientConfiguration(path);
            BcLink.ClientConfiguration.Load();
            BcLink.ServerConfiguration = new BcLinkServerConfiguration();
        }

        private static string Time(int minutesFromServerTime)
        {
            return DateTime.Today.Add(BcLink.ServerTime).AddMinutes(minutesFromServerTime).ToString("HH:mm");
        }

        [Theory]
        [InlineData("=BCMONITOR(\"PETR4\";\"ULT\";10)", "Desconectado.")]
        [InlineData("=BCMONITOR(\"PETR4\";D1:D2;10)", ":514 Erro de sintaxe")]
        [InlineData("=BCMONITOR(\"\";\"ULT\";10)", ":514 Erro de sintaxe")]
        public void BcMonitorSubscribesOnlyValidArguments(string formula, string expected)
        {
            // A valid call subscribes; its send answers that the link is not connected.
            AddIn.Enter("D1", "ULT");
            AddIn.Enter("D2", "MAX");
            AddIn.Enter("Z1", formula);
            Assert.Equal(expected, AddIn.WaitForText("Z1", expected));
        }

        [Fact]
        public void ServerConfigurationIsTakenFromTheServersReply()
        {
            // The quote data's config/server.xml answers UpdateFrequency 1000 and the fields ULT,MIN,MAX,ABE,VOL.
            var configuration = new BcLinkServerConfiguration();
            bool loaded = false;
            configuration.ConfigurationLoaded = () => loaded = true;
            configuration.Load();
            Assert.True(AddIn.WaitFor(() => loaded));
            Assert.Equal(1000, configuration.UpdateFrequency);
            Assert.Contains("ULT", configuration.AvalaibleFields);
        }

        [Fact]
        public void SendWaitsUpdateFrequencyMillisecondsAndKeepsToTheHours()
        {
            var replies = new List<string>();
            var business = new ContributorBusiness("PETR4", new object[] { "ULT" }, replies.Add);
            var values = new object[] { 10 };
            business.SendAsync(values);
            // Connected before the timer runs: Connect then records the server time under a hidden text (BcLink.cs:903).
            BcLink.Connect();
            StartScheduleTimer();
            Configure("<Hour Type=\"Symbol\" Name=\"PETR4\" StartTime=\"" + Time(60) + "\" EndTime=\"" + Time(120) + "\"/>");
            TimeSpan start, end;
            Assert.True(HourManager.TryGetHour("PETR4", out start, out end));
            string outOfHours = string.Format(ExceptionStrings.HourValidationError1, start, end);

            business.SendAsync(values);
            business.SendAsync(values);
            Thread.Sleep(BcLink.ServerConfiguration.UpdateFrequency + 100);
            business.SendAsync(values);
            Assert.Equal(new[] { "Desconectado.", outOfHours, outOfHours }, replies);
        }

        [Theory]
        [InlineData(-60, 60, false)]
        [InlineData(60, 120, true)]
        [InlineData(-60, -120, false)]
        [InlineData(60, -60, true)]
        public void HoursBoundTheSendAtServerTime(int startMinutes, int endMinutes, bool outOfHours)
        {
            StartScheduleTimer();
            Configure("<Hour Type=\"Application\" StartTime=\"" + Time(startMinutes) + "\" EndTime=\"" + Time(endMinutes) + "\"/>");
            TimeSpan start, end;
            Assert.True(HourManager.TryGetHour("PETR4", out start, out end));
            Assert.Equal(outOfHours, HourManager.IsOutScheduleTime(start, end));
            // The window's opening and closing (end plus a minute) are scheduled, and both go on Clear.
            Assert.Equal(2, Schedules());
            HourManager.Clear();
            Assert.Equal(0, Schedules());
        }

        private static int Schedules()
        {
            // What is scheduled in BcLink's schedule timer (the quote client's stand-in keeps it in this list).
            var field = typeof(ScheduleTimer).GetField("_schedules", BindingFlags.NonPublic | BindingFlags.Instance);
            return ((ICollection)field.GetValue(BcLink.ScheduleTimer)).Count;
        }

        [Theory]
        [InlineData("PETR*", "ULT", true)]
        [InlineData("=VALE3,PETR4", "ULT", true)]
        [InlineData("VALE3", "ULT", false)]
        [InlineData("PETR4", "MAX", false)]
        public void RulesApplyToTheirSymbolsAndField(string symbols, string field, bool applies)
        {
            // Which rule checks a value; the check itself parses the value with DataParser, whose separators are
            // hidden strings (DataParser.cs:57), so it stops there from the start.
            Configure("<Rule Symbol=\"" + symbols + "\" Field=\"" + field + "\" ValueType=\"Value\" InitialComparer=\"Greater\" InitialValue=\"100\"/>");
            Assert.Equal(applies, !RuleManager.GetRule("PETR4", "ULT").IsEmpty);
        }

        [Fact]
        public void SnapshotsComeFromTheConfigurationAndKeepTheirForceUpdate()
        {
            Configure("<SnapshotList ForceUpdate=\"true\"><Snapshot Type=\"Symbol\" Name=\"PETR4\" Minutes=\"5\"/>" +
                      "<Snapshot Type=\"Application\" Minutes=\"15\"/></SnapshotList>");
            Assert.Equal(5, SnapshotManager.GetMinutes("PETR4"));
            Assert.Equal(15, SnapshotManager.GetMinutes("VALE3"));
            Assert.True(SnapshotManager.HasSnapshot("PETR4"));

            // The list as the configuration's serializer writes it reads back (Save gives the serializer a hidden
            // namespace, so it is asked here without one).
            string path = BcLink.ClientConfiguration.FilePath;
            using (var writer = File.CreateText(path))
                new XmlSerializer(typeof(BcLinkClientConfiguration)).Serialize(writer, BcLink.ClientConfiguration);
            var reloaded = new BcLinkClientConfiguration(path);
            reloaded.Load();
            Assert.True(reloaded.Snapshots.ForceUpdate);
            Assert.Equal(2, reloaded.Snapshots.Count);
        }

        [Fact]
        public void SnapshotDialogStaysOpenWhenItsSaveFails()
        {
            // Save fails here (the serializer's namespace is a hidden string, ConfigurationSection.cs:100); the user shuts
            // the error box, and the dialog stays open with the edits.
            Configure("");
            var dialog = new SnapshotDialog();
            var user = new System.Windows.Forms.Timer { Interval = 200 };
            user.Tick += (s, e) => { foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray()) box.Close(); };
            try
            {
                dialog.Show();
                user.Start();
                ((Button)typeof(SnapshotDialog).GetField("btnOk", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).PerformClick();
                Assert.False(dialog.IsDisposed);
            }
            finally
            {
                user.Dispose();
                dialog.Dispose();
            }
        }
    }
}
