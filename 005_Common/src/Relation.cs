/*
 * Links one parent Component to one child Component; both start null.
 */
namespace Elysium.ComponentLib
{
	using System.Diagnostics.CodeAnalysis;
	public class Relation
	{
		public Component Parent { get; set; }
		public Component Child { get; set; }

		public Relation() { }
}
}
