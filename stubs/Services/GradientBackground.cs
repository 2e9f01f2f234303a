// Stand-in for the camera's gradient backdrop component: it keeps the gradient and its direction;
// nothing is drawn, so SetDirty has nothing to redraw.
using UnityEngine;

namespace CALRIRO
{
    public class GradientBackground : MonoBehaviour
    {
        public Gradient Gradient = new Gradient();
        public bool InvertDirection;

        public void SetDirty()
        {
        }
    }
}
