/*
 * Resolves a loopback S3 endpoint, taken from the environment or from a moto_server child process
 * started on a free port, and blocks until it answers HTTP. After that, Url and Client() can be
 * used at once. Dispose stops only a process that was started here.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using Amazon.Runtime;
using Amazon.S3;
using StandIns;

namespace weblib.Tests.Cloud
{
    /// <summary>
    /// The local S3/STS stand-in the cloud tests run against: the moto_server at MOTO_URL when the
    /// run gives one (.ci/run does), else a moto_server started here on a free loopback port and
    /// stopped when the tests end.
    /// </summary>
    public sealed class MotoServer : IDisposable
    {
        /// <summary>
        /// Stays null when MOTO_URL supplies the server, so Dispose then has nothing to stop.
        /// </summary>
        private readonly Process _process;

        public MotoServer()
        {
            Url = Environment.GetEnvironmentVariable("MOTO_URL");
            if (string.IsNullOrEmpty(Url))
            {
                var port = LoopbackHttpHost.FreePort();
                Url = "http://127.0.0.1:" + port;
                try
                {
                    _process = Process.Start(new ProcessStartInfo("moto_server", "-H 127.0.0.1 -p " + port)
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                    });
                    // Reading both redirected streams keeps their pipes drained, so a full buffer
                    // cannot stall the child process.
                    _process.BeginOutputReadLine();
                    _process.BeginErrorReadLine();
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("MOTO_URL is not set and moto_server could not be started (pip install 'moto[server]').", ex);
                }
            }
            // The check covers both a supplied and a generated URL; a malformed MOTO_URL makes the
            // Uri constructor throw instead.
            if (!new Uri(Url).IsLoopback)
            {
                throw new InvalidOperationException("MOTO_URL must be a loopback address: " + Url);
            }
            // Polls every 200 ms for up to 30 s, about 150 tries. On timeout, Dispose runs first
            // because the caller never receives an instance to dispose.
            for (var deadline = DateTime.UtcNow.AddSeconds(30); !_answers(); Thread.Sleep(200))
            {
                if (DateTime.UtcNow > deadline)
                {
                    Dispose();
                    throw new InvalidOperationException("moto_server does not answer at " + Url);
                }
            }
        }

        public string Url { get; private set; }

        /// <summary>
        /// A client of its own, as a player or the IAM console would use the bucket.
        /// </summary>
        public AmazonS3Client Client()
        {
            // ForcePathStyle keeps the bucket name in the path, so requests go to the Url host
            // rather than a bucket subdomain.
            return new AmazonS3Client(new BasicAWSCredentials("AKIAPLAYER", "player-secret"),
                new AmazonS3Config() { ServiceURL = Url, ForcePathStyle = true, AuthenticationRegion = "us-east-1" });
        }

        private bool _answers()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(Url + "/moto-api/");
                // Without a proxy, the loopback request goes straight to the server.
                request.Proxy = null;
                request.Timeout = 1000;
                // Any response that does not throw counts as ready; a WebException (refused, timed
                // out or error status) means not yet.
                using (request.GetResponse()) { return true; }
            }
            catch (WebException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (_process != null && !_process.HasExited)
            {
                _process.Kill();
                // The bounded wait keeps a stuck process from hanging test teardown.
                _process.WaitForExit(5000);
            }
        }
    }
}
