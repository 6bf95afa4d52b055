/*
 * Alert severity levels with explicit values, rising from NONE (0) to HIGH (3).
 */
namespace SelvaZo
{
    public enum ObreZoAlertSeverity
    {
        NONE = 0,
        LOW = 1,
        MEDIUM = 2,
        HIGH = 3
    }
}
