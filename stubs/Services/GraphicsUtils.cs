// Stand-in for the post-processing GraphicsUtils helper that MaterialFactory calls: destroys the
// object through the engine stand-in.
namespace UnityEngine.PostProcessing
{
    public static class GraphicsUtils
    {
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                Object.Destroy(obj);
            }
        }
    }
}
