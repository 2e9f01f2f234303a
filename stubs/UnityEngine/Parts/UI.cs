// Stand-in for the engine's UI: graphics, buttons, sliders and scroll views kept as state, Canvas,
// and RectTransformUtility's conversions between screen, world and rect-local points. Nothing is
// laid out or drawn.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
    }

    public class Button : Behaviour
    {
        private Image mImage;

        public UnityEvent onClick { get; set; } = new UnityEvent();
        public bool interactable { get; set; } = true;

        // The target graphic; by default the Image on the same object, as the editor assigns it.
        public Image image
        {
            get
            {
                if (mImage == null)
                {
                    mImage = GetComponent<Image>();
                }
                return mImage;
            }
        }

        // Run-time listeners are not copied by Instantiate.
        internal override void OnCloned()
        {
            onClick = new UnityEvent();
        }
    }

    public class Slider : Behaviour
    {
        private float mMin;
        private float mMax = 1f;
        private float mValue;

        public float minValue
        {
            get { return mMin; }
            set
            {
                mMin = value;
                this.value = mValue;
            }
        }

        public float maxValue
        {
            get { return mMax; }
            set
            {
                mMax = value;
                this.value = mValue;
            }
        }

        public float value
        {
            get { return mValue; }
            set { mValue = Mathf.Clamp(value, mMin, mMax); }
        }

        public float normalizedValue
        {
            get { return Mathf.InverseLerp(mMin, mMax, mValue); }
            set { this.value = Mathf.Lerp(mMin, mMax, value); }
        }
    }

    public class ScrollRect : Behaviour
    {
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        // There is no pending layout to rebuild.
        public static void ForceUpdateCanvases()
        {
        }
    }

    public static class RectTransformUtility
    {
        // Without a camera a screen-space canvas is meant: world x and y are the pixels.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        // Casts the screen point onto the rect's plane: straight along z without a camera.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            Ray ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
            Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
            float enter;
            if (!plane.Raycast(ray, out enter))
            {
                worldPoint = Vector3.zero;
                return false;
            }
            worldPoint = ray.GetPoint(enter);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world))
            {
                localPoint = Vector2.zero;
                return false;
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}
