// Stand-in for the product's missing class j, which hides XML tag names from a reader. It decodes
// nothing: the name is made from the number alone, a valid XML name, different for each number.
namespace SelvaZo
{
    internal static class j
    {
        internal static string bv(int number)
        {
            return "n" + (uint)number;
        }
    }
}
