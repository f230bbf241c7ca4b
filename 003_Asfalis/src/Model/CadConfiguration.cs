/*
 * Holds a CAD installation directory, version and extra elybatch entries consumed by
 * AsfalisComponent.ElybatchConfig.
 */
using System.Collections.Generic;

namespace Asfalis.Model
{
    public class CadConfiguration
    {
        public string CadInstallationDirectory { get; set; }
        public string CadVersion { get; set; }
        public Dictionary<string, string> ElybatchConfig { get; set; }
    }
}
