/*
 * An entity policy stored under the tag name "group".
 */
namespace SelvaZo
{
    public class ObreZoGroupPolicy : ObreZoEntityPolicy
    {
        public ObreZoGroupPolicy()
            : base("group")
        {
        }
    }
}
