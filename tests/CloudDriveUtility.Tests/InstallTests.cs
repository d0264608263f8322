/*
 * Tests the Visual C++ runtime setup of the cloud drive utility under Mono, using a private
 * registry store and a private program files folder. Uninstall entries in the registry decide
 * which runtimes count as installed, and that choice then decides the dependency file list and
 * whether an installer is wanted. A zip served over a local HttpListener is downloaded, extracted
 * into staging and copied into the Sync folder. A failed download makes the blocking install
 * report failure and leaves no file behind.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using CloudDriveUtility.Configuration;
using CloudDriveUtility.Services;
using Microsoft.Win32;
using Xunit;

namespace CloudDriveUtility.Tests
{
    public class InstallTests : IDisposable
    {
        /// <summary>
        /// A fresh folder for each test instance holds the registry store, the program files folder
        /// and the downloads, and Dispose removes all of it.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "cdu-" + Guid.NewGuid().ToString("N"));

        public InstallTests()
        {
            // Mono keeps the registry in files: give the test its own machine store.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(_root, "registry"));
            // Points the ProgramFiles(x86) variable under _root for any code that reads it during
            // the test.
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", Path.Combine(_root, "pf"));
        }

        public void Dispose()
        {
            // An IOException during cleanup is ignored so that a file still held open does not
            // fail the test.
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        [Fact]
        public void InstallPlanFollowsTheRuntimesInTheRegistry()
        {
            var settings = new AppSettings();
            var detector = new VcRuntimeDetector();
            const string uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
            // Only the x86 entry exists at first, so the state is checked with one runtime and
            // then again with both once the x64 entry is added.
            using (var key = Registry.LocalMachine.CreateSubKey(uninstall + "{x86-test}"))
            {
                key.SetValue("DisplayName", "Microsoft Visual C++ 2015-2022 Redistributable (x86) - 14.40.33810");
            }

            // The same settings object is refreshed twice, and the second refresh must pick up the
            // key added in between.
            detector.RefreshInstallState(settings);

            Assert.True(settings.Vc32Installed);
            Assert.False(settings.Vc64Installed);
            // With only the 32-bit runtime registered, Resolve gives the 32-bit file list and the
            // x64 installer is still wanted.
            Assert.Equal(SyncDependencyFileResolver.Get32BitDependencyFileNames(), new SyncDependencyFileResolver().Resolve(settings, ""));
            Assert.True(new VcRedistributableInstaller().ShouldInstall("VC_redist.x64.exe", settings));

            using (var key = Registry.LocalMachine.CreateSubKey(uninstall + "{x64-test}"))
            {
                key.SetValue("DisplayName", "Microsoft Visual C++ 2015-2022 Redistributable (x64) - 14.40.33810");
            }

            detector.RefreshInstallState(settings);

            Assert.True(settings.Vc64Installed);
            // With both runtimes present, the resolver switches to the list for a 64-bit OS with
            // the 64-bit runtime, and the x64 installer is no longer needed.
            Assert.Equal(SyncDependencyFileResolver.GetOs64With64BitVcDependencyFileNames(), new SyncDependencyFileResolver().Resolve(settings, ""));
            Assert.False(new VcRedistributableInstaller().ShouldInstall("VC_redist.x64.exe", settings));
        }

        [Fact]
        public void DependencyArchiveIsDownloadedExtractedAndCopied()
        {
            var settings = new AppSettings { ProgramDataPath = Path.Combine(_root, "data") };
            // Each entry's text is "content of " plus its name, so the check at the end can tie
            // every copied file back to its entry.
            var zipBytes = MakeArchive(SyncDependencyFileResolver.GetOs64With64BitVcDependencyFileNames());

            // Disposing the listener at the end of this block stops it, which happens only after
            // the download has finished.
            using (Serve(settings.VcRedist64Url, zipBytes))
            {
                var downloader = new FileDownloader();
                var done = new ManualResetEventSlim(false);
                var succeeded = false;
                // The download completes asynchronously, and this handler records the result and
                // releases the wait below.
                downloader.DownloadCompleted += (s, e) => { succeeded = e.Succeeded; done.Set(); };

                downloader.Download(new Uri(settings.VcRedist64Url), settings.DownloadPath);

                // The wait is capped at 30 seconds so a hung download fails the test instead of
                // blocking it.
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
                Assert.True(succeeded);
            }

            var pathResolver = new ProgramFilesPathResolver();
            // This is the 64bit staging folder under Sync, from which the test expects
            // CopyDependencies("64bit") to take the files.
            var staging = Path.Combine(pathResolver.ProgramFilesx86(), "BriveDorWindows", "Sync", "Syncexe_latest", "64bit");
            new ArchiveExtractor().Extract(settings.DownloadPath, staging);

            var service = new SyncDependencyService(settings, new FileCopyService(), pathResolver,
                new ComRegistrationService(), new ComDllRegistrationResolver(pathResolver), new SyncDependencyFileResolver());
            service.CopyDependencies("64bit");

            var syncFolder = Path.Combine(pathResolver.ProgramFilesx86(), "BriveDorWindows", "Sync");
            foreach (var name in SyncDependencyFileResolver.GetOs64With64BitVcDependencyFileNames())
            {
                Assert.Equal("content of " + name, File.ReadAllText(Path.Combine(syncFolder, name)));
            }
        }

        [Fact]
        public void FailedDownloadIsReportedAsNotInstalled()
        {
            var settings = new AppSettings { ProgramDataPath = Path.Combine(_root, "data") };
            var service = new VcPackageInstallService(settings, new FileDownloader(), new ArchiveExtractor(),
                new VcRedistributableInstaller(), new VcRuntimeDetector());

            using (Serve(settings.VcRedist64Url, new byte[0]))
            {
                // only the x64 archive is served: the x86 one answers 404
                Assert.False(service.InstallBlocking(false));
            }

            // After the failure the download path must hold no file, partial or empty.
            Assert.False(File.Exists(settings.DownloadPath));
        }

        /// <summary>
        /// Builds the archive in memory: leaveOpen keeps the MemoryStream usable after the
        /// ZipArchive is disposed, and that disposal writes the central directory before ToArray
        /// copies out the complete zip.
        /// </summary>
        private static byte[] MakeArchive(string[] names)
        {
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (var name in names)
                    {
                        using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                        {
                            writer.Write("content of " + name);
                        }
                    }
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Listens on the URL's scheme, host and port on a background thread, answering 200 with
        /// the body only for the URL's exact path and 404 for any other path; the listener is
        /// returned as IDisposable so a using block stops it.
        /// </summary>
        private static IDisposable Serve(string url, byte[] body)
        {
            var uri = new Uri(url);
            var listener = new HttpListener();
            listener.Prefixes.Add(uri.GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once the listener is stopped, which ends the thread.
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    // AbsolutePath leaves out the query string, so only the path decides the
                    // match.
                    var found = context.Request.Url.AbsolutePath == uri.AbsolutePath;
                    context.Response.StatusCode = found ? 200 : 404;
                    if (found)
                    {
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
