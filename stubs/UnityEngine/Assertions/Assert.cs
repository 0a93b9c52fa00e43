// Plain stand-in for the Unity engine (UnityEngine.Assertions.Assert): the game imports the
// namespace but calls no member.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
