/*
 * Licensing enums: running modes with explicit, non-sequential codes, and license key kinds
 * numbered implicitly from zero, starting at UNKNOWN.
 */
namespace SylaRix
{
    public enum PRODUCT_RUNNING_MODE
    {
        RM_TRIAL = 44,
        RM_TRIAL_EXPIRED = 50,
        RM_BETA = 52,
        RM_BETA_EXPIRED = 67,
        RM_SUBSCRIPTION = 17,
        RM_SUBSCRIPTION_EXPIRED = 32,
        RM_PIRATED = 83,
        /// <summary>
        /// int.MaxValue keeps this code apart from every other value.
        /// </summary>
        RM_INVALID = int.MaxValue,
        /// <summary>
        /// The codes 1 to 5 share the enum with the RM_ values without colliding.
        /// </summary>
        ONEDAY = 1,
        DENIED = 2,
        EXCEEDED = 3,
        WRONG_COMPUTER = 4,
        EXPIRED = 5,
    }

    public enum LICKEY_KIND
    {
        LICKEY_KIND_UNKNOWN,
        LICKEY_KIND_TRIAL,
        LICKEY_KIND_BETA,
        LICKEY_KIND_SUBSCRIPTION_CLIENT,
        LICKEY_KIND_SUBSCRIPTION_SERVER,
    }



}
