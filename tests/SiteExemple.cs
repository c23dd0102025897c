/*
 * Starts the sample site as a child process for a test class, waits until it answers, and offers
 * small HTTP helpers; Dispose stops it. The constructor finds the repository root, launches
 * start.sh with one free port as its argument and another in FCGI_PORT, reads the base URL from
 * the first line the script prints, then polls the site. Get, GetOctets and PostBack each use a
 * fresh WebClient and prefix their paths with Url.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Composants.Tests
{
    /// <summary>
    /// Démarre le site d'exemple par example/start.sh sur un port libre de 127.0.0.1, l'arrête à la fin.
    /// </summary>
    public class SiteExemple : IDisposable
    {
        public readonly string Racine;
        public readonly string Url;
        private readonly Process serveur;
        /// <summary>
        /// Collects stderr lines raised on the asynchronous reader's thread, hence the lock. It is
        /// shown when no URL is ever printed.
        /// </summary>
        private readonly StringBuilder journal = new StringBuilder();

        public SiteExemple()
        {
            // Walks up from the test binary's directory to the directory that holds
            // Composants.slnx. TrimEnd is needed so that GetDirectoryName returns the parent
            // rather than the same directory without its trailing slash.
            Racine = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Racine, "Composants.slnx")))
                Racine = Path.GetDirectoryName(Racine.TrimEnd('/'));

            ProcessStartInfo info = new ProcessStartInfo("bash", "example/start.sh " + PortLibre())
            {
                WorkingDirectory = Racine,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // This second call picks another free port, separate from the one passed as an
            // argument.
            info.EnvironmentVariables["FCGI_PORT"] = PortLibre().ToString();
            serveur = Process.Start(info);
            serveur.ErrorDataReceived += (s, e) => { lock (journal) journal.AppendLine(e.Data); };
            // Reading stderr asynchronously means a full stderr buffer cannot block the script
            // while stdout is awaited.
            serveur.BeginErrorReadLine();
            // Blocks until the script prints its first line. Null means stdout closed before any
            // line was printed.
            Url = serveur.StandardOutput.ReadLine();
            if (Url == null)
                throw new Exception("le site n'a pas démarré :\n" + journal);

            // Retries once per second. The filter lets the failure at essai 60 propagate, which is
            // about a minute of waiting.
            for (int essai = 0; ; essai++)
            {
                try { Get(""); break; }
                catch (WebException) when (essai < 60) { Thread.Sleep(1000); }
            }
        }

        private static int PortLibre()
        {
            // Port 0 asks the operating system for any free port. The listener is stopped so that
            // the server can bind that port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public string Get(string chemin)
        {
            using (WebClient client = new WebClient())
                return client.DownloadString(Url + chemin);
        }

        public byte[] GetOctets(string chemin, out string type)
        {
            using (WebClient client = new WebClient())
            {
                byte[] octets = client.DownloadData(Url + chemin);
                // The header may carry a charset after the media type, which is why the tests
                // check it with StartsWith.
                type = client.ResponseHeaders["Content-Type"];
                return octets;
            }
        }

        /// <summary>
        /// Renvoie la page comme le fait __doPostBack : champs cachés de la page, cible, argument et champs saisis.
        /// </summary>
        public string PostBack(string page, string cible, string argument, params string[] champs)
        {
            NameValueCollection form = new NameValueCollection();
            // Copies every hidden input whose name starts with "__", such as the view state, as
            // __doPostBack would.
            foreach (Match m in Regex.Matches(page, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
                form[m.Groups[1].Value] = m.Groups[2].Value;
            form["__EVENTTARGET"] = cible;
            form["__EVENTARGUMENT"] = argument;
            // champs is read as name/value pairs. An odd count leaves the last name without a
            // value and throws.
            for (int i = 0; i < champs.Length; i += 2)
                form[champs[i]] = champs[i + 1];
            using (WebClient client = new WebClient())
                return Encoding.UTF8.GetString(client.UploadValues(Url + "Default.aspx", form));
        }

        public void Dispose()
        {
            // Sends SIGTERM to the bash process running start.sh, waits for kill itself, then
            // waits up to 30 seconds for the server process to exit.
            Process.Start("kill", "-TERM " + serveur.Id).WaitForExit();
            serveur.WaitForExit(30000);
        }
    }
}
