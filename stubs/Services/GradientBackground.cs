// Stand-in for the camera's gradient backdrop component: SetDirty recomputes the backdrop's
// bottom and top colours from the Gradient (swapped when InvertDirection is set).
using UnityEngine;

namespace CALRIRO
{
    public class GradientBackground : MonoBehaviour
    {
        public Gradient Gradient = new Gradient();
        public bool InvertDirection;

        public Color BottomColor { get; private set; }
        public Color TopColor { get; private set; }

        public void SetDirty()
        {
            BottomColor = Gradient.Evaluate(InvertDirection ? 1f : 0f);
            TopColor = Gradient.Evaluate(InvertDirection ? 0f : 1f);
        }
    }
}
