/*
 * Describes how one property value moves between a PDM key and a CAD key, a configuration key, or
 * the configuration name, in which direction, and for which file kinds. The orientation and target
 * type drive IsToCad, IsToPdm and IsMachingTargetType, which decide whether a mapping applies to a
 * given direction and component.
 */
namespace Elysium.ComponentLib
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;

	public class PropertyMapping
	{
		/// <summary>
		/// Builds a new list on each call, so callers may change it freely; its order differs from
		/// the enum's declaration order.
		/// </summary>
		public static List<OrientationType> OrientationTypeList
		{
			get
			{
				return new List<OrientationType>()
				{ 
					OrientationType.CadToPdmOnly,
					OrientationType.PdmToCadOnly,
					OrientationType.TwoWay
				};
			}
		}

		public string PdmKey { get; set; }
		public string CadKey { get; private set; }
		public string ConfigurationKey { get; private set; }
		public OrientationType Orientation { get; private set; }
		public FileType TargetType { get; private set; }
		public bool FileNameWithoutExtension { get; private set; }
		public bool CopyFromTemplate { get; private set; }
		public bool FromConfigurationName { get; private set; }

		public enum OrientationType { TwoWay, PdmToCadOnly, CadToPdmOnly }
		public enum FileType { _2D_3D, _2D, _3D }

		public PropertyMapping(string pdmKey, string cadKey, OrientationType orientation, FileType targetType, bool fileNameWithoutExtension = false, bool copyFromTemplate = true)
		{
			this.PdmKey = pdmKey;
			this.CadKey = cadKey;
			this.Orientation = orientation;
			this.TargetType = targetType;
			this.FileNameWithoutExtension = fileNameWithoutExtension;
			this.CopyFromTemplate = copyFromTemplate;
		}

		/// <summary>
		/// Configuration-key and configuration-name mappings are fixed to CAD-to-PDM on 3D files,
		/// and they leave CadKey null and CopyFromTemplate false, unlike the first constructor's
		/// default of true.
		/// </summary>
		public PropertyMapping(string pdmKey, string configKey)
		{
			this.PdmKey = pdmKey;
			this.ConfigurationKey = configKey;
			this.Orientation = OrientationType.CadToPdmOnly;
			this.TargetType = FileType._3D;
		}

		public PropertyMapping(string pdmKey, bool fromConfigurationName)
		{
			this.PdmKey = pdmKey;
			this.FromConfigurationName = fromConfigurationName;
			this.Orientation = OrientationType.CadToPdmOnly;
			this.TargetType = FileType._3D;
		}

		/// <summary>
		/// True for TwoWay and PdmToCadOnly; IsToPdm below is likewise true for TwoWay and
		/// CadToPdmOnly.
		/// </summary>
		public bool IsToCad
		{
			get
			{
				return Orientation != OrientationType.CadToPdmOnly;
			}
		}

		public bool IsToPdm
		{
			get
			{
				return Orientation != OrientationType.PdmToCadOnly;
			}
		}

		private bool IsTo2D
		{
			get
			{
				return TargetType != FileType._3D;
			}
		}

		private bool IsTo3D
		{
			get
			{
				return TargetType != FileType._2D;
			}
		}

		public bool IsMachingTargetType(Component.ComponentType componentType)
		{
			return IsMachingTargetType(componentType.ToString());
		}

		/// <summary>
		/// Drawings match when the target includes 2D and any other type matches when it includes
		/// 3D, so a _3D mapping gives false for ElDrawing.
		/// </summary>
		public bool IsMachingTargetType(string componentType)
		{
			return (componentType == Component.ComponentType.ElDrawing.ToString()) ? IsTo2D : IsTo3D;
		}
	}
}
