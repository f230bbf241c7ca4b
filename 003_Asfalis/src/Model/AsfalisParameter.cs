/*
 * Holds one key/value pair, which AsfalisParameterSet writes out as a "key=value" line.
 */
namespace Asfalis.Model
{
    public class AsfalisParameter
    {
        public AsfalisParameter(string key = null, string value = null)
        {
            this.Key = key;
            this.Value = value;
        }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
