namespace Gravity.ColorRoad
{
    /// <summary>
    /// Body of the login reply; no field of it is read yet.
    /// </summary>
    public class LoginReplyMessage
    {
    }
}
