/*
 * Holds system property names, each starting with $, and maps three of them to component attribute
 * names.
 */
namespace Elysium.ComponentLib
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;

	public class SystemProperty
	{
		public const string ComponentName = "$ComponentName";
		public const string ComponentPartName = "$ComponentPartName";
		public const string ComponentDescription = "$ComponentDescription";
		public const string ComponentConfigName = "$ComponentConfigName";
		public const string ComponentPartNumber = "$ComponentPartNumber";
		public const string ComponentPartVersion = "$ComponentPartVersion";
		public const string ComponentPartRevision = "$ComponentPartRevision";
		public const string ComponentNativeFileName = "$ComponentNativeFileName";
		public const string ComponentTargetFileName = "$ComponentTargetFileName";
		public const string ComponentExternalFileName = "$ComponentExternalFileName";
		public const string ComponentPermanentId = "$ComponentPermanentId";
		public const string ComponentPartComment = "$ComponentPartComment";
		public const string ComponentPartDefinition = "$ComponentPartDefinition";
		public const string ComponentPartLayer = "$ComponentPartLayer";
		public const string ComponentChangeHistory = "$ComponentChangeHistory";
		public const string ComponentMaterial = "$ComponentMaterial";
		public const string ComponentBinName = "$ComponentBinName";
		public const string ComponentNativeFileSize = "$ComponentNativeFileSize";
		public const string ComponentNativeFileLastWriteTime = "$ComponentNativeFileLastWriteTime";
		public const string ComponentPartSource = "$ComponentPartSource";
		/// <summary>
		/// Returns a new dictionary on each call, so callers may change it without affecting other
		/// callers. Only description, part number and revision are mapped. Looking up any other
		/// system property, such as $ComponentName, with the indexer throws KeyNotFoundException,
		/// so callers that may pass other names need TryGetValue or ContainsKey.
		/// </summary>
		public static Dictionary<string, string> ComponentAttributeMap()
		{
			return new Dictionary<string, string>() {
				{ComponentDescription,"Description"},
				{ComponentPartNumber,"ComponentNo"},
				{ComponentPartRevision,"Revision"}
			};
		}
	}
}
