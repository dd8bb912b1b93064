/*
 * Acts as a control panel for a world server. It registers with a management web API, hosts a WCF
 * service at the ListenOn address, starts dedicated server processes for the zone instances the
 * API reports, and can poll on a timer to kill stale or empty ones. The Start click copies the
 * text boxes into fields, obtains WorldServerID from StartWorldServer and opens the ServiceHost;
 * every later API call relies on WorldServerID and CustomerGUID set there. ProcessList, keyed by
 * MapInstanceID, is shared by zone launching, health monitoring and Stop, and each of them changes
 * it on the UI thread. Stop closes the host, kills the tracked processes and reports the shutdown.
 */
using RestSharp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Diagnostics;
using System.Timers;

namespace RPGWorldServer
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Created in the Start handler. The Stop button is enabled only after Open has succeeded,
        /// so Close in the Stop handler always finds a host.
        /// </summary>
        public ServiceHost host;

        /// <summary>
        /// Maps MapInstanceID to the dedicated server process this form started for it. Zone
        /// launching adds entries, health monitoring removes entries it kills, and Stop kills and
        /// clears all of them. Zone launching checks the key so that one instance is never started
        /// twice.
        /// </summary>
        public Dictionary<int, Process> ProcessList;

        /// <summary>
        /// Copied from the text boxes only when Start is clicked, so text edited before that has no
        /// effect until then. ServerArguments is a composite format string: {0} receives the quoted
        /// map name and {1} the port.
        /// </summary>
        public string PathToDedicatedServer;
        public string ServerArguments;
        /// <summary>
        /// Sent as the CustomerGUID form parameter on most API calls; the text box for it is
        /// labelled API Key.
        /// </summary>
        public string CustomerGUID;
        public string ListenOn;
        public string APIPath;
        /// <summary>
        /// Stays 0 until StartWorldServer returns an id of 1 or more. It is inserted into the
        /// GetZoneInstancesForWorldServer and ShutdownWorldServer URLs.
        /// </summary>
        public int WorldServerID;
        /// <summary>
        /// Exists only if the health box was checked at Start; it raises Elapsed every 30000 ms on
        /// a thread-pool thread.
        /// </summary>
        public System.Timers.Timer HealthMonitoringTimer;
        /// <summary>
        /// Base URL for every REST call, built once in the constructor as APIPath followed by
        /// "/RPGServer".
        /// </summary>
        public string URLOfWebAPIServer;


        /// <summary>
        /// Fills the text boxes from app settings. APIPath and URLOfWebAPIServer are fixed here, so
        /// a changed APIPath setting needs a restart.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            ProcessList = new Dictionary<int, Process>();

            txtPathToDedicatedServer.Text = ConfigurationManager.AppSettings["PathToDedicatedServer"];
            txtServerArguments.Text = ConfigurationManager.AppSettings["ServerArguments"];
            txtCustomerGUID.Text = ConfigurationManager.AppSettings["APIKey"];
            txtListenOn.Text = ConfigurationManager.AppSettings["ListenOn"];
            APIPath = ConfigurationManager.AppSettings["APIPath"];
            URLOfWebAPIServer = APIPath + "/RPGServer";
        }

        public void SetTestConnectionButtonEnabled()
        {
            btnTestConnection.Enabled = true;
        }

        /// <summary>
        /// Puts the timestamped line in front of the existing text, so the newest message is always
        /// at the top of the box.
        /// </summary>
        public void AddTextLogMessage(string MessageToAdd)
        {
            textLogMessages.Text = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - " + MessageToAdd + Environment.NewLine + textLogMessages.Text;
        }

        public void ClearLogMessages()
        {
            textLogMessages.Text = "";
        }


        /// <summary>
        /// Runs on a timer thread, so each log call and each ProcessList change goes through Invoke
        /// on the open form. It lists this server's zone instances and handles only those with
        /// Status 2. It kills the local process and posts SetMapInstanceShutdown when the zone has
        /// been empty for at least MinutesToShutdownAfterEmpty, or when its last update is a minute
        /// old or more.
        /// </summary>
        private async void OnHealthMonitoringEvent(Object source, ElapsedEventArgs e)
        {

            // Finds the form through Application.OpenForms by its Name "Form1", which
            // InitializeComponent sets.
            Form1 myForm = (Form1)Application.OpenForms["Form1"];

            myForm.Invoke(new MethodInvoker(delegate
            {
                AddTextLogMessage("Running Server Health Monitoring...");
            }));

            RestClient client = new RestClient(URLOfWebAPIServer);
            var request = new RestRequest("GetZoneInstancesForWorldServer/{id}", Method.POST);
            request.AddUrlSegment("id", WorldServerID.ToString()); // replaces matching token in request.Resource

            request.AddParameter("CustomerGUID", CustomerGUID);

            var cancellationTokenSource = new System.Threading.CancellationTokenSource();
            var response = await client.ExecuteTaskAsync(request, cancellationTokenSource.Token);

            if (response != null && response.IsSuccessful)
            {
                ZoneInstances result = JsonConvert.DeserializeObject<ZoneInstances>(response.Content);

                // A response reporting failure, or one with no rows, logs completion and ends this
                // tick early.
                if (result.success == false || result.rows == null)
                {
                    myForm.Invoke(new MethodInvoker(delegate
                    {
                        AddTextLogMessage("Server Health Monitoring Complete");
                    }));
                    return;
                }


                foreach (ZoneInstance zoneInstance in result.rows)
                {
                    // Status 1 instances are left to the launch button; only Status 2 ones are
                    // checked here.
                    if (zoneInstance.Status == 2)
                    {

                        //If the server has grown empty, but the server has been empty long enough, then shut it down
                        if (zoneInstance.LastServerEmptyDate.HasValue && zoneInstance.MinutesServerHasBeenEmpty >= zoneInstance.MinutesToShutdownAfterEmpty)
                        {
                            // Kill and Remove run on the UI thread, the same thread that adds
                            // processes during launch. If Kill throws, the empty catch also skips
                            // Remove, and the entry stays in ProcessList.
                            myForm.Invoke(new MethodInvoker(delegate
                            {
                                if (ProcessList.ContainsKey(zoneInstance.MapInstanceID))
                                {
                                    try
                                    {
                                        Process process = ProcessList[zoneInstance.MapInstanceID];
                                        AddTextLogMessage(string.Format("Shutdown Not Responding Server: {0}:{1}:{2}", process.ProcessName, zoneInstance.MapName, zoneInstance.Port));
                                        process.Kill();
                                        ProcessList.Remove(zoneInstance.MapInstanceID);
                                    } catch { }
                                }
                            }));

                            // The shutdown report is posted whether or not a local process was
                            // found. ExecuteAsPost blocks this timer thread until the call
                            // returns, and its result is not read.
                            RestRequest request2 = new RestRequest("SetMapInstanceShutdown", Method.POST);
                            request2.AddParameter("CustomerGUID", CustomerGUID);
                            request2.AddParameter("MapInstanceID", zoneInstance.MapInstanceID);
                            client.ExecuteAsPost(request2, "POST");
                        }

                        //If the server hasn't gotten a ping in the last minute, then shut it down and get a new one
                        if (zoneInstance.LastUpdateFromServer.HasValue && zoneInstance.MinutesSinceLastUpdate >= 1)
                        {
                            // Both checks can hold for one instance. For example, a zone empty
                            // past its limit and silent for 3 minutes is killed by the first
                            // block; here ContainsKey is false, yet SetMapInstanceShutdown is
                            // posted a second time.
                            myForm.Invoke(new MethodInvoker(delegate
                            {
                                if (ProcessList.ContainsKey(zoneInstance.MapInstanceID))
                                {
                                    try
                                    {
                                        Process process = ProcessList[zoneInstance.MapInstanceID];
                                        AddTextLogMessage(string.Format("Shutdown Not Responding Server: {0}:{1}:{2}", process.ProcessName, zoneInstance.MapName, zoneInstance.Port));
                                        process.Kill();
                                        ProcessList.Remove(zoneInstance.MapInstanceID);
                                    }
                                    catch { }
                                }
                            }));

                            RestRequest request2 = new RestRequest("SetMapInstanceShutdown", Method.POST);
                            request2.AddParameter("CustomerGUID", CustomerGUID);
                            request2.AddParameter("MapInstanceID", zoneInstance.MapInstanceID);
                            client.ExecuteAsPost(request2, "POST");
                        }
                    }
                }
            }
            myForm.Invoke(new MethodInvoker(delegate
            {
                AddTextLogMessage("Server Health Monitoring Complete");
            }));
        }

        /// <summary>
        /// The steps run in order: lock the inputs, start the optional timer, register through
        /// StartWorldServer, then open the WCF host. The early returns below do not undo the
        /// earlier steps.
        /// </summary>
        private void btnStartServer_Click(object sender, EventArgs e)
        {
            PathToDedicatedServer = txtPathToDedicatedServer.Text;
            txtPathToDedicatedServer.ReadOnly = true;
            ServerArguments = txtServerArguments.Text;
            txtServerArguments.ReadOnly = true;
            CustomerGUID = txtCustomerGUID.Text;
            txtCustomerGUID.ReadOnly = true;

            ListenOn = txtListenOn.Text;
            txtListenOn.ReadOnly = true;

            if (chkHealthMonitor.Checked)
            {
                HealthMonitoringTimer = new System.Timers.Timer(30000);
                HealthMonitoringTimer.Elapsed += OnHealthMonitoringEvent;
                HealthMonitoringTimer.Enabled = true;
            }

            ClearLogMessages();

            //First we need to let the RPG Server know that the server has been started!
            RestClient client = new RestClient(URLOfWebAPIServer);
            RestRequest request;

            try
            {
                request = new RestRequest("StartWorldServer", Method.POST);
                request.AddParameter("CustomerGUID", CustomerGUID);

                // This call is synchronous and runs on the UI thread, so the form does not respond
                // until the API answers.
                IRestResponse response = client.ExecuteAsPost(request, "POST");

                // Completed only means that some HTTP response arrived. An error status code with
                // a body still goes on to deserialization.
                if (response == null || response.ResponseStatus != ResponseStatus.Completed)
                {
                    AddTextLogMessage("Error starting server!  Cannot connect to the Login/Management server.  Check your configuration!");
                    return;
                }

                StartServerResponse result = JsonConvert.DeserializeObject<StartServerResponse>(response.Content);

                // An id below 1 is rejected. For example, a body without WorldServerID
                // deserializes to 0 and stops here.
                if (result == null || result.WorldServerID < 1)
                {
                    AddTextLogMessage("Error starting server!  Connection to the Login/Management server successful, but WorldServerID is less than 1.  Check your configuration!");
                    return;
                }

                //The Server was successfully started
                WorldServerID = result.WorldServerID;
            }
            catch
            {
                // Any exception from the request or from JSON parsing ends up here.
                AddTextLogMessage("Unknown error starting server!  Make sure you ran this program as administrator!");
                return;
            }

            // ListenOn must be an absolute URI, because the Uri constructor throws on a relative
            // one. This line is outside both try blocks.
            Uri baseAddress = new Uri(ListenOn);

            host = new ServiceHost(typeof(RPGWorldServerService), baseAddress);

            ServiceMetadataBehavior smd = new ServiceMetadataBehavior();
            // Lets clients fetch the service metadata with an HTTP GET on the base address.
            smd.HttpGetEnabled = true;
            // Mono's WCF has no MetadataExporter.PolicyVersion, so there the default policy stays.
            try { SetPolicyVersion(smd); } catch (MissingMethodException) { }
            host.Description.Behaviors.Add(smd);

            //This makes the program create a background thread to host the server - Once this is done, you're off to the races, and the server is live and ready to accept connections
            try
            {
                // Waiting for Open lets a port in use or a missing right stop the start here.
                System.Threading.Tasks.Task.Run(() => {
                    // Wait rethrows a failure of Open as an AggregateException, which the catch
                    // below turns into the log message.
                    host.Open();
                }).Wait();
            }
            catch
            {
                AddTextLogMessage("Unknown error starting server!  Make sure you ran this program as administrator!");
                return;
            }

            // The buttons are switched only after Open has succeeded; that is what makes Stop
            // usable.
            btnStartServer.Enabled = false;
            btnStopServer.Enabled = true;
            btnTestConnection.Enabled = true;

            AddTextLogMessage("Listening on: " + ListenOn);
        }

        /// <summary>
        /// Kept in its own method so that, on a runtime that lacks PolicyVersion, the
        /// MissingMethodException is raised when this method is compiled at the call site and can
        /// be caught by the caller's try.
        /// </summary>
        private static void SetPolicyVersion(ServiceMetadataBehavior smd)
        {
            smd.MetadataExporter.PolicyVersion = PolicyVersion.Policy15;
        }

        /// <summary>
        /// Unlocks the inputs, closes the host, turns the timer off, kills every tracked process,
        /// then posts ShutdownWorldServer with the id from the last successful Start.
        /// </summary>
        private void btnStopServer_Click(object sender, EventArgs e)
        {
            AddTextLogMessage("Stopping Server");

            //Unlock the textboxes
            txtPathToDedicatedServer.ReadOnly = false;
            txtServerArguments.ReadOnly = false;
            txtCustomerGUID.ReadOnly = false;
            txtListenOn.ReadOnly = false;

            host.Close();

            btnStartServer.Enabled = true;
            btnStopServer.Enabled = false;
            btnTestConnection.Enabled = false;

            if (HealthMonitoringTimer != null)
            {
                // Turning the timer off stops further Elapsed events. A tick that is already
                // running still finishes.
                HealthMonitoringTimer.Enabled = false;
            }

            //Clean up the Zone Instance List so we can reuse when we start up again!
            foreach (KeyValuePair<int, Process> entry in ProcessList)
            {
                // Each Kill has its own catch, so a process that already exited does not stop the
                // others, and Clear below empties the map either way.
                try
                {
                    AddTextLogMessage("Killing: " + entry.Value.ProcessName);
                    entry.Value.Kill();
                } catch {  }
            }
            ProcessList.Clear();

            RestClient client = new RestClient(URLOfWebAPIServer);
            var request = new RestRequest("ShutdownWorldServer/{id}", Method.POST);
            request.AddUrlSegment("id", WorldServerID.ToString()); // replaces matching token in request.Resource
            request.AddParameter("CustomerGUID", CustomerGUID);

            // This task is not awaited, and its response is never read.
            client.ExecuteTaskAsync(request);

        }

        private void btnTestConnection_Click(object sender, EventArgs e)
        {
            // Stays disabled until the callback below re-enables it or the server is restarted.
            btnTestConnection.Enabled = false;
            //We are going to run a test - so just ping the server and see if we can get back to this PC at all!
            RestClient restClient = new RestClient();
            restClient.BaseUrl = new Uri(URLOfWebAPIServer);
            // After 10000 ms the request ends with a status other than Completed, which takes the
            // failure branch below.
            restClient.Timeout = 10000;
            var request = new RestRequest("TestConnection/{id}", Method.POST);

            // Unlike the other calls, this one puts CustomerGUID in the URL path instead of a form
            // parameter.
            request.AddUrlSegment("id", CustomerGUID); // replaces matching token in request.Resource

            AddTextLogMessage("Test Connection Started...");

            // The callback runs off the UI thread, so its UI work goes through Invoke.
            restClient.ExecuteAsync(request, response =>
            {

                // Only a transport error or a time-out logs and re-enables the button. An answer
                // leaves it disabled until the server is stopped and started again.
                if (response.ResponseStatus != ResponseStatus.Completed)
                {
                    this.Invoke(new MethodInvoker(delegate
                    {
                        AddTextLogMessage("The server was unable to connect to your PC!  Please check your port forwarding rules, your firewall, and your anti-virus software!");
                        SetTestConnectionButtonEnabled();
                    }));
                }

            });
        }

        private void btnLaunchManagementConsole_Click(object sender, EventArgs e)
        {
            // The URL is opened through the shell, which uses the default browser. Mono cannot
            // open a URL so, and there xdg-open does it.
            try
            {
                // Opens the management login page under APIPath.
                System.Diagnostics.Process.Start(APIPath + "/Home/Login");
            }
            catch (System.ComponentModel.Win32Exception)
            {
                System.Diagnostics.Process.Start("xdg-open", APIPath + "/Home/Login");
            }
        }

        private void btnClearLog_Click(object sender, EventArgs e)
        {
            ClearLogMessages();
        }

        /// <summary>
        /// Runs on the UI thread, and the code after the await resumes there, so the Invoke calls
        /// and the process starts happen on that thread. For each row with Status 1 and no entry in
        /// ProcessList, it starts PathToDedicatedServer with the formatted arguments, records the
        /// process, waits for it to go idle, and posts SetMapInstanceReady. Before Start,
        /// WorldServerID is 0 and the path and arguments are unset.
        /// </summary>
        private async void btnLookForZonesToLaunch_Click(object sender, EventArgs e)
        {
            Form1 myForm = (Form1)Application.OpenForms["Form1"];

            myForm.Invoke(new MethodInvoker(delegate
            {
                AddTextLogMessage("Looking for zones to launch...");
            }));


            RestClient client = new RestClient(URLOfWebAPIServer);
            var request = new RestRequest("GetZoneInstancesForWorldServer/{id}", Method.POST);
            request.AddUrlSegment("id", WorldServerID.ToString()); // replaces matching token in request.Resource

            request.AddParameter("CustomerGUID", CustomerGUID);

            var cancellationTokenSource = new System.Threading.CancellationTokenSource();
            var response = await client.ExecuteTaskAsync(request, cancellationTokenSource.Token);

            if (response != null && response.IsSuccessful)
            {
                ZoneInstances result = JsonConvert.DeserializeObject<ZoneInstances>(response.Content);

                // A response reporting failure, or one with no rows, is logged as nothing to
                // launch.
                if (result.success == false || result.rows == null)
                {
                    myForm.Invoke(new MethodInvoker(delegate
                    {
                        AddTextLogMessage("No Zones to Launch!");
                    }));
                    return;
                }

                if (result.rows != null && result.rows.Count() > 0)
                {
                    //We have map instances to look for!
                    int numberOfInstancesToLaunch = result.rows.Count();

                    myForm.Invoke(new MethodInvoker(delegate
                    {
                        AddTextLogMessage(string.Format("Launching {0} Zones...", numberOfInstancesToLaunch));
                    }));



                    foreach (ZoneInstance zoneInstance in result.rows)
                    {
                        // A zone launched by an earlier look stays Status 1 until it is marked ready.
                        if (zoneInstance.Status == 1 && !myForm.ProcessList.ContainsKey(zoneInstance.MapInstanceID))
                        {
                            myForm.Invoke(new MethodInvoker(delegate
                            {
                                AddTextLogMessage(string.Format("Launching Zone: {0} on Port: {1}", zoneInstance.MapName, zoneInstance.Port));
                            }));

                            //We need to spawn a dedicated server and tell it to look up its zone!

                            string completeArgumentList = Encoding.Default.GetString(Encoding.UTF8.GetBytes(String.Format(myForm.ServerArguments, QuoteArgument(zoneInstance.MapName), zoneInstance.Port)));

                            // For example, the format "{0} {1}" with map Dark Forest and port 7777
                            // gives "\"Dark Forest\" 7777". The process gets its own console
                            // window because CreateNoWindow is false.
                            Process process = new Process
                            {
                                StartInfo = new ProcessStartInfo()
                                {
                                    FileName = myForm.PathToDedicatedServer,
                                    Arguments = completeArgumentList,
                                    UseShellExecute = false,
                                    RedirectStandardOutput = false,
                                    CreateNoWindow = false,
                                }
                            };

                            process.Start();
                            // Recorded right after Start, so a later look or health check sees
                            // this instance as running.
                            myForm.ProcessList.Add(zoneInstance.MapInstanceID, process);

                            // Blocks the UI thread until the new process reaches an idle message
                            // loop.
                            process.WaitForInputIdle();

                            // Sent without CustomerGUID. The callback logs the zone as ready
                            // whatever the response was.
                            RestRequest request2 = new RestRequest("SetMapInstanceReady/{id}", Method.POST);
                            request2.AddUrlSegment("id", zoneInstance.MapInstanceID.ToString()); // replaces matching token in request.Resource

                            client.ExecuteAsync(request2, response2 =>
                            {
                                 myForm.Invoke(new MethodInvoker(delegate
                                {
                                    AddTextLogMessage(string.Format("Zone is Ready to Connect: {0} on Port: {1}", zoneInstance.MapName, zoneInstance.Port));
                                }));
                            });
                            
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Quotes one argument so that the standard Windows command-line split yields the original
        /// text. Values without whitespace or quotes, and null or empty ones, are returned
        /// unchanged. A run of n backslashes becomes 2n+1 before a quote, stays n before other
        /// characters, and becomes 2n at the end so the closing quote is not escaped. For example,
        /// a"b gives "a\"b", and x y\ gives "x y\\".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '\r', '"' }) < 0)
            {
                return value;
            }

            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    quoted.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    quoted.Append('\\', backslashes);
                }
                quoted.Append(c);
                backslashes = 0;
            }
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        /// <summary>
        /// Target for the StartWorldServer JSON. Only WorldServerID is read, and it defaults to 0
        /// when the field is missing.
        /// </summary>
        public class StartServerResponse
        {
            public int WorldServerID { get; set; }
        }

    }

}
