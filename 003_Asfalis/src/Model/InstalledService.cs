/*
 * Pairs an installed service id with its CAD version string.
 */
namespace Asfalis.Model
{
    public class InstalledService
    {
        public string ServiceId { get; set; }
        public string CadVersion { get; set; }
    }
}
