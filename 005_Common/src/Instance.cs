/*
 * Records one named placement of a child component under a parent. It holds the instance name and
 * transformation matrix text, and sets the Parent and Child it links.
 */
namespace Elysium.ComponentLib
{
    public class Instance : Relation
    {
        public string Name { get; set; }
        public string TransformationMatrix { get; set; }

        public Instance(string instanceName, string transformationMatrix, Component parent, Component child)
        {
            Name = instanceName;
            TransformationMatrix = transformationMatrix;
            Parent = parent;
            Child = child;
        }
    }
}
