/*
 * Declares a delegate that receives a UIUser, plus gender and object-type enums whose last members
 * are UNKNOWN and NONE.
 */
namespace SelvaZo
{
    public delegate void UserEventHandler(UIUser user);
    public enum eGender
    {
        FEMALE,
        MALE,
        UNKNOWN
    }
    public enum eObjectType
    {
        USER,
        USER_FEMALE,
        GROUP,
        PAGE,
        APP,
        THREAD,
        NONE
    }
}
