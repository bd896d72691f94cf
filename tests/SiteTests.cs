/*
 * Starts the repository's host/serve script on a temporary site folder and checks over HTTP how a
 * deployment manifest is served. The site holds the site's web.config, the assembly containing
 * ClickOnceApplicationHandler and a small manifest file. The test polls until the host answers,
 * checks the status, content type, cache headers and exact bytes, checks that a missing manifest
 * gives 404, then kills the host and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CustomHttpHandlers;
using Xunit;

namespace Tests
{
    public class SiteTests
    {
        static string RepositoryFolder()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "host", "serve"))) folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            return folder;
        }

        /// <summary>
        /// Error statuses such as 404 or 502 come back as responses rather than exceptions; a
        /// WebException that carries no response, such as a refused connection, still throws.
        /// </summary>
        static HttpWebResponse Get(string url)
        {
            try
            {
                return (HttpWebResponse)WebRequest.Create(url).GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return (HttpWebResponse)ex.Response;
            }
        }

        [Fact]
        public void HostServesTheDeploymentFiles()
        {
            // The handler lowercases the path it looks up: the site's folder and file names are lowercase.
            string repository = RepositoryFolder();
            string site = "/tmp/site-" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            File.Copy(Path.Combine(repository, "site", "web.config"), Path.Combine(site, "web.config"));
            File.Copy(typeof(ClickOnceApplicationHandler).Assembly.Location, Path.Combine(site, "bin", "CustomHttpHandlers.dll"));
            byte[] manifest = { 0x3c, 0x61, 0x2f, 0x3e, 0x0a, 0x00, 0xff };
            File.WriteAllBytes(Path.Combine(site, "app.application"), manifest);

            // Binding to port 0 lets the system pick a free port, and the listener is stopped so
            // the host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Process host = Process.Start("bash", Path.Combine(repository, "host", "serve") + " " + site + " " + port);
            try
            {
                HttpWebResponse response = null;
                // Polls up to 60 times, 500 ms apart, while there is no response yet or the host
                // answers 502 Bad Gateway; connection failures are ignored until then.
                for (int i = 0; i < 60 && (response == null || response.StatusCode == HttpStatusCode.BadGateway); i++)
                {
                    Thread.Sleep(500);
                    try { response = Get("http://127.0.0.1:" + port + "/app.application"); } catch (WebException) { }
                }
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("application/x-ms-application", response.ContentType);
                Assert.Equal("no-cache", response.Headers["Cache-Control"]);
                Assert.Equal("no-cache", response.Headers["Pragma"]);
                // ReadBytes(100) reads more than the file holds, so equality also shows that no
                // extra bytes were sent.
                Assert.Equal(manifest, new BinaryReader(response.GetResponseStream()).ReadBytes(100));

                Assert.Equal(HttpStatusCode.NotFound, Get("http://127.0.0.1:" + port + "/missing.application").StatusCode);
            }
            finally
            {
                // kill signals the bash process by its id, and waiting for it lets the site folder
                // be deleted afterwards.
                Process.Start("kill", host.Id.ToString()).WaitForExit();
                host.WaitForExit();
                Directory.Delete(site, true);
            }
        }
    }
}
