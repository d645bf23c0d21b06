/*
 * A plain list of codes with no logic; Normal is zero, the default.
 */
namespace HelloDoor
{
    public enum LyncEventCode
    {
        Normal,
        ShuttingDown,
        IncorrectCredential,
        IncorrectCredentialRequestCalendarData,
        UnableToSignIn,
        LogoffAndUnableToSignIn,
        LostNetwork
    }
}
