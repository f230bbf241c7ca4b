using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Asfalis.Model.AdcSetting
{
    /// <summary>
    /// Controller settings
    /// </summary>
    [XmlRoot("ControllerSetting")]
    public class ControllerSetting
    {
        /// <summary>
        /// Controller setting instance
        /// </summary>
        private static readonly Dictionary<string, ControllerSetting> _controllerSetting = new Dictionary<string, ControllerSetting>();
        /// <summary>
        /// Controller setting file path string (defined in ngx_option.json)
        /// </summary>
        /// <param name="lang">Language code</param>
        /// <returns>Controller setting file path string</returns>
        private static string AdcSettingPath(string lang)
        {
            // Returns the file for lang, with "en" as the fallback language.
            return AsfalisHelper.GetAvailableXmlFile(Assembly.GetExecutingAssembly().Location, @"..\config\ngx_option", lang, "en");
        }

        /// <summary>
        /// Key is RC value and value is error message
        /// </summary>
        [XmlIgnore]
        private readonly Dictionary<int, string> _errorMessageMap;

        /// <summary>
        /// Create controller setting instance
        /// </summary>
        public ControllerSetting()
        {
            _errorMessageMap = new Dictionary<int, string>();
        }


        /// <summary>
        /// Apply the conversion option value in ngx_option.json to the displayed value ParamList
        /// </summary>
        /// <param name="service">Conversion service</param>
        /// <param name="paramListToAdd">ParamList to add</param>
        private static void MergeParametersFromNgxOption(NgxOption.Service service, ParamList paramListToAdd, string lang)
        {
            foreach (var parameter in service.Parameters)
            {
                // Keys already in the list keep their values from the setting file, and ngx_option
                // only fills in missing keys. Without this, a file written by Serialize would gain
                // the same parameters again on each load. Key matching is exact and
                // case-sensitive.
                if (paramListToAdd.Params.Any(p => p.Key == parameter.Key))
                {
                    // already in the setting file (written by Serialize)
                    continue;
                }
                // Every description needs an "en" entry, because the indexer throws
                // KeyNotFoundException without one, even when lang is present. The same holds for
                // DisplayName below and for each value's DisplayName.
                string paramDesc = parameter.Description["en"];
                if (parameter.Description.ContainsKey(lang))
                {
                    paramDesc = parameter.Description[lang];
                }
                string paramDisplayName = parameter.DisplayName["en"];
                if (parameter.DisplayName.ContainsKey(lang))
                {
                    paramDisplayName = parameter.DisplayName[lang];
                }
                Param param = new Param()
                {
                    Desc = paramDesc,
                    Default = parameter.Default,
                    DisplayName = paramDisplayName,
                    InputType = parameter.InputType,
                    ShowByDefault = parameter.ShowByDefault,
                    Key = parameter.Key,
                    Type = parameter.Type,
                };
                // Only "single_select" parameters get choices. Every other input type gets an
                // empty list, so ParamValueList and ParamValues are never null on a merged
                // parameter.
                if (param.InputType == "single_select")
                {
                    param.ParamValueList = new ParamValueList()
                    {
                        ParamValues = new System.Collections.ObjectModel.ObservableCollection<ParamValue>(
                            parameter.ParameterValues.ConvertAll(parameterValue =>
                            {
                                ParamValue value = new ParamValue()
                                {
                                    Value = parameterValue.Value,
                                    Desc = parameterValue.DisplayName["en"],
                                };
                                if (parameterValue.DisplayName.ContainsKey(lang))
                                {
                                    value.Desc = parameterValue.DisplayName[lang];
                                }
                                return value;
                            }))
                    };
                }
                else
                {
                    param.ParamValueList = new ParamValueList()
                    {
                        ParamValues = new System.Collections.ObjectModel.ObservableCollection<ParamValue>()
                    };
                }
                // Merged parameters go after those from the file, in ngx_option order.
                paramListToAdd.Params.Add(param);
            }
        }

        /// <summary>
        /// Get error messages from the RC value of execution result (result JSON)
        /// </summary>
        /// <param name="rc">RC of Commutative diagram</param>
        /// <returns>Corresponding to the RC value"Error message" if there is no RC value, ""</returns>
        public string GetErrorMessageFromVelnovelRc(int rc)
        {
            // An unknown rc gives "", not null.
            if (_errorMessageMap.TryGetValue(rc, out string errorMessage))
            {
                return errorMessage;
            }
            return "";
        }

        /// <summary>
        /// Deserialize controller settings
        /// </summary>
        /// <returns>Controller setting instance</returns>
        public static ControllerSetting Deserialize(string lang)
        {
            // There is one instance per language, shared by all callers, so changes made to it are
            // seen by every later Deserialize(lang). A failed load is not cached, and the next
            // call tries again.
            if (_controllerSetting.ContainsKey(lang))
            {
                return _controllerSetting[lang];
            }

            ControllerSetting controllerSetting = null;
            try
            {
                string xmlStr;
                using (StreamReader reader = new StreamReader(AdcSettingPath(lang)))
                {
                    xmlStr = reader.ReadToEnd();
                }
                XmlSerializer serializer = new XmlSerializer(typeof(ControllerSetting));
                controllerSetting = (ControllerSetting)serializer.Deserialize(new StringReader(xmlStr));

                // ngx_option.json has no per-language file. Its names are localized entry by
                // entry, with "en" as the fallback.
                NgxOption ngxOption = JsonConvert.DeserializeObject<NgxOption>(File.ReadAllText(Path.Combine(Assembly.GetExecutingAssembly().Location, @"..\config\ngx_option.json")));

                if (ngxOption.CadList != null)
                {
                    foreach (NgxOption.Cad ngxOptionCad in ngxOption.CadList)
                    {
                        string label = ngxOptionCad.Name["en"];
                        if (ngxOptionCad.Name.ContainsKey(lang))
                        {
                            label = ngxOptionCad.Name[lang];
                        }
                        string internalName = ngxOptionCad.InternalName["en"];
                        if (ngxOptionCad.InternalName.ContainsKey(lang))
                        {
                            internalName = ngxOptionCad.InternalName[lang];
                        }
                        CadListItem cadListItem = new CadListItem()
                        {
                            Id = ngxOptionCad.Id,
                            Name = label,
                            InternalName = internalName,
                            OutputPartExtension = ngxOptionCad.OutputPartExtension
                        };
                        if (ngxOptionCad.Extension != null)
                        {
                            // Extensions are joined with a bare comma: ["stp", "step"] gives
                            // "stp,step". A missing list gives "".
                            cadListItem.Ext = string.Join(",", ngxOptionCad.Extension);
                        }
                        else
                        {
                            cadListItem.Ext = "";
                        }

                        // Ids already in the XML win. When the JSON repeats an id, the first entry
                        // is kept.
                        if (!controllerSetting.CadList.Items.Any(item => item.Id == cadListItem.Id))
                        {
                            controllerSetting.CadList.Items.Add(cadListItem);
                        }
                    }
                }

                if (ngxOption.ServiceList != null)
                {
                    foreach (NgxOption.Service ngxOptionService in ngxOption.ServiceList)
                    {
                        foreach (Component component in controllerSetting.ComponentList.Components)
                        {
                            // Services are matched to components by Type against Key. A service
                            // whose Type matches no component is not added anywhere.
                            if (component.Key == ngxOptionService.Type)
                            {
                                bool added = false;
                                foreach (ComponentType addedComponentType in component.TypeList.Types)
                                {
                                    // An existing type is matched by service Id, and only its
                                    // missing parameters are filled in.
                                    if (addedComponentType.ComponentName == ngxOptionService.Id)
                                    {
                                        MergeParametersFromNgxOption(ngxOptionService, addedComponentType.ParamList, lang);
                                        added = true;
                                        break;
                                    }
                                }
                                if (!added)
                                {
                                    string label = ngxOptionService.Label["en"];
                                    if (ngxOptionService.Label.ContainsKey(lang))
                                    {
                                        label = ngxOptionService.Label[lang];
                                    }
                                    // The new type is keyed by CadId, which is what GetParamList
                                    // matches its cadId argument against.
                                    ComponentType componentTypeToAdd = new ComponentType()
                                    {
                                        ComponentName = ngxOptionService.Id,
                                        Key = ngxOptionService.CadId,
                                        Label = label,
                                        ParamList = new ParamList()
                                        {
                                            Params = new System.Collections.ObjectModel.ObservableCollection<Param>()
                                        }
                                    };
                                    MergeParametersFromNgxOption(ngxOptionService, componentTypeToAdd.ParamList, lang);
                                    component.TypeList.Types.Add(componentTypeToAdd);
                                }
                            }
                        }
                    }
                }

                // Runs after the merge, so the value lists and error map are built from the final
                // lists.
                controllerSetting.OnDeserialized();
                // The setting is cached only after every step above has succeeded.
                _controllerSetting[lang] = controllerSetting;
            }
            catch (Exception ex)
            {
                // The error is only printed, and null is returned, so callers must handle a null
                // setting.
                Console.WriteLine(ex.Message);
            }
            return controllerSetting;
        }

        /// <summary>
        /// Serialize controller settings
        /// </summary>
        public void Serialize(string lang)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ControllerSetting));
                XmlWriterSettings settings = new XmlWriterSettings()
                {
                    Indent = true,
                    IndentChars = "  ",
                    Encoding = Encoding.UTF8
                };
                // Uses the same path lookup as Deserialize. The merged ngx_option parameters are
                // written into the file, and the key check in MergeParametersFromNgxOption skips
                // them on the next load.
                using (XmlWriter writer = XmlWriter.Create(AdcSettingPath(lang), settings))
                {
                    serializer.Serialize(writer, this);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Unlike Deserialize, a write failure is rethrown after printing.
                throw;
            }
        }

        /// <summary>
        /// Property
        /// </summary>
        [XmlElement("Property")]
        public Property Property { get; set; }

        /// <summary>
        /// File type list
        /// </summary>
        [XmlElement("CadList")]
        public CadList CadList { get; set; }

        /// <summary>
        /// Status code value list
        /// </summary>
        [XmlElement("ErrorCode")]
        public ErrorCode ErrorCode { get; set; }

        /// <summary>
        /// Conversion pattern list
        /// </summary>
        [XmlElement("ComponentList")]
        public ComponentList ComponentList { get; set; }

        /// <summary>
        /// Post-deserialization processing
        /// </summary>
        public void OnDeserialized()
        {
            // Comma-Separated Values Format List View for Display Setting
            foreach (var component in this.ComponentList.Components)
            {
                foreach (var componentType in component.TypeList.Types)
                {
                    foreach (var param in componentType.ParamList.Params)
                    {
                        // Value is split on ',' with no trimming, and empty pieces are kept: "a,
                        // b,,c" gives "a", " b", "", "c". ValueList stays null when Value is null
                        // or empty.
                        if (!string.IsNullOrEmpty(param.Value))
                        {
                            foreach (var value in param.Value.Split(','))
                            {
                                if (param.ValueList == null)
                                {
                                    param.ValueList = new System.Collections.ObjectModel.ObservableCollection<string>();
                                }
                                // Values are appended to the existing list, so running this twice
                                // on one instance lists each value twice.
                                param.ValueList.Add(value);
                            }
                        }
                    }
                }
            }

            // The map is rebuilt from ErrorCode.Items on every call.
            _errorMessageMap.Clear();
            foreach (ErrorCodeItem errorCodeItem in this.ErrorCode.Items)
            {
                // Non-numeric rc values are skipped. Two items with the same number make Add
                // throw, which inside Deserialize ends in a null result.
                if (int.TryParse(errorCodeItem.Rc, out int rc))
                {
                    _errorMessageMap.Add(rc, errorCodeItem.Desc);
                }
            }
        }


        /// <summary>
        /// Get the conversion option value to display
        /// </summary>
        /// <param name="componentType">Execution pass (reader, writer)</param>
        /// <param name="cadId">File type</param>
        /// <returns>Conversion option value to display</returns>
        public Dictionary<string, Param> GetParamList(string componentType, string cadId)
        {
            Dictionary<string, Param> param = new Dictionary<string, Param>();
            // Only the first component with a matching key is read, and within it only the first
            // type with a matching cadId.
            foreach (var component in ComponentList.Components)
            {
                if (component.Key == componentType)
                {
                    foreach (var paramListContainer in component.TypeList.Types)
                    {
                        if (paramListContainer.Key == cadId)
                        {
                            foreach (var p in paramListContainer.ParamList.Params)
                            {
                                // A key repeated in one ParamList makes Add throw
                                // ArgumentException.
                                param.Add(p.Key, p);
                            }
                            break;
                        }
                    }
                    break;
                }
            }

            // The dictionary is empty when nothing matches.
            return param;
        }
    }

    /// <summary>
    /// Property
    /// </summary>
    public class Property
    {
        /// <summary>
        /// Version
        /// </summary>
        [XmlElement("FormatVersion")]
        public string FormatVersion { get; set; }

        /// <summary>
        /// Journal ID
        /// </summary>
        [XmlElement("JournalId")]
        public string JournalId { get; set; }

        /// <summary>
        /// Creation date
        /// </summary>
        [XmlElement("CreatedAt")]
        public string CreatedAt { get; set; }
    }

    /// <summary>
    /// File type list
    /// </summary>
    public class CadList
    {
        /// <summary>
        /// File type
        /// </summary>
        [XmlElement("Item")]
        public System.Collections.ObjectModel.ObservableCollection<CadListItem> Items
        {
            get;
            set;
        }
    }
    /// <summary>
    /// File type item
    /// </summary>
    public class CadListItem
    {
        /// <summary>
        /// CAD name for file selection screen and GUI appearance display
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// CAD name used in parameter files such as input_file_cad and output_file_cad of CIM
        /// </summary>
        [XmlAttribute("internal_name")]
        public string InternalName { get; set; }

        /// <summary>
        /// CAD ID used for external controller service name definition and licensing
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// CAD extensions, comma separated
        /// </summary>
        [XmlAttribute("ext")]
        public string Ext { get; set; }

        /// <summary>
        /// CAD output extension information
        /// </summary>
        public string OutputPartExtension { get; set; }

    }

    /// <summary>
    /// Execution RC list value information (Deprecation)
    /// </summary>
    public class ErrorCode
    {
        /// <summary>
        /// RC information
        /// </summary>
        [XmlElement("Item")]
        public System.Collections.ObjectModel.ObservableCollection<ErrorCodeItem> Items { get; set; }
    }

    /// <summary>
    /// Execution RC value information
    /// </summary>
    public class ErrorCodeItem
    {
        /// <summary>
        /// RC value
        /// </summary>
        [XmlAttribute("rc")]
        public string Rc { get; set; }

        /// <summary>
        /// Execution RC value message
        /// </summary>
        [XmlAttribute("desc")]
        public string Desc { get; set; }
    }

    /// <summary>
    /// Conversion pattern list
    /// </summary>
    public class ComponentList
    {
        /// <summary>
        /// Conversion pattern
        /// </summary>
        [XmlElement("Component")]
        public System.Collections.ObjectModel.ObservableCollection<Component> Components { get; set; }
    }

    /// <summary>
    /// Conversion pattern
    /// </summary>
    public class Component
    {
        /// <summary>
        /// File type ordered list
        /// </summary>
        [XmlElement("TypeList")]
        public TypeList TypeList { get; set; }

        /// <summary>
        /// Execution pass input source CAD(reader, writer)
        /// </summary>
        [XmlAttribute("input")]
        public string Input { get; set; }

        /// <summary>
        /// Conversion pattern display name
        /// </summary>
        /// <remarks>
        /// Select ControllerSetting.CadList.Name from the ID recorded in the service setting file with reference to ControllerSetting.ComponentList.TypeList.Key and use it for display.
        /// </remarks>
        [XmlAttribute("label")]
        public string Label { get; set; }

        /// <summary>
        /// Conversion pattern type (reader, writer etc)
        /// </summary>
        [XmlAttribute("key")]
        public string Key { get; set; }
    }

    /// <summary>
    /// Conversion option type
    /// </summary>
    public class TypeList
    {
        /// <summary>
        /// Conversion option value
        /// </summary>
        [XmlElement("Type")]
        public System.Collections.ObjectModel.ObservableCollection<ComponentType> Types { get; set; }
    }

    /// <summary>
    /// Execution system type
    /// </summary>
    public class ComponentType
    {
        /// <summary>
        /// Subordinate process list
        /// </summary>
        [XmlElement("SubProcessList")]
        public SubProcessList SubProcessList { get; set; }

        /// <summary>
        /// Option value list parameter
        /// </summary>
        [XmlElement("ParamList")]
        public ParamList ParamList { get; set; }

        /// <summary>
        /// Option value type name
        /// </summary>
        /// <remarks>
        /// Select ControllerSetting.CadList.Name from the ID recorded in the service setting file with reference to ControllerSetting.ComponentList.TypeList.Key and use it for display.
        /// </remarks>
        [XmlAttribute("label")]
        public string Label { get; set; }

        /// <summary>
        /// Option value type (File type ID)
        /// </summary>
        [XmlAttribute("key")]
        public string Key { get; set; }

        /// <summary>
        /// Component service name
        /// </summary>
        [XmlAttribute("componentName")]
        public string ComponentName { get; set; }
    }

    /// <summary>
    /// Extension dependent process (normally do not use: only used in special conversion)
    /// </summary>
    public class SubProcessList
    {
        /// <summary>
        /// Extension dependent process
        /// </summary>
        [XmlElement("SubProcess")]
        public System.Collections.ObjectModel.ObservableCollection<SubProcess> SubProcesses { get; set; }
    }

    /// <summary>
    /// Extension dependent process
    /// </summary>
    public class SubProcess
    {
        /// <summary>
        /// Subordinate process key (CIM service name)
        /// </summary>
        [XmlAttribute("key")]
        public string Key { get; set; }

        /// <summary>
        /// Extension dependent process name
        /// </summary>
        [XmlAttribute("label")]
        public string Label { get; set; }
    }

    /// <summary>
    /// Option value list parameter
    /// </summary>
    public class ParamList
    {
        /// <summary>
        /// Option value parameter
        /// </summary>
        [XmlElement("Param")]
        public System.Collections.ObjectModel.ObservableCollection<Param> Params { get; set; }
    }

    /// <summary>
    /// Option value parameter
    /// </summary>
    public class Param
    {
        /// <summary>
        /// Item classification (basic, option)
        /// </summary>
        [XmlAttribute("category")]
        public string Category { get; set; }

        /// <summary>
        /// Item classification (basic_adv, option_advand)
        /// </summary>
        [XmlAttribute("subCategory")]
        public string SubCategory { get; set; }

        /// <summary>
        /// Explanation of item (tool tip)
        /// </summary>
        /// <remarks>In the file converter, the description of the option is retrieved from the option setting file in the service setting file, thereby eliminating the need to describe in this file.</remarks>
        [XmlAttribute("desc")]
        public string Desc { get; set; }

        /// <summary>
        /// Option value input item name (twfile.setting key name enclosed in $ symbol)
        /// </summary>
        [XmlAttribute("key")]
        public string Key { get; set; }

        /// <summary>
        /// Input mode (input_radio, selection, text)
        /// </summary>
        /// <remarks>In the file converter, the option setting file in the service setting file is referred to, thereby eliminating the need to describe in this file.</remarks>
        [XmlAttribute("inputType")]
        public string InputType { get; set; }

        /// <summary>
        /// Classification of items (Simple : normal display, Advanced : display only in advanced mode)
        /// </summary>
        [XmlAttribute("level")]
        public string Level { get; set; }

        /// <summary>
        /// Default value of input item
        /// </summary>
        [XmlAttribute("default")]
        public string Default { get; set; }

        /// <summary>
        /// Selection item value for radio button and selection field definition (semicolon separated list)
        /// </summary>
        /// <remarks>In the file converter, the option setting file in the service setting file is referred to, thereby eliminating the need to describe in this file.</remarks>
        [XmlAttribute("value")]
        public string Value { get; set; }

        /// <summary>
        /// Selection option list (deserialized from Value)
        /// </summary>
        [XmlIgnore]
        public System.Collections.ObjectModel.ObservableCollection<string> ValueList { get; set; }

        /// <summary>
        /// Option value type (string, bool)
        /// </summary>
        /// <remarks>In the file converter, the option setting file in the service setting file is referred to, thereby eliminating the need to describe in this file.</remarks>
        [XmlAttribute("type")]
        public string Type { get; set; }

        /// <summary>
        /// Switching signal to subordinate process 
        /// </summary>
        /// <remarks>In the file converter, the option setting file in the service setting file is referred to, thereby eliminating the need to describe in this file.</remarks>
        [XmlAttribute("subprocess")]
        public string SubProcess { get; set; }

        /// <summary>
        /// Filed type switch : default setting is all
        /// </summary>
        [XmlAttribute("mode")]
        public string Mode { get; set; }

        /// <summary>
        /// Whether to show in configuration list page.
        /// </summary>
        [XmlAttribute("showByDefault")]
        public string ShowByDefault { get; set; }

        /// <summary>
        /// Name to display when show in configuration list page.
        /// </summary>
        [XmlAttribute("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// List of Values of GUI components for which possible values are specified
        /// </summary>
        [XmlElement("ParamValueList")]
        public ParamValueList ParamValueList { get; set; }
    }

    /// <summary>
    /// List of Values of GUI components for which possible values are specified
    /// </summary>
    public class ParamValueList
    {
        /// <summary>
        /// Possible value
        /// </summary>
        [XmlElement("ParamValue")]
        public System.Collections.ObjectModel.ObservableCollection<ParamValue> ParamValues { get; set; }
    }
    /// <summary>
    /// Possible value
    /// </summary>
    public class ParamValue
    {
        /// <summary>
        /// Possible value value
        /// </summary>
        [XmlAttribute("value")]
        public string Value { get; set; }

        /// <summary>
        /// Description of possible values (optional)
        /// </summary>
        [XmlAttribute("desc")]
        public string Desc { get; set; }

        /// <summary>
        /// Format the object as a character string.
        /// </summary>
        /// <returns>Formatted string</returns>
        public override string ToString()
        {
            // Equal value and description print once: "mm"/"mm" gives "mm", while
            // "mm"/"Millimeter" gives "mm: Millimeter".
            if (Value == Desc)
            {
                return Value;
            }
            return $"{Value}: {Desc}";
        }
    }
}
