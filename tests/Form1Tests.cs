/*
 * Drives the world server's main form through its buttons, then checks both the form's state and
 * the HTTP requests it sent to a fake management server. Each test instance gets a fresh temp
 * directory, a fresh RecordingServer and a form created on the one shared UI thread. Dispose stops
 * the server, closes the form and removes the fake server and the directory. The fields
 * worldServerID and zones decide what the fake server answers, and tests change them between
 * clicks to steer the next reply. Zone launches are seen through a shell script given as the
 * dedicated server; it logs its arguments and then stays alive.
 */
using RPGWorldServer;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace RPGWorldServer.Tests
{
    /// <summary>
    /// Shows a new Form1 for each test on a UI thread that runs Application.Run, against a
    /// recording HTTP listener at App.config's APIPath, and clicks its buttons.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// These are read from the running configuration file, and the tests compare the form's
        /// boxes and outgoing requests against these same values.
        /// </summary>
        static readonly string APIKey = ConfigurationManager.AppSettings["APIKey"];
        static readonly string APIPath = ConfigurationManager.AppSettings["APIPath"];
        static readonly string ListenOn = ConfigurationManager.AppSettings["ListenOn"];

        /// <summary>
        /// HttpListener prefixes must end in a slash. Field initializers run before the constructor
        /// body, so this listener is already bound to APIPath when the form is created.
        /// </summary>
        readonly RecordingServer server = new RecordingServer(APIPath + "/");
        /// <summary>
        /// A unique folder per test instance holds the fake server script, its log and the fake
        /// browser output. Dispose deletes it recursively.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        readonly Form1 form;
        /// <summary>
        /// Sent back for StartWorldServer. A test sets it before clicking Start, for example to 0
        /// for the rejected path.
        /// </summary>
        int worldServerID = 7;
        /// <summary>
        /// The reply for every other path. It starts as success false with no rows until a test
        /// supplies rows.
        /// </summary>
        string zones = "{\"success\": false}";

        /// <summary>
        /// One UI thread for all the tests: under Mono, a form on a second thread that runs
        /// Application.Run gets no Invoke from other threads.
        /// </summary>
        static readonly Control UIThread = StartUIThread();

        static Control StartUIThread()
        {
            Control control = null;
            ManualResetEvent started = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                control = new Control();
                // Forces the handle to exist now, owned by this thread. Because of that, later
                // Invoke calls on UIThread run their delegates here.
                control.CreateControl();
                // Signalled before Application.Run, because Run blocks for the life of the thread.
                started.Set();
                Application.Run();
            });
            // A background thread, so the endless message loop does not keep the test process
            // alive.
            thread.IsBackground = true;
            // Windows Forms expects an STA thread, as the STAThread attribute on Main gives the
            // real program.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Returning before the handle exists would make the first Invoke fail.
            started.WaitOne();
            return control;
        }

        public Form1Tests()
        {
            Directory.CreateDirectory(dir);
            // The lambda reads worldServerID and zones when a request arrives, not when it is
            // built, so changing either field affects the very next request.
            server.Answer = path => path.EndsWith("/StartWorldServer") ? "{\"WorldServerID\": " + worldServerID + "}" : zones;
            // The form is created and shown on the shared UI thread, so it belongs to that
            // thread's message loop; every later call reaches it through form.Invoke.
            form = (Form1)UIThread.Invoke(new Func<Form1>(() =>
            {
                Form1 created = new Form1();
                created.Show();
                return created;
            }));
        }

        public void Dispose()
        {
            // Stop is clicked before Close, even in tests that never started the server, so zone
            // processes launched by the test are ended rather than left sleeping.
            Click("btnStopServer");
            form.Invoke(new MethodInvoker(form.Close));
            // This frees APIPath for the next test instance. Tests that already disposed the
            // server are fine, because RecordingServer.Dispose only closes a listener that is
            // still listening.
            server.Dispose();
            Directory.Delete(dir, true);
        }

        T OnUI<T>(Func<T> get)
        {
            // Reads of form state run on the thread that owns the form; Invoke returns the result
            // boxed, and it is cast back to T.
            return (T)form.Invoke(get);
        }

        void Click(string button)
        {
            // Invoke waits for the click handler to return, so anything the handler does
            // synchronously is finished before the test's next line runs.
            form.Invoke(new MethodInvoker(((Button)form.Controls[button]).PerformClick));
        }

        string Text(string control)
        {
            return OnUI(() => form.Controls[control].Text);
        }

        static void WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times at 100 ms, about ten seconds in all.
            for (int tries = 0; tries < 100 && !condition(); tries++)
            {
                Thread.Sleep(100);
            }
            // Checked once more, so a condition that never came true fails the test instead of
            // returning quietly.
            Assert.True(condition());
        }

        /// <summary>
        /// Points the dedicated server at a script that logs its arguments, each in brackets, and
        /// then sleeps; starts the server, launches the zones of rows and returns their processes.
        /// </summary>
        Dictionary<int, Process> StartAndLaunch(string rows, int launched)
        {
            string script = Path.Combine(dir, "server.sh");
            // $0 is the script's own path, so the log lands beside it as server.sh.log, one line
            // per launch. The exec replaces the shell with sleep 600, so the same process stays
            // alive for ten minutes.
            File.WriteAllText(script, "printf '[%s]' \"$@\" >> \"$0.log\"; echo >> \"$0.log\"; exec sleep 600\n");
            form.Invoke(new MethodInvoker(() =>
            {
                // /bin/sh reads the script, so it needs no execute bit. The format fills {0} with
                // the map name and {1} with the port, as the launch test's log lines show, e.g.
                // [Dark Forest][-port=7001].
                form.Controls["txtPathToDedicatedServer"].Text = "/bin/sh";
                form.Controls["txtServerArguments"].Text = script + " {0} -port={1}";
            }));
            Click("btnStartServer");
            zones = "{\"success\": true, \"rows\": [" + rows + "]}";
            Click("btnLookForZonesToLaunch");
            // Waits until exactly launched processes are recorded; the count is read on the UI
            // thread at every try.
            WaitFor(() => OnUI(() => form.ProcessList.Count) == launched);
            // The dictionary is copied on the UI thread, so the caller can read the processes
            // without touching the form's own collection.
            return OnUI(() => new Dictionary<int, Process>(form.ProcessList));
        }

        [Fact]
        public void StartFillsTheBoxesFromAppConfig()
        {
            Assert.Equal(ConfigurationManager.AppSettings["PathToDedicatedServer"], Text("txtPathToDedicatedServer"));
            Assert.Equal(ConfigurationManager.AppSettings["ServerArguments"], Text("txtServerArguments"));
            Assert.Equal(APIKey, Text("txtCustomerGUID"));
            Assert.Equal(ListenOn, Text("txtListenOn"));
            // URLOfWebAPIServer is APIPath with /RPGServer appended.
            Assert.Equal(APIPath + "/RPGServer", form.URLOfWebAPIServer);
        }

        [Fact]
        public void StartServerKeepsTheWorldServerIDAndServesItAtListenOn()
        {
            Click("btnStartServer");

            // Got compares the whole path and form body exactly, so this also checks that the key
            // is the only field sent.
            Assert.True(server.Got("/RPGServer/StartWorldServer CustomerGUID=" + APIKey));
            Assert.Equal(7, form.WorldServerID);
            // A WCF client on BasicHttpBinding at ListenOn, using the contract that
            // RPGWorldServerService implements. Calls throw CommunicationException until the host
            // is open, so the wait counts that as not yet ready.
            IRPGWorldServerService service = new ChannelFactory<IRPGWorldServerService>(new BasicHttpBinding(), ListenOn).CreateChannel();
            WaitFor(() =>
            {
                try { return service.TestConnection() == 7; }
                catch (CommunicationException) { return false; }
            });
        }

        [Fact]
        public void StartServerWithNoManagementServerSaysItCannotConnect()
        {
            // With the fake server closed before the click, nothing answers at APIPath and
            // StartWorldServer fails.
            server.Dispose();

            Click("btnStartServer");

            Assert.Contains("Cannot connect to the Login/Management server", Text("textLogMessages"));
            Assert.Null(form.host);
        }

        [Fact]
        public void StartServerWithListenOnInUseDoesNotSayItIsListening()
        {
            // A second listener holds ListenOn during the click so the form cannot bind there; it
            // is released when the using block ends.
            using (new RecordingServer(ListenOn + "/"))
            {
                Click("btnStartServer");
            }

            Assert.DoesNotContain("Listening on", Text("textLogMessages"));
            Assert.False(OnUI(() => form.Controls["btnStopServer"].Enabled));
        }

        [Fact]
        public void StartServerWithWorldServerIDZeroOpensNoHost()
        {
            // This can be set after construction because Answer reads the field at request time.
            worldServerID = 0;

            Click("btnStartServer");

            Assert.Contains("WorldServerID is less than 1", Text("textLogMessages"));
            Assert.Null(form.host);
            Assert.True(OnUI(() => form.Controls["btnStartServer"].Enabled));
        }

        [Fact]
        public void LookForZonesLaunchesTheStatus1ZonesEachWithItsMapNameAsOneArgument()
        {
            // Row 2's name holds a space and escaped quotes, and row 3 has status 2, so only rows
            // 1 and 2 are expected to start.
            string rows =
                "{\"MapInstanceID\": 1, \"MapName\": \"Dark Forest\", \"Port\": 7001, \"Status\": 1}," +
                "{\"MapInstanceID\": 2, \"MapName\": \"Old \\\"Keep\\\"\", \"Port\": 7002, \"Status\": 1}," +
                "{\"MapInstanceID\": 3, \"MapName\": \"Town\", \"Port\": 7003, \"Status\": 2}";
            Dictionary<int, Process> processes = StartAndLaunch(rows, 2);

            Assert.Equal(new[] { 1, 2 }, processes.Keys.OrderBy(id => id));
            // The trailing space is the empty body that RecordingServer records after each path.
            WaitFor(() => server.Got("/RPGServer/SetMapInstanceReady/1 ") && server.Got("/RPGServer/SetMapInstanceReady/2 "));
            string log = Path.Combine(dir, "server.sh.log");
            WaitFor(() => File.Exists(log) && File.ReadAllLines(log).Length == 2);
            // Both sides are sorted because the two zones may start in either order. Each bracket
            // pair is one argument, so the map names arriving whole, with their quotes intact, is
            // what this proves.
            Assert.Equal(new[] { "[Old \"Keep\"][-port=7002]", "[Dark Forest][-port=7001]" }.OrderBy(line => line), File.ReadAllLines(log).OrderBy(line => line));

            // Looked for again before the server has marked them ready: only the new zone starts.
            zones = "{\"success\": true, \"rows\": [" + rows + ", {\"MapInstanceID\": 4, \"MapName\": \"Cave\", \"Port\": 7004, \"Status\": 1}]}";
            Click("btnLookForZonesToLaunch");

            // Zones 1 and 2 are still listed with status 1 here, so a repeat launch of them would
            // also add lines to the log.
            WaitFor(() => File.ReadAllLines(log).Length == 3);
            Assert.Equal(new[] { 1, 2, 4 }, OnUI(() => form.ProcessList.Keys.OrderBy(id => id).ToArray()));
        }

        [Fact]
        public void HealthMonitoringShutsDownTheZoneNotUpdatedForAMinute()
        {
            Dictionary<int, Process> processes = StartAndLaunch(
                "{\"MapInstanceID\": 1, \"MapName\": \"Forest\", \"Port\": 7001, \"Status\": 1}," +
                "{\"MapInstanceID\": 2, \"MapName\": \"Town\", \"Port\": 7002, \"Status\": 1}", 2);
            // Both rows now report status 2. The test expects one minute since the last update to
            // trigger a shutdown and zero minutes not to; the fixed date is only there so the
            // field is present.
            zones = "{\"success\": true, \"rows\": [" +
                "{\"MapInstanceID\": 1, \"MapName\": \"Forest\", \"Port\": 7001, \"Status\": 2, \"LastUpdateFromServer\": \"2026-01-01T00:00:00\", \"MinutesSinceLastUpdate\": 1}," +
                "{\"MapInstanceID\": 2, \"MapName\": \"Town\", \"Port\": 7002, \"Status\": 2, \"LastUpdateFromServer\": \"2026-01-01T00:00:00\", \"MinutesSinceLastUpdate\": 0}]}";

            RunHealthMonitoring();

            // WaitForExit returns false if the sleep process is still running after five seconds.
            Assert.True(processes[1].WaitForExit(5000));
            Assert.False(processes[2].HasExited);
            Assert.Equal(new[] { 2 }, OnUI(() => form.ProcessList.Keys.ToArray()));
            // The body lists CustomerGUID before MapInstanceID, and Got matches that order
            // exactly.
            Assert.True(server.Got("/RPGServer/SetMapInstanceShutdown CustomerGUID=" + APIKey + "&MapInstanceID=1"));
            Assert.False(server.Got("/RPGServer/SetMapInstanceShutdown CustomerGUID=" + APIKey + "&MapInstanceID=2"));
        }

        [Fact]
        public void HealthMonitoringCompletesOnAReplyWithNoRowsOrWithAnErrorStatus()
        {
            Click("btnStartServer");
            // A reply with success but no rows, then a 500 with an HTML body. The test passes only
            // if each check still logs its completion line.
            zones = "{\"success\": true}";
            RunHealthMonitoring();

            server.StatusCode = 500;
            zones = "<html>Server Error</html>";
            RunHealthMonitoring();
        }

        /// <summary>Runs one health check as the timer does, and waits for it to complete.</summary>
        void RunHealthMonitoring()
        {
            // Clearing first ensures that the completion line the wait finds comes from this run,
            // not an earlier one.
            form.Invoke(new MethodInvoker(form.ClearLogMessages));
            // The handler is private, so it is found by reflection and called with a null sender
            // and null arguments. It runs on the test thread, not through Invoke.
            typeof(Form1).GetMethod("OnHealthMonitoringEvent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null });
            WaitFor(() => Text("textLogMessages").Contains("Server Health Monitoring Complete"));
        }

        [Fact]
        public void StopServerKillsTheZonesAndReportsTheShutdown()
        {
            // Index 1 is the process for map instance 1.
            Process process = StartAndLaunch("{\"MapInstanceID\": 1, \"MapName\": \"Forest\", \"Port\": 7001, \"Status\": 1}", 1)[1];

            Click("btnStopServer");

            Assert.True(process.WaitForExit(5000));
            Assert.Empty(OnUI(() => form.ProcessList));
            // The GUID box is expected to be editable again once the server is stopped.
            Assert.False(OnUI(() => ((TextBox)form.Controls["txtCustomerGUID"]).ReadOnly));
            // Here the world server ID 7 travels in the path and the key in the body. The request
            // may arrive after the click returns, so the test waits for it.
            WaitFor(() => server.Got("/RPGServer/ShutdownWorldServer/7 CustomerGUID=" + APIKey));
        }

        [Fact]
        public void TestConnectionWithNoManagementServerLogsAndEnablesTheButtonAgain()
        {
            Click("btnStartServer");
            // Disposed only after Start succeeded, so only the test connection request meets the
            // closed port.
            server.Dispose();

            Click("btnTestConnection");

            // Both are polled together because the failure log and the re-enabled button may come
            // after the click returns.
            WaitFor(() => Text("textLogMessages").Contains("unable to connect") && OnUI(() => form.Controls["btnTestConnection"].Enabled));
        }

        [Fact]
        public void LaunchManagementConsoleOpensTheLoginPageInTheBrowser()
        {
            string browser = Path.Combine(dir, "browser.sh");
            File.WriteAllText(browser, "#!/bin/sh\necho \"$1\" > \"$0.url\"\n");
            // Unlike server.sh, this script is run directly, so it needs the execute bit.
            Process.Start("chmod", "+x " + browser).WaitForExit();
            // The test relies on the console launch honouring the BROWSER variable, which is set
            // for this whole process.
            Environment.SetEnvironmentVariable("BROWSER", browser);

            Click("btnLaunchManagementConsole");

            // echo adds a newline, so the file holds the login URL followed by one line end.
            WaitFor(() => File.Exists(browser + ".url") && File.ReadAllText(browser + ".url") == APIPath + "/Home/Login\n");
            // The form must stay registered under the name Form1, since RPGWorldServerService
            // looks it up there to answer TestConnection.
            Assert.Same(form, Application.OpenForms["Form1"]);
        }

        [Fact]
        public void ClearLogEmptiesTheLog()
        {
            // The log is filled through AddTextLogMessage on the UI thread so there is something
            // to clear.
            form.Invoke(new MethodInvoker(() => form.AddTextLogMessage("Something")));

            Click("btnClearLog");

            Assert.Equal("", Text("textLogMessages"));
        }
    }
}
