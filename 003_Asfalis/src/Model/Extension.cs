/*
 * Declares the shared string constant Enf with the value "enf".
 */
namespace Asfalis.Model
{
    public static class Extension
    {
        public const string Enf = "enf";
    }
}
