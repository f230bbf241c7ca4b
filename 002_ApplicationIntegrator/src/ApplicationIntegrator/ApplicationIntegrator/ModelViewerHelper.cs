/*
 * Finds installed viewer executables by listing the subkeys of one local-machine registry key, one
 * subkey per installation, and returns the newest by ProductVersion. The model-viewer and
 * diff-viewer lookups read the same subkeys. The viewer path comes straight from ExecutablePath,
 * while diff-viewer paths are built from a DiffViewer folder beside that executable. Each
 * Get...Installations method drops entries whose files are missing. Each GetLatest... method scans
 * what is left and returns null when nothing qualifies.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Elysium.ApplicationIntegrator
{
    public static class ModelViewerHelper
    {
        public class ModelViewerInstallation
        {
            public string ExecutablePath { get; internal set; }

            public ProductVersion ProductVersion { get; internal set; }
        }

        public class DiffViewerInstallation
        {
            public string ExecutablePath { get; internal set; }

            public ProductVersion ProductVersion { get; internal set; }
        }

        /// <summary>
        /// Keeps the first entry and replaces it whenever IsNewerThan says a later one is newer.
        /// ProductVersion may wrap a null string when the subkey has no ProductVersion value.
        /// </summary>
        public static ModelViewerInstallation GetLatestInstalledModelViewer()
        {
            var installations = GetModelViewerInstallations();

            ModelViewerInstallation latest = null;
            installations.ForEach(
                installation =>
                    {
                        if (latest == null)
                        {
                            latest = installation;
                        }
                        else
                        {
                            if (installation.ProductVersion.IsNewerThan(latest.ProductVersion))
                            {
                                latest = installation;
                            }
                        }
                    });

            return latest;
        }

        /// <summary>
        /// Same scan as for the model viewer. One installation can supply two candidates with the
        /// same version, so which of them wins depends on how IsNewerThan treats equal versions.
        /// </summary>
        public static DiffViewerInstallation GetLatestInstalledDiffViewer()
        {
            var installations = GetDiffViewerInstallations();

            DiffViewerInstallation latest = null;
            installations.ForEach(
                installation =>
                    {
                        if (latest == null)
                        {
                            latest = installation;
                        }
                        else
                        {
                            if (installation.ProductVersion.IsNewerThan(latest.ProductVersion))
                            {
                                latest = installation;
                            }
                        }
                    });

            return latest;
        }

        static List<ModelViewerInstallation> GetModelViewerInstallations()
        {
            var installationList = new List<ModelViewerInstallation>();

            const string modelViewerInstallationsKeyPath = @"SOFTWARE\Elysium\ASFALIS Model Viewer\Installations";
            // A missing parent key gives an empty list, which makes GetLatestInstalledModelViewer
            // return null.
            var modelViewerInstallationsKey = Registry.LocalMachine.OpenSubKey(modelViewerInstallationsKeyPath);
            if (modelViewerInstallationsKey == null)
            {
                return installationList;
            }

            // Subkey names are used only to open each subkey; their text is not interpreted.
            foreach (var installationKeyName in modelViewerInstallationsKey.GetSubKeyNames())
            {
                using (var registryInstallation = modelViewerInstallationsKey.OpenSubKey(installationKeyName))
                {
                    // OpenSubKey returns null when a subkey disappears between listing and
                    // opening. Skipping it lets the loop continue.
                    if (registryInstallation == null)
                    {
                        continue;
                    }

                    var executablePath = registryInstallation.GetValue("ExecutablePath") as string;
                    if (executablePath == null)
                    {
                        continue;
                    }

                    // Entries that point at files no longer on disk are dropped, so only existing
                    // executables are returned.
                    if (!File.Exists(executablePath))
                    {
                        continue;
                    }

                    installationList.Add(new ModelViewerInstallation()
                    {
                        ExecutablePath = executablePath,
                        ProductVersion = new ProductVersion(registryInstallation.GetValue("ProductVersion") as string),
                    });
                }
            }
            // The parent key is closed after the loop, while each subkey is disposed by its own
            // using block.
            modelViewerInstallationsKey.Close();

            return installationList;
        }

        static List<DiffViewerInstallation> GetDiffViewerInstallations()
        {
            var installationList = new List<DiffViewerInstallation>();

            const string modelViewerInstallationsKeyPath = @"SOFTWARE\Elysium\ASFALIS Model Viewer\Installations";
            var modelViewerInstallationsKey = Registry.LocalMachine.OpenSubKey(modelViewerInstallationsKeyPath);
            if (modelViewerInstallationsKey == null)
            {
                return installationList;
            }

            foreach (var installationKeyName in modelViewerInstallationsKey.GetSubKeyNames())
            {
                using (var registryInstallation = modelViewerInstallationsKey.OpenSubKey(installationKeyName))
                {
                    if (registryInstallation == null)
                    {
                        continue;
                    }

                    var executablePath = registryInstallation.GetValue("ExecutablePath") as string;
                    if (executablePath == null)
                    {
                        continue;
                    }

                    if (!File.Exists(executablePath))
                    {
                        continue;
                    }

                    // GetDirectoryName returns null for a root or empty path, and such entries are
                    // skipped rather than combined.
                    var binDirectory = Path.GetDirectoryName(executablePath);

                    if (binDirectory == null)
                    {
                        continue;
                    }

                    // Both names are checked and each existing file is added on its own. An
                    // executable at X\bin\Viewer.exe gives candidates
                    // X\bin\DiffViewer\DiffViewer.exe and X\bin\DiffViewer\DiffViewer_x64.exe, and
                    // the installation adds two entries if both exist.
                    new List<string>() { "DiffViewer.exe", "DiffViewer_x64.exe" }.ForEach(exeName =>
                    {
                        executablePath = Path.Combine(binDirectory, @"DiffViewer", exeName);

                        if (File.Exists(executablePath))
                        {
                            installationList.Add(new DiffViewerInstallation()
                            {
                                ExecutablePath = executablePath,
                                ProductVersion = new ProductVersion(registryInstallation.GetValue("ProductVersion") as string),
                            });
                        }
                    });
                }
            }
            // Closed here for the same reason as in the model-viewer lookup; each subkey was
            // already disposed by its using block.
            modelViewerInstallationsKey.Close();

            return installationList;
        }
    }
}
