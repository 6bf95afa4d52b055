/*
 * Licensing types: SKU kinds numbered 1 to 4, a product code paired with its SKU, and time
 * statuses.
 */
namespace SelvaZo
{
    public enum SKU_TYPE
    {
        LT_SINGLE_MONTH = 1,
        LT_MULTI_MONTH = 2,
        LT_SINGLE_ANNUAL = 3,
        LT_MULTI_ANNUAL = 4
    }
    public struct PRODUCT
    {
        public int Code;
        public SKU_TYPE LicenseType;
    }
    public enum TimeStatus
    {
        TRIAL,
        CLOCKMODIFY,
        EXPIRED
    }
}
