// Stand-in for UnityEngine.Assertions: the namespace only (the game imports it and calls nothing in it).
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
