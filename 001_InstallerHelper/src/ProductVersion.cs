/*
 * Parses a dotted version string into four integer parts and compares two versions part by part,
 * most significant part first.
 */
using System.Linq;

namespace InstallerHelper
{
    public class ProductVersion
    {
        public int Major { get; private set; }
        public int Minor { get; private set; }
        public int Patch { get; private set; }
        public int Build { get; private set; }

        public ProductVersion(string productVersion)
        {
            if (productVersion != null)
            {
                var versions = productVersion.Split('.');

                if (versions.Any() && int.TryParse(versions[0], out int result))
                {
                    Major = result;
                }

                if (versions.Count() > 1 && int.TryParse(versions[1], out int result2))
                {
                    Minor = result2;
                }

                if (versions.Count() > 2 && int.TryParse(versions[2], out int result3))
                {
                    Patch = result3;
                }

                if (versions.Count() > 3 && int.TryParse(versions[3], out int result4))
                {
                    Build = result4;
                }
            }
        }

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

                    if (Patch == target.Patch)
                    {
                        if (Build > target.Build)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public string ProductVersionString => $"{Major}.{Minor}.{Patch}";
    }
}
