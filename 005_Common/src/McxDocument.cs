/*
 * Turns an MCX package (XML with a Package root and a ComponentArray of Component elements) into a
 * graph of Component objects indexed by source CAD file path, and builds new packages from
 * components. LoadMcx reads the component elements in three passes: create components, then link
 * references and instances, then read user attributes. After that it picks the root component,
 * retypes simulation files and can prune SolidWorks virtual-part entries. Two maps are kept in
 * step: one main component per path and one component per configuration per path; AddComponent,
 * UpdateMultipleComponents, RemoveComponent and Merge all update both. Writing starts with
 * CreateMcxSkeleton, then AddComponentToMcx once per component, then AddSimulationToMcx to fill an
 * empty Simulation element left by an earlier call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using System.Collections.Specialized;
using System.IO;

namespace Elysium.ComponentLib
{
    /// <summary>
    /// Only the DataMember properties are serialized; the path maps and the incompletely-loaded
    /// sets are not, so OnDeserialized rebuilds the maps from ComponentList.
    /// </summary>
    [DataContract]
    public class McxDocument
    {
        /// <summary>
        /// Path key of the root component; TopComponent looks it up in
        /// SourceCadFilePathToComponent. LoadMcx leaves it empty when no component matches the
        /// package's TopComponentName.
        /// </summary>
        [DataMember]
        public string TopComponentFilePath { get; private set; }
        /// <summary>
        /// Raw SourceSystemName attribute of the package root, kept as read and not parsed into a
        /// name and version.
        /// </summary>
        [DataMember]
        public string OriginalCadName { get; private set; }
        /// <summary>
        /// Copied from the package's TargetSystemName attribute; IsCapturer and IsBuilder are
        /// derived from it.
        /// </summary>
        [DataMember]
        public string TargetSystemName { get; private set; }
        /// <summary>
        /// Base folder LoadMcx uses to resolve TargetRelativePath and external file names.
        /// </summary>
        [DataMember]
        public string OutputDirectory { get; private set; }

        // sourceCadFilePath (with different configs) => only one components
        // used for relations including parent/child and refrence/evidence
        public Dictionary<string, Component> SourceCadFilePathToComponent { get; set; }

        // sourceCadFilePath (with different configs) => many components (one component  per config)
        // self inclusive
        public Dictionary<string, List<Component>> SourceCadFilePathToMultipleComponents { get; set; }

        // EPFName(Defined in UETB HostCadCopyMap)  => mean exploded view part(SubType: ElExplodedPart) 
        public Dictionary<string, Component> EPFNameToComponent { get; private set; }

        /// <summary>
        /// These four sorted dictionaries act as sorted sets: only the keys matter, every value is
        /// an empty string, and a repeated key collapses into one entry.
        /// </summary>
        public SortedDictionary<string, string> FileIncompletelyLoaded { get; private set; }
        public SortedDictionary<string, string> DrawingIncompletelyLoaded { get; private set; }
        /// <summary>
        /// Besides the $PdmComponentIncompletelyLoaded values, LoadMcx also stores formatted
        /// messages here for FEM parts whose master or idealized part attribute is empty.
        /// </summary>
        public SortedDictionary<string, string> ComponentIncompletelyLoaded { get; private set; }
        public SortedDictionary<string, string> InstanceIncompletelyLoaded { get; private set; }

        /// <summary>
        /// The only component collection that is serialized; LoadMcx does not fill it, so it is set
        /// by callers before serialization.
        /// </summary>
        [DataMember]
        public List<Component> ComponentList { get; set; }

        /// <summary>
        /// Every map starts empty so AddComponent and lookups work on a new instance; LoadMcx then
        /// replaces all of them through its object initializer.
        /// </summary>
        public McxDocument()
        {
            // Add only when loaded component from MCX 
            SourceCadFilePathToComponent = new Dictionary<string, Component>();
            SourceCadFilePathToMultipleComponents = new Dictionary<string, List<Component>>();
            EPFNameToComponent = new Dictionary<string, Component>();

            FileIncompletelyLoaded = new SortedDictionary<string, string>();
            DrawingIncompletelyLoaded = new SortedDictionary<string, string>();
            ComponentIncompletelyLoaded = new SortedDictionary<string, string>();
            InstanceIncompletelyLoaded = new SortedDictionary<string, string>();
        }

        /// <summary>
        /// DataContractSerializer does not run the constructor, so the two path maps would be null
        /// here; they are rebuilt from ComponentList, and parent links are restored from each
        /// component's child path list.
        /// </summary>
        [OnDeserialized()]
        private void OnDeserialized(StreamingContext context)
        {
            // Add only when loaded component from MCX 
            SourceCadFilePathToComponent = new Dictionary<string, Component>();
            SourceCadFilePathToMultipleComponents = new Dictionary<string, List<Component>>();

            // Registration and parent linking are two separate passes so that a child listed after
            // its parent is already in the map when links are made.
            if (ComponentList != null)
            {
                // Add component 
                ComponentList.ForEach(component =>
                {
                    AddComponent(component);
                });

                // Set parent 
                ComponentList.ForEach(component =>
                {
                    component.ChildComponentFilePathList.ForEach(childComponentFilePath =>
                    {
                        // A child path that is not a key of the map is skipped silently, so no
                        // parent link is made for it.
                        if (SourceCadFilePathToComponent.ContainsKey(childComponentFilePath))
                        {
                            SourceCadFilePathToComponent[childComponentFilePath].AddParent(component);
                        }
                    });
                });
            }
        }

        /// <summary>
        /// The main-component map is last-write-wins per path, while the per-configuration list
        /// keeps one entry per ConfigurationA value.
        /// </summary>
        public void AddComponent(Component component)
        {
            SourceCadFilePathToComponent[component.SourceCadFilePath] = component;
            UpdateMultipleComponents(SourceCadFilePathToMultipleComponents, component);
        }

        /// <summary>
        /// Keeps at most one component per ConfigurationA value in each path's list. A newcomer
        /// replaces any entry with the same configuration; if there is none, it is appended. The
        /// first component seen for a path creates the list.
        /// </summary>
        private static void UpdateMultipleComponents(Dictionary<string, List<Component>> sourceCadFilePathToMultipleComponents, Component component)
        {
            List<Component> components;
            if (sourceCadFilePathToMultipleComponents.TryGetValue(component.SourceCadFilePath, out components))
            {
                // Example: the list for "a.sldprt" holds [Default]; adding another Default removes
                // the old one and appends the new one, giving [Default]; adding Long gives
                // [Default, Long]. Adding the same object again also ends with one copy.
                if (components.Exists(comp => comp.ConfigurationA == component.ConfigurationA))
                {
                    // remove component on same configuration e.g. Oliginal CAD is assembly => remove by Solidworks Document
                    components.RemoveAll(comp => comp.ConfigurationA == component.ConfigurationA);
                }
                components.Add(component);
            }
            else
            {
                sourceCadFilePathToMultipleComponents[component.SourceCadFilePath] = new List<Component>() { component };
            }
        }

        /// <summary>
        /// Returns null when TopComponentFilePath has no entry in the main-component map, for
        /// example after that path was removed or merged away.
        /// </summary>
        public Component TopComponent
        {
            get
            {
                Component component;
                if (SourceCadFilePathToComponent.TryGetValue(TopComponentFilePath, out component))
                {
                    return component;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match; any other value, including an empty one, makes the document
        /// a builder.
        /// </summary>
        public bool IsCapturer
        {
            get 
            {
                return TargetSystemName == "ENF";
            }
        }

        public bool IsBuilder
        {
            get
            { 
                return !IsCapturer;
            }
        }

        /// <summary>
        /// Pre-order depth-first walk: the action sees each node with its parent before any of its
        /// children, and the root is passed with a null parent. A component reached through several
        /// parents is visited once per path, and recursion depth equals tree depth.
        /// </summary>
        public void TraverseComponentTree(Action<Component, Component> action, Component child = null, Component parent = null)
        {
            if (child == null)
            {
                child = TopComponent;
            }

            action(child, parent);

            // Only Children links are followed; references and external references are not
            // traversed.
            child.Children.ForEach(childChild =>
            {
                TraverseComponentTree(action, childChild, child);
            });
        }

        /// <summary>
        /// Reads a package in three passes over the same Component node list. Pass one creates
        /// every component and any simulation or results components. Pass two links references and
        /// instances and can merge entries that share a file. Pass three reads user attributes for
        /// incomplete-load flags, design tables, materials, external references and suppressed
        /// children. The root is then chosen, .sim/.fem files are retyped and, for SolidWorks,
        /// virtual parts may be removed.
        /// </summary>
        public static McxDocument LoadMcx(XmlDocument inputDoc, string nxAttributeKeyToDetectDrawing, string outputDirectory, string systemName)
        {
            // ComponentList is not set => nulll

            var topComponentName = inputDoc.DocumentElement.GetAttribute("TopComponentName");
            var originalCadName = inputDoc.DocumentElement.GetAttribute("SourceSystemName");
            // When the caller gives no system name, it is derived from the package's
            // SourceSystemName attribute by taking the parsed name without its version.
            if (string.IsNullOrEmpty(systemName))
            {
                systemName = ConvertSourceSystemName(originalCadName);
            }
            var targetSystemName = inputDoc.DocumentElement.GetAttribute("TargetSystemName");

            string attributeKeyToDetectDrawing = "";
            // Drawing detection by attribute key is only turned on for NX sources; for other
            // systems the key stays empty and the drawing type swap in pass three is skipped.
            if (SourceSystemName.IsNXSourceSystemName(systemName))
            {
                attributeKeyToDetectDrawing = nxAttributeKeyToDetectDrawing;
            }

            // Absolute XPath, so only Component elements directly under Package/ComponentArray
            // count; nested reference Component elements are not picked up here.
            var componentNodeList = inputDoc.DocumentElement.SelectNodes("/Package/ComponentArray/Component");
            // The name-and-type map is how passes two and three find components, since the XML
            // refers to components by Name and Type and not by path.
            var componentNameToComponent = new Dictionary<ComponentNameAndType, Component>();
            var sourceCadFilePathToComponent = new Dictionary<string, Component>();
            var sourceCadFilePathToMultipleComponents = new Dictionary<string, List<Component>>();
            var epfNameToComponent = new Dictionary<string, Component>();

            // add component
            foreach (XmlElement componentElem in componentNodeList)
            {
                string sourceCadFileName = componentElem.GetAttribute("SourceCADFileName");

                // for ProE
                XmlNode nodeFilename = componentElem.SelectSingleNode("./UserAttributeArray/UserAttribute/Name[@value='$ComponentExternalFileName']");

                // If the $ComponentExternalFileName attribute has a non-empty value, the source
                // path becomes that file name placed under outputDirectory, and the
                // SourceCADFileName attribute is ignored.
                if (nodeFilename != null)
                {
                    string dummyKey, externalReferenceFileName;
                    GetUserAttributeInfo(nodeFilename.ParentNode, out dummyKey, out externalReferenceFileName);
                    if (!string.IsNullOrEmpty(externalReferenceFileName))
                    {
                        sourceCadFileName = Path.Combine(outputDirectory, externalReferenceFileName);
                    }
                }

                string epfName = componentElem.GetAttribute("EPFName");

                // attribute
                string name = componentElem.GetAttribute("Name");
                string configA = componentElem.GetAttribute("ConfigurationA");
                string configB = componentElem.GetAttribute("ConfigurationB");
                string defaultConfigurationName = componentElem.GetAttribute("DefaultConfigurationName");
                string type = componentElem.GetAttribute("Type");

                // Kept as null when the attribute is absent, which differs from the empty string
                // GetAttribute returns for the other attributes.
                string translationMode = componentElem.HasAttribute("TranslationMode") ? componentElem.GetAttribute("TranslationMode") : null;

                Component component = new Component(name, type, systemName, sourceCadFileName, configA, configB, defaultConfigurationName, translationMode);
                if (outputDirectory != null)
                {
                    var targetRelativePath = componentElem.GetAttribute("TargetRelativePath");
                    if (!string.IsNullOrEmpty(targetRelativePath))
                    {
                        // Example: with outputDirectory "D:\out" and TargetRelativePath
                        // ".\sub\a.prt", the leading ".\" is cut so the target becomes
                        // "D:\out\sub\a.prt".
                        if (targetRelativePath.StartsWith(".\\"))
                        {
                            component.TargetCadFilePath = Path.Combine(outputDirectory, targetRelativePath.Substring(2));
                        }
                        else
                        {
                            component.TargetCadFilePath = Path.Combine(outputDirectory, targetRelativePath);
                        }
                    }
                }
                // Copies the element's XML attributes, Modified flag and user attributes onto the
                // component before the $PdmGenericPart check below, which needs those user
                // attributes.
                UpdateComponentAttribute(component, componentElem);
                // Only the presence of the key matters; its value is not read.
                if (component.UserAttributes.ContainsKey("$PdmGenericPart"))
                {
                    component.SubType = Component.ComponentSubType.GenericPart;
                }

                // Duplicate Name/Type pairs or duplicate paths overwrite earlier entries silently,
                // so the last element in the array wins in both maps.
                var componentNameAndType = new ComponentNameAndType(name, type);
                componentNameToComponent[componentNameAndType] = component;
                sourceCadFilePathToComponent[sourceCadFileName] = component;
                UpdateMultipleComponents(sourceCadFilePathToMultipleComponents, component);

                if (!string.IsNullOrEmpty(epfName))
                {
                    component.EpfName = epfName;
                    epfNameToComponent[epfName] = component;
                }

                // A Simulation child creates extra components that are not in the ComponentArray:
                // one simulation component and, optionally, one results component.
                XmlElement simulationElem = (XmlElement)componentElem.SelectSingleNode("./Simulation");
                if (simulationElem != null)
                {
                    var simName = simulationElem.GetAttribute("Name");
                    var simSourceCadFileName = simulationElem.GetAttribute("SourceCADFileName");
                    if (!string.IsNullOrEmpty(simName) && !string.IsNullOrEmpty(simSourceCadFileName))
                    {
                        Component simulationComponent = new Component(simName, Component.ComponentType.ElSimulation.ToString(), systemName, simSourceCadFileName, null, null, null, translationMode);
                        UpdateComponentAttribute(simulationComponent, simulationElem);
                        simulationComponent.AddUserAttribute("$ComponentPartNumber", simName, "string");

                        // add
                        sourceCadFilePathToComponent[simSourceCadFileName] = simulationComponent;
                        UpdateMultipleComponents(sourceCadFilePathToMultipleComponents, simulationComponent);
                        // The simulation becomes the parent of the model component, so it sits
                        // above the model in the tree; later root selection climbs to this parent.
                        component.AddParent(simulationComponent);

                        // results
                        var resName = simulationElem.GetAttribute("ResultsName");
                        var resSourceCadFileName = simulationElem.GetAttribute("ResultsSourceCADFileName");
                        if (!string.IsNullOrEmpty(resName) && !string.IsNullOrEmpty(resSourceCadFileName))
                        {
                            Component resComponent = new Component(resName, Component.ComponentType.ElSimulationResults.ToString(), systemName, resSourceCadFileName, null, null, null, translationMode);
                            resComponent.AddUserAttribute("$ComponentPartNumber", resName, "string");
                            // The results component gets only the part-number attribute, not the
                            // Simulation element's attributes, and hangs under the simulation
                            // component.
                            resComponent.AddParent(simulationComponent);

                            // add
                            sourceCadFilePathToComponent[resSourceCadFileName] = resComponent;
                            UpdateMultipleComponents(sourceCadFilePathToMultipleComponents, resComponent);
                        }
                    }
                }
            }

            // add reference component or extra component
            foreach (XmlElement componentElem in componentNodeList)
            {
                // Pass two: every component is already registered, so references and instances can
                // be resolved through the name-and-type map.
                string name = componentElem.GetAttribute("Name");
                string type = componentElem.GetAttribute("Type");

                var componentNameAndType = new ComponentNameAndType(name, type);
                // Every Name/Type used here and in the ReferenceComponents and Instance lookups
                // below has to exist in the array; the dictionary indexer throws
                // KeyNotFoundException otherwise.
                Component relatedComponent = componentNameToComponent[componentNameAndType];

                // reference
                foreach (XmlElement refElem in componentElem.SelectNodes("./ReferenceComponents/Component"))
                {
                    var refName = refElem.GetAttribute("Name");
                    var refType = refElem.GetAttribute("Type");

                    var refComponentNameAndType = new ComponentNameAndType(refName, refType);
                    Component refComponent = componentNameToComponent[refComponentNameAndType];

                    // original file name
                    if (string.Equals(refComponent.SourceCadFilePath, relatedComponent.SourceCadFilePath, StringComparison.OrdinalIgnoreCase))
                    {
                        // replace entry
                        sourceCadFilePathToComponent[refComponent.SourceCadFilePath] = relatedComponent;
                        // When the referenced component lives in the same file (path compared
                        // without case), the referencing component takes over that file's entries.
                        // It adopts the referenced path's exact spelling and replaces the
                        // same-configuration entry in the per-configuration list. The referenced
                        // Name/Type key is also redirected to it, so later lookups by that key
                        // resolve to the takeover component.
                        relatedComponent.SetSourceCadFilePath(refComponent.SourceCadFilePath);
                        UpdateMultipleComponents(sourceCadFilePathToMultipleComponents, relatedComponent);
                        componentNameToComponent[refComponentNameAndType] = relatedComponent;

                        // overwrite children
                        refComponent.Children.ForEach(child =>
                        {
                            relatedComponent.AddReference(child);
                        });

                        // Records what the file originally was; pass three can swap Type and
                        // SecondaryType back for NX drawings.
                        relatedComponent.SecondaryType = refComponent.Type;
                        continue;
                    }

                    // different name
                    if (relatedComponent.Type == Component.ComponentType.ElDrawing && (refComponent.Type == Component.ComponentType.ElAssembly || refComponent.Type == Component.ComponentType.ElPart))
                    {
                        // For a drawing that points at a model in a different file, the link is
                        // stored the other way round: the model gets the drawing as a reference.
                        refComponent.AddReference(relatedComponent);
                        continue;
                    }

                    // Any other cross-file reference is kept as an external reference from this
                    // component to the referenced one.
                    relatedComponent.AddExternalReference(refComponent);

                }

                // instance
                foreach (XmlElement instanceElem in componentElem.GetElementsByTagName("Instance"))
                {
                    // Ref carries a four-character suffix written by AddComponentToMcx. Example:
                    // "Bolt:_P_" has length 8, so the name is the first 4 characters "Bolt" and
                    // the character at index 6 is 'P', which selects ElPart.
                    var instanceRef = instanceElem.GetAttribute("Ref");
                    var instanceRefLength = instanceRef.Length;
                    var instanceName = instanceRef.Substring(0, instanceRefLength - 4);

                    string instanceType;
                    // Any letter other than A or P gives Unknown, and the lookup below then needs
                    // a component registered with type Unknown.
                    switch (instanceRef[instanceRefLength-2])
                    {
                        case 'A':
                            instanceType = Component.ComponentType.ElAssembly.ToString();
                            break;
                        case 'P':
                            instanceType = Component.ComponentType.ElPart.ToString();
                            break;
                        default:
                            instanceType = Component.ComponentType.Unknown.ToString();
                            break;
                    }

                    var instanceNameAndType = new ComponentNameAndType(instanceName, instanceType);
                    Component instanceComponent = componentNameToComponent[instanceNameAndType];

                    // With several XForm children the last Elements value wins; an Instance with
                    // no XForm, or an empty one, gets XFormDefaultValue.
                    string xForm = null;
                    foreach (XmlElement xFormElem in instanceElem.SelectNodes("./XForm"))
                    {
                        xForm = xFormElem.GetAttribute("Elements");
                    }
                    if (string.IsNullOrEmpty(xForm))
                    {
                        xForm = McxDocument.XFormDefaultValue;
                    }

                    // The instance record is added before the self-reference check, so even a self
                    // instance stays in the component's instance list.
                    Instance instanceRelation = new Instance(instanceElem.GetAttribute("UserName"), xForm, relatedComponent, instanceComponent);
                    relatedComponent.AddInstance(instanceRelation);

                    // check if it referes it self, check it with the source file name
                    if (string.Equals(instanceComponent.SourceCadFilePath, relatedComponent.SourceCadFilePath, StringComparison.OrdinalIgnoreCase))
                    {
                        // An instance that points at its own file (case-insensitive path match)
                        // gives no parent link; instead this component is re-registered as the
                        // file's main entry and the instance's Name/Type key is redirected to it.
                        sourceCadFilePathToComponent[relatedComponent.SourceCadFilePath] = relatedComponent;
                        UpdateMultipleComponents(sourceCadFilePathToMultipleComponents, relatedComponent);
                        componentNameToComponent[instanceNameAndType] = relatedComponent;
                    }
                    else
                    {
                        // Normal case: the instance target becomes a child of the component that
                        // holds the instance.
                        instanceComponent.AddParent(relatedComponent);
                    }
                }
            }

            // UserAttribute
            var fileIncompletelyLoaded = new SortedDictionary<string, string>();
            var drawingIncompletelyLoaded = new SortedDictionary<string, string>();
            var componentIncompletelyLoaded = new SortedDictionary<string, string>();
            var instanceIncompletelyLoaded = new SortedDictionary<string, string>();

            foreach (XmlElement componentElem in componentNodeList)
            {
                // Pass three reads user attributes; the four sets above collect incomplete-load
                // flags from every element before any component lookup.
                var name = componentElem.GetAttribute("Name");
                var type = componentElem.GetAttribute("Type");
                // GetElementsByTagName searches all descendants, so attributes under a nested
                // Simulation element are included here, unlike UpdateComponentAttribute, which
                // reads only direct UserAttributeArray children.
                var userAttributeNodeList = componentElem.GetElementsByTagName("UserAttribute");

                // IncompletelyLoaded
                for (int i = 0; i < userAttributeNodeList.Count; i++)
                {
                    string attrKey, attrValue;
                    GetUserAttributeInfo(userAttributeNodeList[i], out attrKey, out attrValue);
                    if (attrKey == "$PdmFileIncompletelyLoaded")
                    {
                        fileIncompletelyLoaded[attrValue] = "";
                    }
                    else if (attrKey == "$PdmDftViewIncompletelyLoaded")
                    {
                        // Drawing view flags are keyed by the component's own name; the other
                        // three flags are keyed by the attribute value.
                        drawingIncompletelyLoaded[name] = "";
                    }
                    else if (attrKey == "$PdmComponentIncompletelyLoaded")
                    {
                        componentIncompletelyLoaded[attrValue] = "";
                    }
                    else if (attrKey == "$PdmInstanceIncompletelyLoaded")
                    {
                        instanceIncompletelyLoaded[attrValue] = "";
                    }
                }

                var componentNameAndType = new ComponentNameAndType(name, type);
                Component component;
                // If the Name/Type no longer resolves, the component is skipped for everything
                // below, though its incomplete-load flags were already recorded.
                if (!componentNameToComponent.TryGetValue(componentNameAndType, out component))
                {
                    continue;
                }

                // external reference
                bool refFileIsCAD = false;
                // These lists are matched by position: the i-th path goes with the i-th status,
                // default configuration name and all-configuration string, in the order the
                // attributes appear.
                List<string> refCadFilePathList = new List<string>();
                List<long> refCadStatusList = new List<long>();
                List<string> refCadDefaultConfigNameList = new List<string>();
                List<string> refCadAllConfigNamesList = new List<string>();

                List<string> usePartNumberList = new List<string>();
                List<string> suppressedPartNumberList = new List<string>();
                List<string> suppressedPreviousConfigList = new List<string>();
                List<string> suppressedConfigList = new List<string>();

                for (int i = 0; i < userAttributeNodeList.Count; i++)
                {
                    // A second scan of the same attributes, now with the component known, so
                    // per-component data can be attached.
                    string attrKey, attrValue;
                    GetUserAttributeInfo(userAttributeNodeList[i], out attrKey, out attrValue);
                    if (attrKey == "$ExternalReference" || attrKey == "$PdmExternalReference")
                    {
                        refCadFilePathList.Add(attrValue);
                    }
                    else if (attrKey == "$ExternalReferenceStatus" || attrKey == "$PdmExternalReferenceStatus")
                    {
                        // A status that does not parse is stored as -1, the same value as the
                        // first status case below.
                        long status = -1;
                        if (long.TryParse(attrValue, out status))
                        {
                            refCadStatusList.Add(status);
                        }
                        else
                        {
                            refCadStatusList.Add(-1);
                        }
                    }
                    else if (attrKey == "$ExternalReferenceDefaultConfigName")
                    {
                        refCadDefaultConfigNameList.Add(attrValue);
                    }
                    else if (attrKey == "$ExternalReferenceAllConfigNames")
                    {
                        refCadAllConfigNamesList.Add(attrValue);
                    }
                    else if (attrKey == "$PdmDesignTable" && i + 1 < userAttributeNodeList.Count)
                    {
                        // A design table counts only if the very next UserAttribute is
                        // $PdmDesignTablePathName with a value whose first backslash-separated
                        // segment equals this component's $ComponentPartNumber; otherwise the
                        // entry is skipped.
                        string keyOfPathName, valueOfPathName;
                        GetUserAttributeInfo(userAttributeNodeList[i + 1], out keyOfPathName, out valueOfPathName);

                        if (keyOfPathName != "$PdmDesignTablePathName" || string.IsNullOrEmpty(valueOfPathName))
                            continue;

                        // Example: a path name "P100\tables\dt.xls" gives "P100", which has to
                        // match the part number exactly; a value with no backslash is compared
                        // whole.
                        var designTablePartNumber = valueOfPathName.Split('\\').ElementAt(0);
                        Component.ComponentAttribute componentAttribute;
                        if (!component.UserAttributes.TryGetValue("$ComponentPartNumber", out componentAttribute))
                            continue;

                        if (designTablePartNumber != componentAttribute.Value)
                            continue;

                        // The design table file (the $PdmDesignTable value) is recorded only for
                        // parts and assemblies; other types ignore it.
                        switch (component.Type)
                        {
                            case Component.ComponentType.ElPart:
                                component.RelatedFiles[attrValue] = Component.RelatedFileType.PartDesignTable;
                                break;

                            case Component.ComponentType.ElAssembly:
                                component.RelatedFiles[attrValue] = Component.RelatedFileType.AssemblyDesignTable;
                                break;
                        }
                    }
                    else if (attrKey == "$PdmSuppressedComponent")
                    {
                        suppressedPartNumberList.Add(attrValue);
                    }
                    else if (attrKey == "$PdmSuppressedPreviousComponent")
                    {
                        suppressedPreviousConfigList.Add(attrValue);
                    }
                    else if (attrKey == "$PdmSuppressedConfigName")
                    {
                        suppressedConfigList.Add(attrValue);
                    }
                    else if (attrKey == "$PdmMaterialName")
                    {
                        // A material name that is also a registered file path is not added as a
                        // material.
                        if (!sourceCadFilePathToComponent.Keys.Contains(attrValue))
                        {
                            component.Materials.Add(attrValue);
                        }
                    }
                    else if (attrKey == "$PdmFemMasterCadPart")
                    {
                        // An empty FEM master part value is reported through a resource message
                        // formatted with the component name; a non-empty value is not stored.
                        if (string.IsNullOrEmpty(attrValue))
                        {
                            componentIncompletelyLoaded[string.Format(Properties.Resources.FemMasterCadPart, name)] = "";
                        }
                    }
                    else if (attrKey == "$PdmFemIdealizedPart")
                    {
                        // An empty idealized part is reported as incomplete; otherwise the file is
                        // recorded as the component's simulation model.
                        if (string.IsNullOrEmpty(attrValue))
                        {
                            componentIncompletelyLoaded[string.Format(Properties.Resources.FemIdealizedPart, name)] = "";
                        }
                        else
                        {
                            component.RelatedFiles.Add(attrValue, Component.RelatedFileType.SimulationModel);
                        }
                    }
                    else if (string.Equals(attrKey, attributeKeyToDetectDrawing, StringComparison.OrdinalIgnoreCase))
                    {
                        // Finding the detection key marks the component as a real drawing. An NX
                        // ElDrawing without it has Type and SecondaryType swapped below, going
                        // back to the type recorded in pass two.
                        refFileIsCAD = true;
                    }
                }

                // frontclass cannot be reference 
                if (!string.IsNullOrEmpty(attributeKeyToDetectDrawing) && !refFileIsCAD && component.Type == Component.ComponentType.ElDrawing)
                {
                    // Reverse: Assamlby=>Drawing, Drawing=>Assembly
                    component.Type = component.SecondaryType;
                    component.SecondaryType = Component.ComponentType.ElDrawing;
                }

                // External references and suppressed children are processed only when the
                // reference path and status lists have the same length; on a mismatch both are
                // skipped for this component.
                if (refCadFilePathList.Count() == refCadStatusList.Count())
                {
                    // Configuration data is used only when there is exactly one default
                    // configuration name per reference path.
                    var hasDefaultConfigName = refCadFilePathList.Count == refCadDefaultConfigNameList.Count;

                    for (int i = 0; i < refCadFilePathList.Count(); i++)
                    {
                        if (refCadStatusList[i] == -1) // IN ELSwitch.cpp case FILE_PDM_STATUS_OUT_OF_SYSTEM:
                        {
                            component.SetExternalReferenceStatus(refCadFilePathList[i], Component.ExternalReferenceStatus.OutOfContext);
                        }
                        else if (refCadStatusList[i] == 1) // IN ELSwitch.cpp case FILE_PDM_STATUS_BROKEN:
                        {
                            component.SetExternalReferenceStatus(refCadFilePathList[i], Component.ExternalReferenceStatus.Broken);
                        }
                        else if (refCadStatusList[i] == 2) // IN ELSwitch.cpp case FILE_PDM_STATUS_UNLOADED:
                        {
                            component.SetExternalReferenceStatus(refCadFilePathList[i], Component.ExternalReferenceStatus.UnLoaded);
                        }
                        else
                        {
                            // This branch handles loaded references; out-of-context, broken and
                            // unloaded ones only get a status.
                            var defaultConfigName = "";
                            var allConfigNameList = new List<string>();
                            if (hasDefaultConfigName)
                            {
                                defaultConfigName = refCadDefaultConfigNameList[i];
                                // The all-configurations value is slash-separated: "Default/Long"
                                // yields two configuration names. Without configuration data a
                                // single empty name stands for the one unconfigured component.
                                allConfigNameList = refCadAllConfigNamesList[i].Split(new[] { '/' }).ToList();
                            }
                            else
                            {
                                allConfigNameList.Add("");
                            }

                            // regist sub parts which do not have config in the USPD
                            List<Component> referenceComponents;
                            // isNotYetRegist means the referenced file has no component from the
                            // package at all.
                            var isNotYetRegist = !sourceCadFilePathToMultipleComponents.TryGetValue(refCadFilePathList[i], out referenceComponents);
                            // New components are made when the file is unknown, or when fewer
                            // configurations are registered than the reference lists, e.g. 1
                            // registered against "Default/Long".
                            if (isNotYetRegist || (hasDefaultConfigName && referenceComponents.Count < allConfigNameList.Count))
                            {
                                // An unknown file that is not on disk is skipped entirely, so no
                                // external reference is added for it.
                                if (isNotYetRegist && !File.Exists(refCadFilePathList[i]))
                                {
                                    continue;
                                }

                                // External reference (sub part) is able to rename to original file name on UETB, 
                                // so new component should be add to get the SourceCadFilePath from Instance. 
                                foreach (var configName in allConfigNameList)
                                {
                                    // Only configurations with no registered component yet get a
                                    // new one; existing configurations are left untouched.
                                    if (referenceComponents == null || !referenceComponents.Exists(comp => comp.ConfigurationA == configName))
                                    {
                                        // For CreateDocumentAndRegisterToUspd, PartType is supposed to be ElPart
                                        string referenceCadName = Path.GetFileNameWithoutExtension(refCadFilePathList[i]);
                                        // The component name is the file name without extension,
                                        // and the source system is copied from the referencing
                                        // component.
                                        Component referenceComponent = new Component(referenceCadName, Component.ComponentType.ElPart, component.SourceSystemName, refCadFilePathList[i], configName, null, defaultConfigName);

                                        // add referenced component to component dictionaries
                                        if (isNotYetRegist)
                                        {
                                            // For a new file each configuration overwrites the
                                            // name and path map entries, so the last configuration
                                            // in the list becomes the main component; for an
                                            // already-known file only the per-configuration list
                                            // grows.
                                            var typeStr = Component.ComponentType.ElPart.ToString();
                                            var referenceComponentNameAndType = new ComponentNameAndType(referenceCadName, typeStr);
                                            componentNameToComponent[referenceComponentNameAndType] = referenceComponent;
                                            sourceCadFilePathToComponent[refCadFilePathList[i]] = referenceComponent;
                                        }
                                        // All new configurations go into the per-configuration
                                        // list.
                                        UpdateMultipleComponents(sourceCadFilePathToMultipleComponents, referenceComponent);
                                    }
                                }
                            }

                            // Still no entry means the file could not be registered, and no
                            // external reference is made.
                            if (sourceCadFilePathToComponent.ContainsKey(refCadFilePathList[i]))
                            {
                                if (hasDefaultConfigName)
                                {
                                    // Prefer the component for the reference's default
                                    // configuration; if none matches, fall back to the file's main
                                    // component.
                                    component.AddExternalReference(sourceCadFilePathToMultipleComponents[refCadFilePathList[i]].FirstOrDefault(comp => comp.ConfigurationA == defaultConfigName) ?? sourceCadFilePathToComponent[refCadFilePathList[i]]);
                                }
                                else
                                {
                                    component.AddExternalReference(sourceCadFilePathToComponent[refCadFilePathList[i]]);
                                }
                            }
                        }
                    }

                    // Suppressed entries are matched by position too; a configuration list whose
                    // length differs from the part list is ignored, and empty names are used
                    // instead.
                    var hasPreviousConfigNames = suppressedPartNumberList.Count == suppressedPreviousConfigList.Count;
                    var hasConfigNames = suppressedPartNumberList.Count == suppressedConfigList.Count;
                    for (int i = 0; i < suppressedPartNumberList.Count; i++)
                    {
                        var suppressedChildFilePath = suppressedPartNumberList[i];

                        // A suppressed child whose path is already a registered component is not
                        // recorded as suppressed.
                        if (!sourceCadFilePathToComponent.Keys.Contains(suppressedChildFilePath))
                        {
                            var previousConfigName = "";
                            if (hasPreviousConfigNames)
                            {
                                previousConfigName = suppressedPreviousConfigList[i];
                            }
                            var targetConfigName = "";
                            if (hasConfigNames)
                            {
                                targetConfigName = suppressedConfigList[i];
                            }
                            // Passing hasPreviousConfigNames lets the suppressed entry tell an
                            // empty previous configuration apart from one that was not supplied.
                            var suppressedComponent = new Component.SuppressedComponent(suppressedChildFilePath, previousConfigName, hasPreviousConfigNames, targetConfigName);
                            component.SuppressedChildren.Add(suppressedComponent);
                        }
                    }
                }
            }

            // determin top component
            string rootFilePath = "";

            // cad file path of modles with top component name  
            var topComponentList = sourceCadFilePathToComponent.Values.Where(component => component.ComponentName == topComponentName).ToList();


            // A package whose only top-named component is the placeholder "__DummyTopAssembly__"
            // with an empty path has no real root. The placeholder is dropped, and its children
            // become the root candidates.
            if (topComponentList.Count() == 1 && string.IsNullOrEmpty(topComponentList.First().SourceCadFilePath) && topComponentList.First().ComponentName == "__DummyTopAssembly__")
            {
                // The placeholder was registered under the empty path, so removing "" takes it out
                // of both maps.
                sourceCadFilePathToComponent.Remove("");
                sourceCadFilePathToMultipleComponents.Remove("");

                Component topComponent = topComponentList.First();
                // A copy of the children list is taken because RemoveParent below changes the
                // placeholder's children while the loop runs.
                topComponentList = topComponent.Children.ToList();
                foreach(Component component in topComponentList)
                {
                    component.RemoveParent(topComponent);
                    // Each detached child is made the main entry for its own path, which matters
                    // when several configurations share that path.
                    sourceCadFilePathToComponent[component.SourceCadFilePath] = component;
                }

            }
            else
            {
                // Self include
                sourceCadFilePathToMultipleComponents.SelectMany(keyValue => keyValue.Value).Where(component => component.ComponentName == topComponentName).ToList().ForEach(component =>
                {
                    // For top-named configurations that are not the main entry of their path, the
                    // main entry is switched to them and they are added as extra root candidates,
                    // so each top-named configuration is considered.
                    if(sourceCadFilePathToComponent[component.SourceCadFilePath] != component)
                    {
                        sourceCadFilePathToComponent[component.SourceCadFilePath] = component; // This swtch is needed to avoid duplicated unit component. i.e. Outboad meter assembly. 
                        topComponentList.Add(component);
                    }
                });
            }

            // Root choice order: first drawing, else first assembly, else first candidate. With no
            // candidates the root path stays empty.
            var topComponentDrawing = topComponentList.FirstOrDefault(component => component.Type == Component.ComponentType.ElDrawing);
            if (topComponentDrawing == null)
            {
                var topComponentAssembly = topComponentList.FirstOrDefault(component => component.Type == Component.ComponentType.ElAssembly);
                if (topComponentAssembly == null)
                {
                    topComponentAssembly = topComponentList.FirstOrDefault();
                }
                topComponentDrawing = topComponentAssembly;
            }

            if (topComponentDrawing != null)
            {
                // If the chosen root has a simulation parent from pass one, the simulation becomes
                // the root instead.
                var parentSimulation = topComponentDrawing.Parents.FirstOrDefault(component => component.Type == Component.ComponentType.ElSimulation);
                if (parentSimulation != null)
                {
                    topComponentDrawing = parentSimulation;
                }
                rootFilePath = topComponentDrawing.SourceCadFilePath;
            }

            // Runs over main entries only, after the root is chosen, so a .sim or .fem root picked
            // as an assembly above is retyped afterwards.
            UpdateComponentType(sourceCadFilePathToComponent);

            // The new document gets the locally built maps; ComponentList stays unset.
            var mcxObject = new McxDocument()
            {
                TopComponentFilePath = rootFilePath,
                OriginalCadName = originalCadName,
                TargetSystemName = targetSystemName,
                SourceCadFilePathToComponent = sourceCadFilePathToComponent,
                SourceCadFilePathToMultipleComponents = sourceCadFilePathToMultipleComponents,
                EPFNameToComponent = epfNameToComponent,
                FileIncompletelyLoaded = fileIncompletelyLoaded,
                DrawingIncompletelyLoaded = drawingIncompletelyLoaded,
                ComponentIncompletelyLoaded = componentIncompletelyLoaded,
                InstanceIncompletelyLoaded = instanceIncompletelyLoaded,
                OutputDirectory = outputDirectory
            };

            // virtual parts of solidworks (e.g. @2,@3,@4)
            if (SourceSystemName.IsSolidWorksSourceSystemName(systemName))
            {
                if (!string.IsNullOrEmpty(rootFilePath))
                {
                    // Pruning runs only for SolidWorks packages with a root, and only when this
                    // environment variable is not exactly "1".
                    if (Environment.GetEnvironmentVariable("ELY_UCP_REGISTER_SW_VIRTUAL_PARTS") != "1")
                    {
                        // Paths that start with the root's folder (a case-sensitive prefix test)
                        // are kept; others whose path contains a swx...\VC~~\ folder, matched
                        // without case, are removed.
                        var topFileDir = Path.GetDirectoryName(rootFilePath);
                        // The keys are copied with ToList because RemoveComponent deletes from the
                        // dictionary being enumerated.
                        foreach (var key in sourceCadFilePathToComponent.Keys.Where(filePath =>
                            !filePath.StartsWith(topFileDir) && Regex.IsMatch(filePath, @"\\swx.*\\VC~~\\", RegexOptions.IgnoreCase)).ToList())
                        {
                            // Duplex key behavior on LoadMcx is not effective. Because it may overwrite by other parts, 
                            // so it must be judge duplex before overwrite.
                            // i.e. If 2 or more components have same children, latter regist the tree tructure. 
                            mcxObject.RemoveComponent(key);
                        }
                    }
                }
            }
            // The EPF map, incomplete-load sets and output directory come from this load.
            return mcxObject;
        }

        /// <summary>
        /// Builds the minimal package that LoadMcx and the writers below expect: a Package root and
        /// an empty ComponentArray. TargetSystemName is not written, so a later load reads it as
        /// empty.
        /// </summary>
        public static XmlDocument CreateMcxSkeleton(string sourceSystemName, string topComponentName)
        {
            // Create McxDocument
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            XmlElement root = doc.CreateElement("Package");
            root.SetAttribute("SourceSystemName", sourceSystemName);
            if (!string.IsNullOrEmpty(topComponentName))
            {
                root.SetAttribute("TopComponentName", topComponentName);
            }
            doc.AppendChild(xmldecl);
            doc.AppendChild(root);

            XmlElement componentArray = doc.CreateElement("ComponentArray");
            root.AppendChild(componentArray);

            return doc;
        }

        /// <summary>
        /// Appends one Component element to the package made by CreateMcxSkeleton. The
        /// property-mapping arguments go to AppendUserAttribute, and propertiesInMcx returns the
        /// CAD keys and values written. children and instances are parallel lists, children[i]
        /// owning instances[i]; references holds [type, name] pairs; refSimulation adds an empty
        /// Simulation element for AddSimulationToMcx to fill.
        /// </summary>
        public static void AddComponentToMcx(XmlDocument document, OrderedDictionary propertyMapping, Component.ComponentType componentType, string filePath, bool? modified, OrderedDictionary propertyKeys, List<string> propertyValues, List<KeyValuePair<string, bool>> children, List<List<Instance>> instances, List<List<string>> references, bool refSimulation, Dictionary<string, string> additionalUserAttributes, out Dictionary<string, string> propertiesInMcx)
        {
            propertiesInMcx = new Dictionary<string, string>();

            // Simulation and results types are not written as components; the caller gets an empty
            // propertiesInMcx. Use AddSimulationToMcx for them.
            if (componentType == Component.ComponentType.ElSimulation || componentType == Component.ComponentType.ElSimulationResults)
            {
                return;
            }

            XmlElement componentArray = (XmlElement)document.DocumentElement.SelectSingleNode("/Package/ComponentArray");

            // Name, UserFileName and SourceCADFileName are all taken from the path after this
            // call.
            filePath = Component.GetProeFilePathWithoutRevision(filePath);

            XmlElement componentElem = document.CreateElement("Component");
            componentElem.SetAttribute("Type", componentType.ToString());
            componentElem.SetAttribute("Name", Path.GetFileNameWithoutExtension(filePath));
            componentElem.SetAttribute("UserFileName", Path.GetFileNameWithoutExtension(filePath));
            componentElem.SetAttribute("SourceCADFileName", filePath);
            // A null bool? turns into an empty string, which LoadMcx's bool.TryParse rejects, so
            // the loaded component keeps its default Modified value.
            componentElem.SetAttribute("Modified", modified.ToString());
            componentArray.AppendChild(componentElem);

            // Attributes
            AppendUserAttribute(document, componentElem, propertyMapping, propertyKeys, propertyValues, additionalUserAttributes, ref propertiesInMcx);


            // Instances
            if (children != null)
            {
                XmlElement instanceArray = document.CreateElement("InstanceArray");
                componentElem.AppendChild(instanceArray);

                // count walks the instances list in step with children, so instances[count] has to
                // exist whenever instances is given.
                int count = 0;
                children.ForEach(child =>
                {
                    List<Instance> instanceRelationList = null;
                    if (instances != null)
                    {
                        instanceRelationList = instances[count];
                    }

                    if ((instanceRelationList != null) && (instanceRelationList.Any()))
                    {
                        instanceRelationList.ForEach(instanceRelation =>
                        {
                            XmlElement instanceElem = document.CreateElement("Instance");
                            // The suffix is the one LoadMcx parses back: true writes ":_A_"
                            // (assembly), false writes ":_P_" (part). Example: key "Bolt" with two
                            // instance records gives two Instance elements, both with Ref
                            // "Bolt:_P_".
                            string suffix = child.Value ? ":_A_" : ":_P_";
                            instanceElem.SetAttribute("Ref", child.Key + suffix);
                            instanceElem.SetAttribute("UserName", instanceRelation.Name);

                            XmlElement xForm = document.CreateElement("XForm");
                            xForm.SetAttribute("Elements", instanceRelation.TransformationMatrix);
                            instanceElem.AppendChild(xForm);

                            instanceArray.AppendChild(instanceElem);
                        });
                    }
                    else
                    {
                        // A child with no instance records still gets one bare Instance element,
                        // with no UserName or XForm, so LoadMcx links it using its default
                        // transform.
                        XmlElement instanceElem = document.CreateElement("Instance");
                        string suffix = child.Value ? ":_A_" : ":_P_";
                        instanceElem.SetAttribute("Ref", child.Key + suffix);

                        instanceArray.AppendChild(instanceElem);
                    }

                    count++;
                });
            }

            // References
            if (references != null)
            {
                XmlElement referenceComponents = document.CreateElement("ReferenceComponents");
                componentElem.AppendChild(referenceComponents);

                // Each inner list is read positionally: element 0 is the Type and element 1 is the
                // Name, the pair LoadMcx resolves through its name-and-type map.
                references.ForEach(reference =>
                {
                    XmlElement referenceElem = document.CreateElement("Component");
                    referenceElem.SetAttribute("Type", reference.ElementAt(0));
                    referenceElem.SetAttribute("Name", reference.ElementAt(1));
                    referenceComponents.AppendChild(referenceElem);
                });
            }

            // The empty element only marks the place; AddSimulationToMcx later fills in its name,
            // file and attributes.
            if (refSimulation)
            {
                XmlElement simulationElement = document.CreateElement("Simulation");
                componentElem.AppendChild(simulationElement);
            }
        }

        /// <summary>
        /// Fills in the Simulation placeholder written by AddComponentToMcx; without one nothing is
        /// written and propertiesInMcx stays empty. No additional user attributes are passed for
        /// simulations.
        /// </summary>
        public static void AddSimulationToMcx(XmlDocument document, OrderedDictionary propertyMapping, string filePath, bool? modified, OrderedDictionary propertyKeys, List<string> propertyValues, out Dictionary<string, string> propertiesInMcx)
        {
            propertiesInMcx = new Dictionary<string, string>();

            // The absolute XPath returns the first Simulation element in document order, so with
            // several placeholders only the first one is filled.
            XmlElement simulationElem = (XmlElement)document.DocumentElement.SelectSingleNode("/Package/ComponentArray/Component/Simulation");

            if (simulationElem == null)
            {
                return;
            }

            filePath = Component.GetProeFilePathWithoutRevision(filePath);

            simulationElem.SetAttribute("Name", Path.GetFileNameWithoutExtension(filePath));
            simulationElem.SetAttribute("SourceCADFileName", filePath);
            simulationElem.SetAttribute("Modified", modified.ToString());

            // Attributes
            AppendUserAttribute(document, simulationElem, propertyMapping, propertyKeys, propertyValues, null, ref propertiesInMcx);
        }

        /// <summary>
        /// Detaches every configuration stored under the path from its references, its parents and
        /// its children, then drops the path from both maps. The path has to be a key of the
        /// per-configuration map, since that indexer throws otherwise.
        /// </summary>
        private void RemoveComponent(string sourceCadFilePath)
        {
            // Each relation list is copied with ToList before the loop because the Remove calls
            // change those lists.
            foreach (var component in SourceCadFilePathToMultipleComponents[sourceCadFilePath])
            {
                foreach (var referencee in component.References.ToList())
                {
                    component.RemoveReference(referencee);
                }
                foreach (var parent in component.Parents.ToList())
                {
                    component.RemoveParent(parent);
                }
                foreach (var child in component.Children.ToList())
                {
                    child.RemoveParent(component);
                }
            }
            // Only the map entries and links are removed; the instance records held by other
            // components are not touched here.
            SourceCadFilePathToComponent.Remove(sourceCadFilePath);
            SourceCadFilePathToMultipleComponents.Remove(sourceCadFilePath);
        }

        /// <summary>
        /// Folds another loaded document into this one, configuration by configuration. For each
        /// source component a same-path, same-ConfigurationA component here either stays, taking
        /// the source's extra links, or is replaced by the source when only the source has user
        /// attributes. Leftover entries are then appended. The other document is changed in place:
        /// merged components are removed from its map and their links are rewired.
        /// </summary>
        public void Merge(McxDocument document, List<Component> fixedDrawingChildComponents = null)
        {
            // A drawing-rooted document is merged only when a list of fixed drawing children is
            // given.
            if (document.TopComponent.Type == Component.ComponentType.ElDrawing && fixedDrawingChildComponents == null)
            {
                return;
            }
            // The drawing is merged only if at least one of its references has the same path as a
            // fixed child; a drawing with no references is skipped too, because All on an empty
            // list is true.
            if (document.TopComponent.Type == Component.ComponentType.ElDrawing &&
                document.TopComponent.References.All(srcChild => fixedDrawingChildComponents.All(fixedChild => fixedChild.SourceCadFilePath != srcChild.SourceCadFilePath)))
            {
                return; // Details for external references 
            }

            // The keys are copied because entries of the other document's map are removed inside
            // the loop.
            foreach (var srcKey in document.SourceCadFilePathToMultipleComponents.Keys.ToList())
            {
                List<Component> destComponents;
                if (!this.SourceCadFilePathToMultipleComponents.TryGetValue(srcKey, out destComponents))
                {
                    destComponents = new List<Component>();
                }

                // The list is copied because merged components are removed from it inside the
                // loop.
                foreach (var srcComponent in document.SourceCadFilePathToMultipleComponents[srcKey].ToList())
                {
                    // Only Configured component
                    var destComponent = destComponents.FirstOrDefault(destConfig => destConfig.ConfigurationA == srcComponent.ConfigurationA);

                    // This branch keeps the existing component: there is a same-configuration
                    // match here, and it either has user attributes or the source has none.
                    if (!(destComponent == null || (!destComponent.UserAttributes.Any() && srcComponent.UserAttributes.Any())))
                    {
                        // Sub 
                        foreach (var srcParent in srcComponent.Parents.ToList())
                        {
                            // Only parents that have no same-configuration counterpart in this
                            // document are moved over to the kept component; parents already
                            // present here are left alone.
                            List<Component> destMultiParents;
                            if (!this.SourceCadFilePathToMultipleComponents.TryGetValue(srcParent.SourceCadFilePath, out destMultiParents) || !destMultiParents.Exists(destParent => destParent.ConfigurationA == srcParent.ConfigurationA))
                            {
                                srcComponent.RemoveParent(srcParent);
                                destComponent.AddParent(srcParent);
                            }
                        }
                        foreach (var srcReference in srcComponent.References.ToList())
                        {
                            List<Component> destMultiReferences;
                            if (!this.SourceCadFilePathToMultipleComponents.TryGetValue(srcReference.SourceCadFilePath, out destMultiReferences) || 
                                !destMultiReferences.Exists(destReference => destReference.ConfigurationA == srcReference.ConfigurationA))
                            {
                                srcComponent.RemoveReference(srcReference);
                                destComponent.AddReference(srcReference);
                            }
                        }

                        // Once its links are moved, the source component is dropped from the other
                        // document, and an emptied path entry is removed so the final append loop
                        // skips it.
                        document.SourceCadFilePathToMultipleComponents[srcKey].Remove(srcComponent);
                        if (!document.SourceCadFilePathToMultipleComponents[srcKey].Any())
                        {
                            document.SourceCadFilePathToMultipleComponents.Remove(srcKey);
                        }
                    }
                    else
                    {
                        if (destComponent != null)
                        {
                            // The source replaces the attribute-less component in the
                            // per-configuration list, and also becomes the main entry if the
                            // replaced one held that role.
                            this.SourceCadFilePathToMultipleComponents[srcKey].Remove(destComponent);
                            this.SourceCadFilePathToMultipleComponents[srcKey].Add(srcComponent);
                            if (this.SourceCadFilePathToComponent[srcKey] == destComponent)
                            {
                                this.SourceCadFilePathToComponent[srcKey] = srcComponent;
                            }

                            // Removing the replacement from the other document keeps the final
                            // append loop from adding it a second time.
                            document.SourceCadFilePathToMultipleComponents[srcKey].Remove(srcComponent);
                            if (!document.SourceCadFilePathToMultipleComponents[srcKey].Any())
                            {
                                document.SourceCadFilePathToMultipleComponents.Remove(srcKey);
                            }
                        }

                        // Top 
                        var srcChildren = srcComponent.Children.ToList();
                        // Relations are snapshotted before rewiring so that the Remove and Add
                        // calls below do not disturb the loops.
                        var srcExternalReferences = srcComponent.ExternalReferences.ToList();
                        var srcParents = srcComponent.Parents.ToList();
                        var srcReferences = srcComponent.References.ToList();
                        // Each source child with a same-configuration match here is swapped: the
                        // match here is attached under the source component.
                        foreach (var srcChild in srcChildren) // usecase: RefSimulation
                        {
                            List<Component> destMultiChildren;
                            if (this.SourceCadFilePathToMultipleComponents.TryGetValue(srcChild.SourceCadFilePath, out destMultiChildren))
                            {
                                var destChild = destMultiChildren.FirstOrDefault(destConfig => destConfig.ConfigurationA == srcChild.ConfigurationA);
                                if (destChild != null)
                                {
                                    srcChild.RemoveParent(srcComponent);
                                    destChild.AddParent(srcComponent);
                                }
                            }
                        }

                        foreach (var srcExRef in srcExternalReferences)
                        {
                            List<Component> destMultiExRefs;
                            if (this.SourceCadFilePathToMultipleComponents.TryGetValue(srcExRef.SourceCadFilePath, out destMultiExRefs))
                            {
                                var destExRef = destMultiExRefs.FirstOrDefault(destConfig => destConfig.ConfigurationA == srcExRef.ConfigurationA);
                                if (destExRef != null)
                                {
                                    // External references are redirected to the same-configuration
                                    // component in this document where one exists.
                                    srcComponent.ReplaceExternalReference(srcExRef, destExRef);
                                }
                            }
                        }

                        // Parents and references are also redirected to their counterparts here,
                        // so the incoming component links into this document's graph and not into
                        // the other one's.
                        foreach (var srcParent in srcParents)
                        {
                            List<Component> destMultiParents;
                            if (this.SourceCadFilePathToMultipleComponents.TryGetValue(srcParent.SourceCadFilePath, out destMultiParents))
                            {
                                var destParent = destMultiParents.FirstOrDefault(destConfig => destConfig.ConfigurationA == srcParent.ConfigurationA);
                                if (destParent != null)
                                {
                                    srcComponent.RemoveParent(srcParent);
                                    srcComponent.AddParent(destParent);
                                }
                            }
                        }

                        foreach (var srcRef in srcReferences)
                        {
                            List<Component> destMultiRefs;
                            if (this.SourceCadFilePathToMultipleComponents.TryGetValue(srcRef.SourceCadFilePath, out destMultiRefs))
                            {
                                var destRef = destMultiRefs.FirstOrDefault(destConfig => destConfig.ConfigurationA == srcRef.ConfigurationA);
                                if (destRef != null)
                                {
                                    srcComponent.RemoveReference(srcRef);
                                    srcComponent.AddReference(destRef);
                                }
                            }
                        }
                    }
                }
            }

            // Update SourceCadFilePathToComponent
            foreach (var keyValue in document.SourceCadFilePathToMultipleComponents)
            {
                // What is left in the other document's map are components with no counterpart
                // here: new paths bring their whole list, with the first component as main entry;
                // known paths have their components appended.
                var key = keyValue.Key;
                if (!this.SourceCadFilePathToMultipleComponents.ContainsKey(key))
                {
                    this.SourceCadFilePathToMultipleComponents.Add(key, keyValue.Value);
                    this.SourceCadFilePathToComponent.Add(key, keyValue.Value.First());
                }
                else
                {
                    this.SourceCadFilePathToMultipleComponents[key].AddRange(keyValue.Value);
                }
            }
        }

        // ProE: "asmXX.sim" => Simulation
        // SW  : "simxx.sim" => Simulation
        // SW  : "simxx.fem" => Simulation
        // NXS : "solutionX" => Simulation
        private static void UpdateComponentType(Dictionary<string, Component> sourceCadFilePathToComponent)
        {
            // Matches on the map key's extension, not on the component's own path, and changes
            // main entries only; other configurations of the same file keep their type.
            foreach (var keyValue in sourceCadFilePathToComponent)
            {
                string sourceCadFilePath = keyValue.Key;
                Component component = keyValue.Value;
                try
                {
                    string ext = Path.GetExtension(sourceCadFilePath);
                    if (string.Compare(ext, ".sim", StringComparison.OrdinalIgnoreCase) == 0 ||
                        string.Compare(ext, ".fem", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        component.Type = Component.ComponentType.ElSimulation;
                    }
                }
                catch // the ex can differ on language environments. U.S. version can throw ArgumentException.
                {
                }
            }
        }

        /// <summary>
        /// Loads a Component or Simulation element's data onto a component: every XML attribute
        /// goes into Properties, and the Modified flag is applied only if it parses. Mapped XML
        /// attributes become string user attributes, then UserAttribute children become user or
        /// configuration attributes.
        /// </summary>
        private static void UpdateComponentAttribute(Component component, XmlElement compElem)
        {
            bool modified;

            // Properties is keyed by XML attribute name, so a repeated load overwrites earlier
            // values.
            foreach (XmlAttribute attr in compElem.Attributes)
            {
                component.Properties[attr.Name] = attr.Value;
            }

            // When Modified is missing or not a bool, the component keeps its current value.
            if (bool.TryParse(compElem.GetAttribute("Modified"), out modified))
            {
                component.Modified = modified;
            }

            // Attribute
            foreach (var keyValue in Elysium.ComponentLib.SystemProperty.ComponentAttributeMap())
            {
                // Map keys are user attribute names and values are XML attribute names;
                // AppendUserAttribute writes in the opposite direction using the same map.
                var value = compElem.GetAttribute(keyValue.Value);
                if (!string.IsNullOrEmpty(value))
                {
                    component.AddUserAttribute(keyValue.Key, value, "string");
                }
            }
            // The relative XPath reads only UserAttribute elements directly under this element's
            // UserAttributeArray, so nested Simulation attributes are not mixed in.
            foreach (XmlNode itemNode in compElem.SelectNodes("./UserAttributeArray/UserAttribute"))
            {
                var nameNode = itemNode.SelectSingleNode("Name");
                if (nameNode != null)
                {
                    if (nameNode.Attributes["value"] != null)
                    {
                        string attrTypeName = "";
                        XmlNode attrTypeNameNode = itemNode.SelectSingleNode("AttrTypeName");
                        if (attrTypeNameNode != null && attrTypeNameNode.Attributes["value"] != null)
                        {
                            attrTypeName = attrTypeNameNode.Attributes["value"].Value;
                        }

                        XmlNode valueNode = itemNode.SelectSingleNode("Value");
                        if (valueNode != null)
                        {
                            if (valueNode.Attributes["Type"] != null && valueNode.Attributes["value"] != null)
                            {
                                // An entry needs a Name value plus a Value with both Type and
                                // value. No AttrTypeName makes a user attribute, "Configuration"
                                // makes a configuration attribute, and any other type name is
                                // ignored.
                                if (string.IsNullOrEmpty(attrTypeName))
                                {
                                    component.AddUserAttribute(nameNode.Attributes["value"].Value, valueNode.Attributes["value"].Value, valueNode.Attributes["Type"].Value);
                                }
                                else if (attrTypeName == "Configuration")
                                {
                                    component.AddConfigAttribute(nameNode.Attributes["value"].Value, valueNode.Attributes["value"].Value, valueNode.Attributes["Type"].Value);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a UserAttributeArray, created even when empty, from the property mapping and the
        /// additional attributes, and records each written CAD key in propertiesInMcx.
        /// propertyValues is one flat list holding the values of every system in propertyKeys
        /// order; index tracks where the current system's values start.
        /// </summary>
        private static void AppendUserAttribute(XmlDocument document, XmlElement component, OrderedDictionary propertyMapping, OrderedDictionary propertyKeys, List<string> propertyValues, Dictionary<string, string> additionalUserAttributes, ref Dictionary<string, string> propertiesInMcx)
        {
            XmlElement userAttributeArray = document.CreateElement("UserAttributeArray");
            component.AppendChild(userAttributeArray);

            Dictionary<string, string> componentAttributeMap = SystemProperty.ComponentAttributeMap();
            var componentType = component.GetAttribute("Type");

            if (propertyMapping != null)
            {
                int index = 0;

                // Every system's key list advances index, including systems skipped below, so the
                // offsets stay aligned with propertyValues.
                foreach (string systemName in propertyKeys.Keys)
                {
                    List<string> property_key = (List<string>)propertyKeys[systemName];
                    if (property_key.Any() && propertyMapping.Contains(systemName))
                    {
                        foreach (PropertyMapping pm in (List<PropertyMapping>)propertyMapping[systemName])
                        {
                            var pdmKey = pm.PdmKey;
                            var cadKey = pm.CadKey;

                            // A mapping is skipped when it only flows from CAD to PDM, does not
                            // apply to this component type, has no CAD key, or its CAD key was
                            // already written, so the first mapping wins for a given CAD key.
                            if (pm.Orientation == PropertyMapping.OrientationType.CadToPdmOnly ||
                                !pm.IsMachingTargetType(componentType) || string.IsNullOrEmpty(cadKey) || propertiesInMcx.ContainsKey(cadKey))
                            {
                                continue;
                            }

                            // Example: systems S1 with keys [a, b] and S2 with keys [c], values
                            // [va, vb, vc]; for S2, IndexOf("c") is 0, index is 2, so the value
                            // read is vc.
                            int i = property_key.IndexOf(pdmKey);
                            if (i != -1)
                            {
                                i = i + index;
                                string value = propertyValues[i];

                                propertiesInMcx.Add(cadKey, value);

                                XmlElement nameElem = document.CreateElement("Name");
                                nameElem.SetAttribute("value", cadKey);
                                XmlElement valueElem = document.CreateElement("Value");
                                valueElem.SetAttribute("Type", "string");
                                valueElem.SetAttribute("value", value);
                                XmlElement userAttribute = document.CreateElement("UserAttribute");
                                userAttribute.SetAttribute("Type", "ElUserAttribute");
                                userAttribute.AppendChild(nameElem);
                                userAttribute.AppendChild(valueElem);
                                userAttributeArray.AppendChild(userAttribute);

                                string attrValue;
                                // A CAD key that appears in ComponentAttributeMap is also written
                                // as an XML attribute on the element, which is where
                                // UpdateComponentAttribute reads it back on load.
                                if (componentAttributeMap.TryGetValue(cadKey, out attrValue))
                                {
                                    component.SetAttribute(attrValue, value);
                                }
                            }
                        }
                    }
                    index += property_key.Count;
                }
            }

            // Additional attributes are written after the mapped ones without checking for
            // duplicate keys and are not recorded in propertiesInMcx.
            if (additionalUserAttributes != null)
            {
                foreach (var keyValue in additionalUserAttributes)
                {
                    XmlElement nameElem = document.CreateElement("Name");
                    nameElem.SetAttribute("value", keyValue.Key);
                    XmlElement valueElem = document.CreateElement("Value");
                    valueElem.SetAttribute("Type", "string");
                    valueElem.SetAttribute("value", keyValue.Value);
                    XmlElement userAttribute = document.CreateElement("UserAttribute");
                    userAttribute.SetAttribute("Type", "ElUserAttribute");
                    userAttribute.AppendChild(nameElem);
                    userAttribute.AppendChild(valueElem);
                    userAttributeArray.AppendChild(userAttribute);
                }
            }
        }

        // for McxDocument.LoadMcx
        private static void GetUserAttributeInfo(XmlNode attrNode, out string attrKey, out string attrValue)
        {
            // Reads the value attribute of the first Name and the first Value descendant; the node
            // has to be an element containing both, or the cast or indexing fails.
            XmlElement userAttrElem = (XmlElement)attrNode;

            // when component.AddConfigAttribute.AddUserAttribute case why Name node is not text but value ?? 
            XmlElement nameElem = (XmlElement)userAttrElem.GetElementsByTagName("Name")[0];
            // A missing value attribute gives an empty string, not null.
            attrKey = nameElem.GetAttribute("value");

            XmlElement valueElem = (XmlElement)userAttrElem.GetElementsByTagName("Value")[0];
            attrValue = valueElem.GetAttribute("value");
        }

        // for McxDocument.CreateMcx
        private static XmlElement CreateItemElement(XmlDocument document, string itemID, string type, string value)
        {
            // Builds an Item element with an ID and one Value child holding Type and value
            // attributes.
            XmlElement item = document.CreateElement("Item");
            item.SetAttribute("ID", itemID);

            XmlElement propValue = document.CreateElement("Value");
            propValue.SetAttribute("Type", type);
            propValue.SetAttribute("value", value);
            item.AppendChild(propValue);

            return item;
        }

        /// <summary>
        /// Sixteen two-digit entries, one for each number in an XForm Elements string.
        /// </summary>
        public const string XFormFormat = "11 21 31 41 12 22 32 42 13 23 33 43 14 24 34 44";
        /// <summary>
        /// Used by LoadMcx for an Instance whose XForm is missing or empty; it holds sixteen
        /// numbers, the same count as an Elements string.
        /// </summary>
        public const string XFormDefaultValue = "1 0 0 0 0 1 0 0 0 0 1 0 0 0 0 1";

        /// <summary>
        /// Keeps the parsed system name and drops its version.
        /// </summary>
        public static string ConvertSourceSystemName(string sourceSystemName)
        {
            return SourceSystemName.ParseSystemNameAndVersion(sourceSystemName).Name;
        }
    }
}
