/*
 * Parses a dotted version string into four integer parts and compares versions part by part, most
 * significant first. Missing or unparsable parts stay zero, so a null or short string still yields
 * a comparable version.
 */
using System.Linq;

namespace Elysium.ApplicationIntegrator
{
    public class ProductVersion
    {
        public int Major { get; private set; }

        public int Minor { get; private set; }

        public int Patch { get; private set; }

        public int Build { get; private set; }

        public ProductVersion(string productVersion)
        {
            if (productVersion == null)
            {
                return;
            }

            // Each part is parsed on its own, so "2.x.5" gives 2.0.5; parts after the fourth are
            // ignored.
            var arr = productVersion.Split(new[] { '.' });
            int resultintvalue;
            if (arr.Any() && int.TryParse(arr[0], out resultintvalue))
            {
                Major = resultintvalue;
            }
            if (arr.Count() > 1 && int.TryParse(arr[1], out resultintvalue))
            {
                Minor = resultintvalue;
            }
            if (arr.Count() > 2 && int.TryParse(arr[2], out resultintvalue))
            {
                Patch = resultintvalue;
            }
            if (arr.Count() > 3 && int.TryParse(arr[3], out resultintvalue))
            {
                Build = resultintvalue;
            }
        }

        /// <summary>
        /// Returns true only when strictly greater: equal versions give false, and Build decides
        /// only when Major, Minor and Patch all match. target is read directly, so it must not be
        /// null.
        /// </summary>
        public bool IsNewerThan(ProductVersion target)
        {
            if (Major > target.Major)
            {
                return true;
            }
            if (Major == target.Major)
            {
                if (Minor > target.Minor)
                {
                    return true;
                }
                if (Minor == target.Minor)
                {
                    if (Patch > target.Patch)
                    {
                        return true;
                    }
                    if (Patch == target.Patch && Build > target.Build)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public string ProductVersionString { get { return $"{Major}.{Minor}.{Patch}"; } }
    }
}
