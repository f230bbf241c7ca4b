/*
 * Recognizes CAD source systems by exact, case-sensitive name constants and converts between a
 * combined name-and-version string, a display version and an internal version string.
 * ParseSystemNameAndVersion splits the input into Name, Version and ElVersion.
 * ElVersionToSystemCadVersion maps an ElVersion back to a CAD-style version, so for the CATIAV5,
 * Wildfire, Creo Parametric and Unigraphics systems the two form a round trip. Inputs that match
 * no parsing branch keep the whole string as Name with null versions.
 */
namespace Elysium.ComponentLib
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Text.RegularExpressions;

	public class SourceSystemName
	{
		public const string SolidWorks = "SolidWorks";
		public const string Qif = "QIF";
		public const string CatiaV5 = "CATIAV5";
		public const string Nx = "Unigraphics";
		public const string Proe = "Wildfire";
		public const string Creo = "Creo Parametric";
		public const string Inventor = "Inventor";
		public const string Jt = "JT";
		public const string Plmxml = "PLM XML";
		public const string Stepbom = "STEP BOM";
		public const string Enf = "ENF";
		public const string CatiaV6Xcad = "3DEXPERIENCE";

		public static bool IsSolidWorksSourceSystemName(string sourceSystemName)
		{
			if (sourceSystemName == SourceSystemName.SolidWorks)
				return true;

			return false;
		}

		public static bool IsCatiaV5SourceSystemName(string sourceSystemName)
		{
			if (sourceSystemName == SourceSystemName.CatiaV5)
				return true;

			return false;
		}

		public static bool IsCatiaV6XcadSourceSystemName(string sourceSystemName)
		{
			if (sourceSystemName == SourceSystemName.CatiaV6Xcad)
				return true;

			return false;
		}

		public static bool IsNXSourceSystemName(string sourceSystemName)
		{
			if (sourceSystemName == SourceSystemName.Nx)
				return true;

			return false;
		}

		/// <summary>
		/// Both the Wildfire and the Creo Parametric names count, so Creo versions take the same
		/// conversion path.
		/// </summary>
		public static bool IsProESourceSystemName(string sourceSystemName)
		{
			if (sourceSystemName == SourceSystemName.Proe || sourceSystemName == SourceSystemName.Creo)
				return true;

			return false;
		}

		public static bool IsInventorSourceSystemName(string sourceSystemName)
		{
			if (sourceSystemName == SourceSystemName.Inventor)
				return true;

			return false;
		}

		public static bool IsJtSourceSystemName(string sourceSystemName)
		{
			if (sourceSystemName == SourceSystemName.Jt)
				return true;

			return false;
		}

		public static bool IsEnfSourceSystemName(string sourceSystemName)
		{
			if (sourceSystemName == SourceSystemName.Enf)
				return true;

			return false;
		}

		public string Name { get; private set; }
		public string Version { get; private set; }
		public string ElVersion { get; private set; }

		/// <summary>
		/// elVersion must be non-null for the CATIAV5, Wildfire, Creo Parametric and Unigraphics
		/// systems; for any other system it is returned unchanged. For example, "B21" becomes
		/// "R21", and "creo30" and "wildfire5" keep only the one character after the prefix, giving
		/// "3" and "5".
		/// </summary>
		public static string ElVersionToSystemCadVersion(string systemName, string elVersion)
		{
			string versionNumber = elVersion;
			if (IsCatiaV5SourceSystemName(systemName))
			{
				versionNumber = elVersion.Replace("B", "R");
			}
			if (IsProESourceSystemName(systemName))
			{

				if (elVersion.StartsWith("creo"))
				{
					versionNumber = elVersion.Substring(4, 1);
				}
				else if (elVersion.StartsWith("wildfire"))
				{
					versionNumber = elVersion.Substring(8, 1);
				}
			}
			// Short NX versions carry a trailing minor digit added by parsing, which is dropped
			// before renaming. For example, "ug100" gives "ug10" and then "NX10", while the
			// six-character "ug1847" keeps its digits and becomes "NX1847".
			if (IsNXSourceSystemName(systemName))
			{
				string longUgVersion = "ug1847";
				if (versionNumber.Length < longUgVersion.Length && versionNumber.EndsWith("0"))
				{
					versionNumber = versionNumber.Substring(0, versionNumber.Length - 1);
				}
				versionNumber = versionNumber.Replace("ug", "NX");
			}
			return versionNumber;
		}

		/// <summary>
		/// Input must be non-null; prefixes are tested in order and the first match wins.
		/// </summary>
		public static SourceSystemName ParseSystemNameAndVersion(string systemNameWithVersion)
		{
			SourceSystemName sourceSystemName = new SourceSystemName();
			if (systemNameWithVersion.StartsWith(SourceSystemName.SolidWorks))
			{
				sourceSystemName.Name = SourceSystemName.SolidWorks;
				sourceSystemName.Version = systemNameWithVersion.Substring(SourceSystemName.SolidWorks.Length);
				sourceSystemName.ElVersion = sourceSystemName.Version;
			}
			else if (systemNameWithVersion.StartsWith(SourceSystemName.CatiaV5))
			{
				sourceSystemName.Name = SourceSystemName.CatiaV5;
				sourceSystemName.Version = systemNameWithVersion.Substring(SourceSystemName.CatiaV5.Length);
				// For example, "CATIAV5R21" gives Version "R21" and ElVersion "B21".
				sourceSystemName.ElVersion = sourceSystemName.Version.Replace("R", "B");

			}
			else if (systemNameWithVersion.StartsWith(SourceSystemName.CatiaV6Xcad))
			{
				sourceSystemName.Name = SourceSystemName.CatiaV6Xcad;
				sourceSystemName.Version = systemNameWithVersion.Substring(SourceSystemName.CatiaV6Xcad.Length);
				sourceSystemName.ElVersion = sourceSystemName.Version;
			}
			else if (systemNameWithVersion.StartsWith(SourceSystemName.Nx))
			{
				sourceSystemName.Name = SourceSystemName.Nx;
				Regex regex = null;
				// Inputs shorter than "UnigraphicsNX1847" take a major number plus an optional
				// minor digit, with two major digits when the version starts with 1 and one
				// otherwise. For example, "UnigraphicsNX10" captures "10" and "", and
				// "UnigraphicsNX9" captures "9" and "".
				if (systemNameWithVersion.Length < "UnigraphicsNX1847".Length)
					regex = systemNameWithVersion.StartsWith("UnigraphicsNX1") ? new Regex(@"NX(\d\d)(\d?)") : new Regex(@"NX(\d)(\d?)");
				else
					regex = new Regex(@"NX(\d+)");
				Match match = regex.Match(systemNameWithVersion);
				if (match.Success)
				{
					// A missing minor digit becomes "0", so "UnigraphicsNX10" gives Version "10.0"
					// and ElVersion "ug100". The long pattern has one capture group, so the group
					// count is 2 and "UnigraphicsNX1847" gives "1847" and "ug1847". With no match,
					// both stay null.
					string ugMain = match.Groups.Count > 1 ? match.Groups[1].ToString() : "";
					string ugOne = match.Groups.Count > 2 ? match.Groups[2].ToString() : "";
					if (string.IsNullOrEmpty(ugOne)) ugOne = "0";
					sourceSystemName.Version = match.Groups.Count == 3 ? ugMain + "." + ugOne : ugMain;
					sourceSystemName.ElVersion = match.Groups.Count == 3 ? "ug" + ugMain + ugOne : "ug" + ugMain;
				}
			}
			else if (systemNameWithVersion.StartsWith(SourceSystemName.Proe))
			{
				sourceSystemName.Name = SourceSystemName.Proe;
				string proeSubversion = systemNameWithVersion.Substring(SourceSystemName.Proe.Length);
				// For example, "Wildfire5" gives Version "Wildfire5.0" and ElVersion "wildfire5";
				// a bare name leaves both null.
				if (!string.IsNullOrEmpty(proeSubversion))
				{
					sourceSystemName.Version = sourceSystemName.Name + proeSubversion + ".0";
					sourceSystemName.ElVersion = "wildfire" + proeSubversion;
				}
			}
			else if (systemNameWithVersion.StartsWith(SourceSystemName.Creo))
			{
				sourceSystemName.Name = SourceSystemName.Creo;
				string proeSubversion = systemNameWithVersion.Substring(SourceSystemName.Creo.Length);
				if (!string.IsNullOrEmpty(proeSubversion))
				{
					// For example, "Creo Parametric3" gives "Creo3.0" and "creo30".
					sourceSystemName.Version = "Creo" + proeSubversion + ".0";
					sourceSystemName.ElVersion = "creo" + proeSubversion + "0";
				}
			}
			else if (systemNameWithVersion.StartsWith(SourceSystemName.Inventor))
			{
				sourceSystemName.Name = SourceSystemName.Inventor;
				sourceSystemName.Version = systemNameWithVersion.Substring(SourceSystemName.Inventor.Length);
				sourceSystemName.ElVersion = sourceSystemName.Version;
			}
			else
			{
				// Unrecognized systems, including QIF, JT, PLM XML, STEP BOM and ENF, keep the
				// whole input as Name.
				sourceSystemName.Name = systemNameWithVersion;
			}
			return sourceSystemName;
		}

	}
}
