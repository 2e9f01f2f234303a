// Stand-in for the engine's Handheld: the device's activity spinner, which a plain host never shows.
namespace UnityEngine
{
    public static class Handheld
    {
        public static void StopActivityIndicator()
        {
        }
    }
}
