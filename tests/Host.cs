/*
 * Starts the back end for one test class and talks to it over HTTP. The constructor copies the
 * built web root into a fresh temp directory, rewrites its Web.config, runs start.sh on free
 * loopback ports and polls until the customer service page answers. Call and Fault post form
 * fields through Send and check the HTTP status, and Dispose stops the script's process and
 * deletes the copy. Output from every process started through Start goes into one shared buffer,
 * so a startup timeout can show it, and Start and WaitUntil are protected so a subclass can run
 * and await its own processes the same way.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace TorriRix.DaoTraining.Tests
{
    /// <summary>
    /// The back end as start.sh serves it, on free loopback ports, from a copy of the built web root
    /// whose Web.config has the given "DaoFactory" setting and "MsSqlDao" connection string (null
    /// removes the entry).
    /// </summary>
    public class Host : IDisposable
    {
        public const string XmlDaoFactory = "TorriRix.DaoTraining.DataAccessLayer.XmlRepository.XmlDaoFactory";
        public const string MSSqlDaoFactory = "TorriRix.DaoTraining.DataAccessLayer.MSSql.MSSqlDaoFactory";
        /// <summary>
        /// Found by walking up from the test binary's directory to the first one holding start.sh;
        /// processes run there, and the web root is copied from its src/BusinessLogicLayer.
        /// </summary>
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        /// <summary>
        /// A new GUID per instance gives each host its own copy, so hosts alive at the same time
        /// never share a Web.config.
        /// </summary>
        readonly string webRoot = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"));
        readonly string baseUrl;
        readonly Process process;
        /// <summary>
        /// Appended to from the processes' output events on other threads, so every access takes a
        /// lock on it.
        /// </summary>
        readonly StringBuilder output = new StringBuilder();

        public Host(string daoFactory, string msSqlDao)
        {
            // The configuration is edited only in the copy, so the built tree keeps its own
            // settings.
            Copy(Path.Combine(Root, "src", "BusinessLogicLayer"), webRoot);
            string configPath = Path.Combine(webRoot, "Web.config");
            XDocument config = XDocument.Load(configPath);
            // Single throws unless exactly one such entry exists, so a Web.config without the
            // expected entry fails the test here instead of running with an unknown setting.
            Set(config.Descendants("add").Single(e => (string)e.Attribute("key") == "DaoFactory"), "value", daoFactory);
            Set(config.Descendants("add").Single(e => (string)e.Attribute("name") == "MsSqlDao"), "connectionString", msSqlDao);
            config.Save(configPath);

            int port = FreePort();
            baseUrl = "http://127.0.0.1:" + port + "/";
            // start.sh gets the HTTP port, a second free port and the web root, in that order.
            process = Start("bash", "start.sh " + port + " " + FreePort() + " " + webRoot);
            // A plain GET with no form; Send returns null while nothing listens, so this keeps
            // polling until the page answers with 200.
            WaitUntil(() => Send("CustomerService.asmx", null, out HttpStatusCode status) != null && status == HttpStatusCode.OK);
        }

        /// <summary>Calls a web method by HTTP POST and returns its result element.</summary>
        public XElement Call(string path, params object[] form)
        {
            string body = Send(path, form, out HttpStatusCode status);
            // The body is the assertion message, so a server error's text shows in the failed
            // test.
            Assert.True(status == HttpStatusCode.OK, body);
            return XElement.Parse(body);
        }

        /// <summary>Calls a web method that must fail and returns the error the service sent.</summary>
        public string Fault(string path, params object[] form)
        {
            string body = Send(path, form, out HttpStatusCode status);
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            return body;
        }

        string Send(string path, object[] form, out HttpStatusCode status)
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    // Set first because WebClient throws on any non-success status; reaching a
                    // return inside the try means 200.
                    status = HttpStatusCode.OK;
                    // A null form means GET, used only for the readiness probe.
                    if (form == null)
                        return client.DownloadString(baseUrl + path);
                    NameValueCollection values = new NameValueCollection();
                    // The form is alternating names and values, so { "customerID", 5 } posts
                    // customerID=5.
                    for (int i = 0; i < form.Length; i += 2)
                        values.Add((string)form[i], Convert.ToString(form[i + 1]));
                    return Encoding.UTF8.GetString(client.UploadValues(baseUrl + path, values));
                }
                catch (WebException e) when (e.Response != null)
                {
                    // A failed web method answers with a status such as 500 and an error body;
                    // both are handed back, which is what Fault checks.
                    status = ((HttpWebResponse)e.Response).StatusCode;
                    using (StreamReader reader = new StreamReader(e.Response.GetResponseStream()))
                        return reader.ReadToEnd();
                }
                catch (WebException)
                {
                    // No response at all, as before the server is listening: status 0 and a null
                    // body, which the readiness probe reads as not ready.
                    status = 0;
                    return null;
                }
            }
        }

        protected Process Start(string fileName, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = Root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            Process started = Process.Start(info);
            // Standard output and error both go into the same buffer, in arrival order.
            started.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            started.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            started.BeginOutputReadLine();
            started.BeginErrorReadLine();
            return started;
        }

        protected void WaitUntil(Func<bool> ready)
        {
            // Polls every 250 ms; after 60 seconds it throws with all output collected so far.
            for (DateTime end = DateTime.Now.AddSeconds(60); !ready(); Thread.Sleep(250))
                if (DateTime.Now > end)
                    lock (output) throw new TimeoutException("Not started:\n" + output);
        }

        protected static void Stop(Process started)
        {
            // Sends SIGTERM through the kill command, waits for kill itself, then gives the
            // process up to 20 seconds to exit.
            Process.Start("kill", "-TERM " + started.Id).WaitForExit();
            started.WaitForExit(20000);
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port; the listener stops at once so the number
            // can be handed to another process.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public virtual void Dispose()
        {
            Stop(process);
            Directory.Delete(webRoot, true);
        }

        static void Set(XElement entry, string attribute, string value)
        {
            // A null value removes the whole add element, so the setting is absent rather than
            // empty, which the missing-configuration tests need.
            if (value == null)
                entry.Remove();
            else
                entry.SetAttributeValue(attribute, value);
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        static string FindRoot(string dir)
        {
            // TrimEnd is needed because the base directory ends in a separator, and
            // GetDirectoryName of such a path returns the same directory instead of its parent.
            return File.Exists(Path.Combine(dir, "start.sh")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar)));
        }
    }
}
