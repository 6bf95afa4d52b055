// Stand-in for the product's missing ProductManifest class, which hides resource names from a
// reader. It decodes nothing: the name is made from the number alone, different for each number.
namespace SelvaZo.Properties
{
    internal static class ProductManifest
    {
        internal static string Decode(int number)
        {
            return "n" + (uint)number;
        }
    }
}
