// Stand-in for the Login/Management server's web API, which this machine lacks. It answers the
// routes that the world server calls under /RPGServer/ from its own small data, loaded at start
// from ManagementServer.json and kept in memory, and prints each request and what it did.
// APIPath and ListenOn come from the world server's App.config.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace ManagementServer
{
    public class Zone
    {
        public int MapInstanceID { get; set; }
        public string MapName { get; set; }
        public int Port { get; set; }
        public int Status { get; set; } = 1;
        public int MinutesToShutdownAfterEmpty { get; set; }
        public DateTime? LastUpdateFromServer { get; set; }
        public DateTime? LastServerEmptyDate { get; set; }
        public int MinutesSinceLastUpdate { get { return MinutesSince(LastUpdateFromServer); } }
        public int MinutesServerHasBeenEmpty { get { return MinutesSince(LastServerEmptyDate); } }

        static int MinutesSince(DateTime? date)
        {
            return date.HasValue ? (int)(DateTime.Now - date.Value).TotalMinutes : 0;
        }
    }

    public class Data
    {
        public string CustomerGUID { get; set; }
        public int WorldServerID { get; set; }
        public List<Zone> Zones { get; set; }
    }

    static class Program
    {
        static Data data;

        static void Main()
        {
            data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ManagementServer.json")));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(ConfigurationManager.AppSettings["APIPath"].TrimEnd('/') + "/");
            listener.Start();
            Console.WriteLine("Management server stand-in listening on " + ConfigurationManager.AppSettings["APIPath"]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, body);
                string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                string reply = Answer(path[0] + "/" + (path.Length > 1 ? path[1] : ""), path.Length > 2 ? path[2] : "", HttpUtility.ParseQueryString(body));
                Console.WriteLine("  -> " + (reply ?? "404"));
                context.Response.StatusCode = reply == null ? 404 : 200;
                context.Response.ContentType = path[0] == "Home" ? "text/html" : "application/json";
                byte[] bytes = Encoding.UTF8.GetBytes(reply ?? "");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        static string Answer(string route, string id, NameValueCollection form)
        {
            bool knownKey = form["CustomerGUID"] == data.CustomerGUID;
            int number;
            int.TryParse(id, out number);
            switch (route)
            {
                case "RPGServer/StartWorldServer":
                    return JsonConvert.SerializeObject(new { WorldServerID = knownKey ? data.WorldServerID : 0 });
                case "RPGServer/GetZoneInstancesForWorldServer":
                    if (!knownKey)
                        return JsonConvert.SerializeObject(new { success = false });
                    return JsonConvert.SerializeObject(new { success = true, rows = data.Zones.Where(zone => number == data.WorldServerID) });
                case "RPGServer/SetMapInstanceReady":
                    foreach (Zone zone in data.Zones.Where(zone => zone.MapInstanceID == number))
                    {
                        zone.Status = 2;
                        zone.LastUpdateFromServer = zone.LastServerEmptyDate = DateTime.Now;
                    }
                    return JsonConvert.SerializeObject(new { success = true });
                case "RPGServer/SetMapInstanceShutdown":
                    return Shutdown(data.Zones.Where(zone => zone.MapInstanceID.ToString() == form["MapInstanceID"]));
                case "RPGServer/ShutdownWorldServer":
                    return Shutdown(data.Zones.Where(zone => number == data.WorldServerID));
                case "RPGServer/TestConnection":
                    return JsonConvert.SerializeObject(new { success = id == data.CustomerGUID && CallWorldServerBack() });
                case "Home/Login":
                    return "<html><body><h1>Management console login</h1><p>This is the management server stand-in's login page.</p></body></html>";
            }
            return null;
        }

        static string Shutdown(IEnumerable<Zone> zones)
        {
            foreach (Zone zone in zones)
            {
                zone.Status = 1;
                zone.LastUpdateFromServer = zone.LastServerEmptyDate = null;
            }
            return JsonConvert.SerializeObject(new { success = true });
        }

        static bool CallWorldServerBack()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers["Content-Type"] = "text/xml; charset=utf-8";
                    client.Headers["SOAPAction"] = "\"http://tempuri.org/IRPGWorldServerService/TestConnection\"";
                    string answer = client.UploadString(ConfigurationManager.AppSettings["ListenOn"],
                        "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><TestConnection xmlns=\"http://tempuri.org/\"/></s:Body></s:Envelope>");
                    Console.WriteLine("  world server answered: " + answer);
                    return true;
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine("  world server call failed: " + ex.Message);
                return false;
            }
        }
    }
}
