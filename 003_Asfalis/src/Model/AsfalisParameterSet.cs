/*
 * Builds an INI-style text block: a bracketed section header, one key=value line per parameter in
 * list order, then optional free text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Asfalis.Model
{
    public class AsfalisParameterSet
    {
        public string ParameterSection { get; set; }
        public AsfalisParameterSet(string parameterSection)
        {
            this.ParameterSection = parameterSection;
            this.ParameterList = new List<AsfalisParameter>();
        }

        public string GenerateParameterText()
        {
            StringBuilder parameterTextBuilder = new StringBuilder();

            // Every line, the header included, ends with Environment.NewLine; section "Opt"
            // holding a=1 gives the lines "[Opt]" and "a=1".
            parameterTextBuilder.AppendLine(string.Format("[{0}]", this.ParameterSection));
            foreach (AsfalisParameter parameter in this.ParameterList)
            {
                parameterTextBuilder.AppendLine(string.Format("{0}={1}", parameter.Key, parameter.Value));
            }
            if (!string.IsNullOrEmpty(this.AdditionalText))
            {
                parameterTextBuilder.AppendLine(this.AdditionalText);
            }
            return parameterTextBuilder.ToString();
        }

        public void OverwriteParameter(string key, string value)
        {
            // Updates the first parameter with an equal key (case-sensitive), or appends a new
            // one, so keys set only through this method stay unique; e.g. setting "mode" twice
            // leaves one "mode" line holding the second value.
            var parameter = this.ParameterList.FirstOrDefault(param =>param.Key == key);
            if (parameter == null)
            {
                this.ParameterList.Add(new AsfalisParameter(key, value));
            }
            else
            {
                parameter.Value = value;
            }
        }

        public string AdditionalText { get; set; }
        public List<AsfalisParameter> ParameterList { get; set; }
    }
}
