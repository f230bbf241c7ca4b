/*
 * Finds an I-DEAS install folder by trying each pairing of vendor key, product key and registry
 * root under HKLM. It then reads the default value of the version subkey.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace InstallerHelper
{
    internal class Ideas
    {
        public static string GetInstallDir(string version)
        {
            try
            {
                List<string> vendorCandidate = new List<string>
                {
                    "Siemens Corp.", "UGS Corp.",
                };

                List<string> productIdeasCandidate = new List<string>
                {
                    "NX I-deas", "I-DEAS NX Series",
                };

                // Wow6432Node is tried before the native SOFTWARE root for each vendor and product
                // pair.
                List<string> softwareRootCandidate = new List<string>
                {
                    @"SOFTWARE\Wow6432Node\", @"SOFTWARE\",
                };

                // foreach vendor candidate
                foreach (var itVendor in vendorCandidate)
                {
                    // foreach product candidate
                    foreach (var itProduct in productIdeasCandidate)
                    {
                        // foreach software root candidate
                        foreach (var itSoftwareRoot in softwareRootCandidate)
                        {
                            // Vendor is the outer loop, product the middle and root the inner one,
                            // and the first pairing that yields a value ends the search.
                            var directory = $@"{itSoftwareRoot}\{itVendor}\{itProduct}";


                            using (var vendorKey = Registry.LocalMachine.OpenSubKey(directory))
                            {
                                if (vendorKey != null)
                                {
                                    using (var versionKey = vendorKey.OpenSubKey(version))
                                    {
                                        if (versionKey != null)
                                        {
                                            // Only a string default value counts, and its trailing
                                            // backslashes are trimmed.
                                            if (versionKey.GetValue(null) is string value)
                                                return value.TrimEnd('\\');
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Null means no pairing had the version. Exceptions are printed to the console and
                // also give null.
                return null;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }
    }
}
