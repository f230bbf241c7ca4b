/*
 * Models one CAD component as a node in a graph, with the metadata tables and flags that describe
 * it, and provides static helpers for revision-numbered files such as "box.prt.3". Parent and
 * child links are kept on both ends by AddParent and RemoveParent, and plain references by
 * AddReference and RemoveReference. External references are one-sided and carry a status per
 * referenced file path. Serialization writes only the [DataMember] members. The OnDeserialized and
 * OnSerializing hooks rebuild the collections that are not serialized and save the child paths.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Linq;

namespace Elysium.ComponentLib
{
    /// <summary>
    /// Only the nine members marked [DataMember] are written. These are ComponentName, Type,
    /// Properties, UserAttributes, SourceSystemName, SourceCadFilePath, TargetCadFilePath,
    /// ChildComponentFilePathList and TranslationMode. All other lists and dictionaries are rebuilt
    /// empty in OnDeserialized.
    /// </summary>
    [DataContract]
    public class Component
    {
        public enum ComponentType
        {
            ElPart,
            ElAssembly,
            ElDrawing,
            ElSimulation,
            ElSimulationResults,
            Unknown,
        }

        public enum ComponentSubType
        {
            Unknown,
            GenericPart,
        }

        public class TranslationModeType
        {
            public const string Synchronized = "TS_SYNCHRONIZED";
            public const string NeedsUpdate = "TS_NEEDS_UPDATE";
            public const string New = "TS_NEW";
            /// <summary>
            /// Returns true for NeedsUpdate or New. It returns false for Synchronized and for any
            /// other string, including null.
            /// </summary>
            public static bool Updated(string type)
            {
                return type == NeedsUpdate || type == New;
            }
        }

        public enum RelatedFileType
        {
            AssemblyDesignTable,        // ADT
            PartDesignTable,            // PDT
            SimulationModel,            // Simulation Model
        }

        /// <summary>
        /// reference status in Creo
        /// </summary>
        public enum ExternalReferenceStatus
        {
            Unknown,                // undefined
            InContext,              // RefModelDesc_IN_CONTEXT = 1
            OutOfContext,           // RefModelDesc_OUT_OF_CONTEXT = 2
            Broken,                 // RefModelDesc_BROKEN = 3
            UnLoaded,               // RefModelDesc_UNLOADED  = 4
        }

        public class SuppressedComponent
        {
            public string FilePath { get; private set; }
            public string PreviousComponentName { get; private set; }
            public bool IsValidPreviousComponentName { get; private set; }
            public string ConfigurationA { get; private set; }

            /// <summary>
            /// The constructor is internal, so code outside this assembly can read these records
            /// but can't create them.
            /// </summary>
            internal SuppressedComponent(string filePath, string previousComponentName, bool isValidPreviousComponentName, string configName)
            {
                FilePath = filePath;
                PreviousComponentName = previousComponentName;
                IsValidPreviousComponentName = isValidPreviousComponentName;
                ConfigurationA = configName;
            }
        }

        [DataContract]
        public class ComponentAttribute
        {
            [DataMember]
            public string Type { get; private set; }
            [DataMember]
            public string Value { get; private set; }

            /// <summary>
            /// The constructor is internal, so outside callers get instances only through
            /// AddUserAttribute and AddConfigAttribute.
            /// </summary>
            internal ComponentAttribute(string type, string value)
            {
                Type = type;
                Value = value;
            }
        }

        #region Property
        /// <summary>
        /// Parents and Children are meant to mirror each other through AddParent and RemoveParent.
        /// Assigning a new list through the public setter skips that pairing.
        /// </summary>
        public List<Component> Parents { get; set; }
        public List<Component> Children { get; set; }
        public List<Component> References { get; set; }
        public List<Component> ExternalReferences { get; private set; }
        public List<Instance> Instances { get; private set; }
        /// <summary>
        /// Keyed by the SourceCadFilePath of the referenced component. AddExternalReference fills
        /// an entry, and SetExternalReferenceStatus can add or overwrite entries for any path.
        /// </summary>
        public Dictionary<string, ExternalReferenceStatus> ExternalReferenceStatuses { get; private set; }
        public List<SuppressedComponent> SuppressedChildren { get; set; }
        public List<string> Materials { get; set; }
        public Dictionary<string, RelatedFileType> RelatedFiles { get; set; }
        public bool Modified { get; set; }
        [DataMember]
        public string ComponentName { get; private set; }
        public string ConfigurationA { get; set; }
        public string ConfigurationB { get; set; }
        public string DefaultConfigurationName { get; set; }
        [DataMember]
        public ComponentType Type { get; internal set; }
        public ComponentType SecondaryType { get; set; }
        public ComponentSubType SubType { get; set; }
        [DataMember]
        public Dictionary<string, string> Properties { get; set; }
        /// <summary>
        /// Derived from the spec name, without extension or revision. For example, "C:\d\box.prt.3"
        /// gives "box". It is null when no source path is set.
        /// </summary>
        public string UserFileName { get { return (SourceCadFilePath != null) ? GetProeSpecName(SourceCadFilePath) : null; } }
        [DataMember]
        public Dictionary<string, ComponentAttribute> UserAttributes { get; set; }
        public Dictionary<string, ComponentAttribute> ConfigAttributes { get; set; }
        #endregion

        /// <summary>
        /// Assigning by key replaces any attribute already stored under the same key. The stored
        /// instance is returned so the caller can read it back.
        /// </summary>
        public ComponentAttribute AddUserAttribute(string key, string value, string type = "string")
        {
            UserAttributes[key] = new ComponentAttribute(type, value);
            return UserAttributes[key];
        }

        public ComponentAttribute AddConfigAttribute(string key, string value, string type = "string")
        {
            ConfigAttributes[key] = new ComponentAttribute(type, value);
            return ConfigAttributes[key];
        }

        [DataMember]
        public string SourceSystemName { get; private set; }

        [DataMember]
        public string SourceCadFilePath { get; private set; }

        public void SetSourceCadFilePath(string path)
        {
            SourceCadFilePath = path;
        }

        public  string OriginalCadFileName { get; set; }

        [DataMember]
        public string TargetCadFilePath { get; internal set; }

        [DataMember]
        internal List<string> ChildComponentFilePathList { get; set; }

        [DataMember]
        public string TranslationMode { get; set; }

        // 1.9.8とのEPF互換性保つ為に
        public string EpfName { get; set; }

        // Constructor
        public Component(string componentName, string componentType, string sourceSystemName, string sourceCadFilePath, string configurationA, string configurationB, string defaultConfigurationName, string translationMode)
        {
            ComponentType type = ComponentType.Unknown;
            // Enum.IsDefined with a string checks the exact, case-sensitive enum name. "ElPart"
            // maps to ElPart, while "elpart" or "Part" stays Unknown. A null string throws from
            // Enum.IsDefined.
            if (System.Enum.IsDefined(typeof(ComponentType), componentType))
            {
                type = (ComponentType)System.Enum.Parse(typeof(ComponentType), componentType);
            }
            Initialize(componentName, type, sourceSystemName, sourceCadFilePath, configurationA, configurationB, defaultConfigurationName, translationMode);
        }

        public Component(string componentName, ComponentType componentType, string sourceSystemName, string sourceCadFilePath, string configurationA, string configurationB, string defaultConfigurationName)
        {
            // Passing a null translation mode makes Initialize set TranslationMode to New for
            // every component built through this constructor.
            Initialize(componentName, componentType, sourceSystemName, sourceCadFilePath, configurationA, configurationB, defaultConfigurationName, null);
        }

        // Initializer
        private void Initialize(string componentName, ComponentType componentType, string sourceSystemName, string sourceCadFilePath, string configurationA, string configurationB, string defaultConfigurationName, string translationMode)
        {
            ComponentName = componentName;
            Type = componentType;
            SecondaryType = ComponentType.Unknown;
            SourceSystemName = sourceSystemName;
            SourceCadFilePath = sourceCadFilePath;

            // original cad file name
            try
            {
                // Path.GetFileName returns null for a null path. The catch turns an exception for
                // a malformed path into an empty name.
                OriginalCadFileName = Path.GetFileName(sourceCadFilePath);
            }
            catch
            {
                OriginalCadFileName = "";
            }
            
            ConfigurationA = configurationA;
            ConfigurationB = configurationB;
            DefaultConfigurationName = defaultConfigurationName;
            // The collections are created after the scalar fields. OnDeserialized calls the same
            // method, so both paths start with the same empty containers.
            InitializeCollections();
            if (translationMode == null)
            {
                TranslationMode = TranslationModeType.New;
            }
            else
            {
                TranslationMode = translationMode;
            }
        }

        private void InitializeCollections()
        {
            Parents = new List<Component>();
            Children = new List<Component>();
            References = new List<Component>();
            ExternalReferences = new List<Component>();
            Instances = new List<Instance>();
            ExternalReferenceStatuses = new Dictionary<string, ExternalReferenceStatus>();
            SuppressedChildren = new List<SuppressedComponent>();
            Materials = new List<string>();
            RelatedFiles = new Dictionary<string, RelatedFileType>();
            Properties = new Dictionary<string, string>();
            UserAttributes = new Dictionary<string, ComponentAttribute>();
            ConfigAttributes = new Dictionary<string, ComponentAttribute>();
        }

        /// <summary>
        /// Data contract deserialization does not run a constructor, so members without
        /// [DataMember] arrive null. This hook rebuilds them, keeping only the two serialized
        /// dictionaries.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            var properties = Properties;
            var userAttributes = UserAttributes;
            // Properties and UserAttributes are saved first because InitializeCollections replaces
            // them with empty ones. The ?? restores the deserialized value, or keeps the new empty
            // one if it arrived null.
            InitializeCollections();
            Properties = properties ?? Properties;
            UserAttributes = userAttributes ?? UserAttributes;
            // After loading, the "UserFileName" property is set to the component name, overwriting
            // any value under that key.
            Properties["UserFileName"] = ComponentName;
        }

        [OnSerializing]
        void OnSerializing(StreamingContext context)
        {
            // Children is not serialized, so each child's source path is copied into this
            // serialized list just before writing.
            ChildComponentFilePathList = Children.Select(child => child.SourceCadFilePath).ToList();
        }

        // Relation
        public bool AddParent(Component parent)
        {
            // The link is kept on both ends. Duplicates are not checked, so adding the same parent
            // twice lists it twice on each side.
            Parents.Add(parent);
            parent.Children.Add(this);
            return true;
        }

        public bool RemoveParent(Component parent)
        {
            // List.Remove drops only the first match on each side, and the method returns true
            // whether or not anything was removed.
            Parents.Remove(parent);
            parent.Children.Remove(this);
            return true;
        }

        public bool AddReference(Component reference)
        {
            // The reference is recorded symmetrically: after A.AddReference(B), each lists the
            // other. There is no duplicate check.
            References.Add(reference);
            reference.References.Add(this);
            return true;
        }

        public bool RemoveReference(Component reference)
        {
            References.Remove(reference);
            reference.References.Remove(this);
            return true;
        }

        public bool AddExternalReference(Component reference)
        {
            // The duplicate check uses List.Contains. Component does not override Equals here, so
            // it matches the same object, not an equal path.
            if (ExternalReferences.Contains(reference))
            {
                return false;
            }
            ExternalReferences.Add(reference);
            // The status is keyed by the reference's source path, so a null SourceCadFilePath
            // throws from the dictionary.
            ExternalReferenceStatuses[reference.SourceCadFilePath] = ExternalReferenceStatus.InContext;
            return true;
        }

        public bool ReplaceExternalReference(Component removedReference, Component addedReference)
        {
            // Only references with the same source path can be swapped. Because the status key is
            // that path, the existing ExternalReferenceStatuses entry stays valid.
            if (removedReference.SourceCadFilePath != addedReference.SourceCadFilePath)
            {
                return false;
            }
            ExternalReferences.Remove(removedReference);
            // The new reference is added even if the removed one was not in the list.
            ExternalReferences.Add(addedReference);
            return true;
        }

        public bool AddInstance(Instance instance)
        {
            // Duplicate detection depends on Instance's equality, which is inherited through
            // Relation.
            if (Instances.Contains(instance))
            {
                return false;
            }
            Instances.Add(instance);
            return true;
        }

        public void SetExternalReferenceStatus(string filePath, ExternalReferenceStatus eStatus)
        {
            ExternalReferenceStatuses[filePath] = eStatus;
        }

        /// <summary>
        /// This keeps the revision suffix, unlike UserFileName. For example, "box.prt.3" gives
        /// "box.prt.3".
        /// </summary>
        public string FileName { get { return SourceCadFilePath != null ? Path.GetFileName(SourceCadFilePath) : null; } }

        // [2014/01/22 from Compare UI Proxy]
        public static string GenerateNextRevisionNumberProeFilePath(string filePath, out int revisionNumber)
        {
            // For example, if the folder holds box.prt.1 and box.prt.4, the latest revision is 4,
            // so this returns "<dir>\box.prt.5" with revisionNumber 5. With no revisioned files
            // the latest is 0, giving ".1".
            int latestRevisionNumber = 0;
            FindLatestProeFile(filePath, out latestRevisionNumber);
            revisionNumber = latestRevisionNumber + 1;
            return Path.Combine(Path.GetDirectoryName(filePath),
                GetProeFileNameWithoutRevision(filePath) + "." + revisionNumber.ToString());
        }

        // [2014/01/24] public for SourceCopyAction
        public static string FindLatestProeFile(string filePath, out int latestRevision)
        {
            string latestProeFile;
            // The list of matching files is discarded here; only the out values are used.
            CollectProeVersionedFile(filePath, out latestRevision, out latestProeFile);
            return latestProeFile;
        }

        public static string GetProeFileNameWithoutRevision(string filePath)
        {
            // "box.prt.3" has extension ".3", so the result is "box.prt". "box.prt" has no
            // revision, so the whole file name is returned.
            if (IsProeFilePathWithRevision(filePath))
            {
                return Path.GetFileNameWithoutExtension(filePath);
            }
            return Path.GetFileName(filePath);
        }

        public static string GetProeFilePathWithoutRevision(string filePath)
        {
            if (IsProeFilePathWithRevision(filePath))
            {
                // The directory is kept and only the revision extension is dropped. For example,
                // "C:\d\box.prt.3" gives "C:\d\box.prt".
                return Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath));
            }
            return filePath;
        }

        public static string GetProeSpecName(string filePath)
        {
            if (IsProeFilePathWithRevision(filePath))
            {
                // Two extensions are stripped for a revisioned name: "box.prt.3" becomes "box.prt"
                // and then "box". An unrevisioned "box.prt" loses one extension and also becomes
                // "box".
                return Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(filePath));
            }
            return Path.GetFileNameWithoutExtension(filePath);
        }

        public static int GetProeFileRevision(string filePath)
        {
            // The digits after the last dot form the revision. For example, "box.prt.12" gives 12,
            // and "box.prt" gives -1.
            var match = Regex.Match(filePath, @"\.(\d+)$");
            if (match.Success)
            {
                return int.Parse(match.Groups[1].Value);
            }
            return -1;
        }

        public static bool IsProeFilePathWithRevision(string filePath)
        {
            // Only the extension is tested, so "box.prt.3" matches and "box.prt" does not.
            return Regex.IsMatch(Path.GetExtension(filePath), @"\.\d+");
        }

        public static List<string> CollectProeVersionedFile(string filePath)
        {
            int latestRevision;
            string latestProeFile;
            // Public form that returns only the matching file list and discards the latest
            // revision and path.
            return CollectProeVersionedFile(filePath, out latestRevision, out latestProeFile);
        }

        // Collect proe versioned files.
        private static List<string> CollectProeVersionedFile(string filePath, out int latestRevision, out string latestProeFile)
        {
            // Files are matched on both spec name and file name without revision, so the whole
            // revision family of one file is gathered.
            var proeFileList = new List<string>();
            var specName = GetProeSpecName(filePath);
            var fileName = GetProeFileNameWithoutRevision(filePath);
            var revision = 0;
            var dirPath = Path.GetDirectoryName(filePath);
            // Check each proe versioned file.
            Directory.GetFiles(dirPath, specName + "*").ToList().FindAll(path => IsProeFilePathWithRevision(path)).ForEach(path =>
            {
                // The "box*" search pattern also returns files such as box2.prt.1 or box.asm.2.
                // These are rejected here because their spec name or base name differs, compared
                // case-insensitively.
                if (string.Compare(GetProeSpecName(path), specName, true) == 0
                    && string.Compare(GetProeFileNameWithoutRevision(path), fileName, true) == 0)
                {
                    proeFileList.Add(path);
                    var currentRevision = GetProeFileRevision(path);
                    // The revision starts at 0 and only a strictly higher one wins. filePath is
                    // reassigned to the newest match, so later steps work from that path.
                    if (currentRevision > revision)
                    {
                        revision = currentRevision;
                        filePath = path; // latest proe file
                    }
                }
            });
            // Check latest proe file (.prt, .asm, .drw).
            var oldFile = GetProeFilePathWithoutRevision(filePath);
            // Uses the unrevisioned path of the latest match, or of the input when none matched.
            // If that file exists, it is appended last.
            if (File.Exists(oldFile))
            {
                proeFileList.Add(oldFile);
            }
            // With no revisioned files, the latest revision is 0 and the latest file is the input
            // path itself.
            latestRevision = revision;
            latestProeFile = filePath;
            return proeFileList;
        }
    }
}
