/*
 * Pairs a component name with a component type by passing both strings to the StringComparable
 * base. It exposes them again as read-only properties over the base's two stored strings.
 */
using Community.CsharpSqlite.SQLiteClient;

using System.Security.Cryptography;
using System.IO.Compression;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Elysium.ComponentLib
{ 
    /// <summary>
    /// to compare sub object for hashtable
    /// </summary>
    public class ComponentNameAndType : StringComparable
    {
        public string ComponentName { get { return this.string1; } }
        public string ComponentType { get { return this.string2; } }
        public ComponentNameAndType(string componentName, string componentType) : base(componentName, componentType) { }
    }
}
