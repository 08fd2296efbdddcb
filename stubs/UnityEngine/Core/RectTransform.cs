// Stand-in for the engine's RectTransform (UnityEngine): anchors, pivot, anchoredPosition, sizeDelta and offsets,
// with rect and corners computed from the parent's rect (no layout pass). A root rect spans a 1920x1080 screen.
using System;

namespace UnityEngine
{
    public sealed partial class RectTransform : Transform
    {
        public enum Edge
        {
            Left,
            Right,
            Top,
            Bottom
        }

        public enum Axis
        {
            Horizontal,
            Vertical
        }

        Vector2 anchorMinV = new Vector2(0.5f, 0.5f);
        Vector2 anchorMaxV = new Vector2(0.5f, 0.5f);
        Vector2 pivotV = new Vector2(0.5f, 0.5f);
        Vector2 sizeDeltaV = new Vector2(100f, 100f);

        RectTransform()
        {
        }

        public Vector2 anchorMin
        {
            get => anchorMinV;
            set
            {
                Vector2 a = anchoredPosition;
                anchorMinV = value;
                anchoredPosition = a;
            }
        }

        public Vector2 anchorMax
        {
            get => anchorMaxV;
            set
            {
                Vector2 a = anchoredPosition;
                anchorMaxV = value;
                anchoredPosition = a;
            }
        }

        public Vector2 pivot
        {
            get => pivotV;
            set
            {
                Vector2 a = anchoredPosition;
                pivotV = value;
                anchoredPosition = a;
            }
        }

        public Vector2 sizeDelta
        {
            get => sizeDeltaV;
            set => sizeDeltaV = value;
        }

        static Vector2 Lerp(Vector2 a, Vector2 b, Vector2 t) => new Vector2(a.x + (b.x - a.x) * t.x, a.y + (b.y - a.y) * t.y);

        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(-960f, -540f, 1920f, 1080f);

        Vector2 AnchorReference
        {
            get
            {
                if (!(parent is RectTransform p))
                {
                    return Vector2.zero;
                }
                Rect r = p.rect;
                Vector2 a = Lerp(anchorMinV, anchorMaxV, pivotV);
                return new Vector2(r.x + r.width * a.x, r.y + r.height * a.y);
            }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 lp = localPosition;
                Vector2 reference = AnchorReference;
                return new Vector2(lp.x - reference.x, lp.y - reference.y);
            }
            set
            {
                Vector2 reference = AnchorReference;
                localPosition = new Vector3(value.x + reference.x, value.y + reference.y, localPosition.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector3(a.x, a.y, localPosition.z);
            }
            set
            {
                anchoredPosition = new Vector2(value.x, value.y);
                Vector3 lp = localPosition;
                localPosition = new Vector3(lp.x, lp.y, value.z);
            }
        }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                float w = pr.width * (anchorMaxV.x - anchorMinV.x) + sizeDeltaV.x;
                float h = pr.height * (anchorMaxV.y - anchorMinV.y) + sizeDeltaV.y;
                return new Rect(-pivotV.x * w, -pivotV.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x - sizeDeltaV.x * pivotV.x, a.y - sizeDeltaV.y * pivotV.y);
            }
            set
            {
                Vector2 current = offsetMin;
                Vector2 d = new Vector2(value.x - current.x, value.y - current.y);
                sizeDeltaV = new Vector2(sizeDeltaV.x - d.x, sizeDeltaV.y - d.y);
                Vector2 a = anchoredPosition;
                anchoredPosition = new Vector2(a.x + d.x * (1f - pivotV.x), a.y + d.y * (1f - pivotV.y));
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x + sizeDeltaV.x * (1f - pivotV.x), a.y + sizeDeltaV.y * (1f - pivotV.y));
            }
            set
            {
                Vector2 current = offsetMax;
                Vector2 d = new Vector2(value.x - current.x, value.y - current.y);
                sizeDeltaV = new Vector2(sizeDeltaV.x + d.x, sizeDeltaV.y + d.y);
                Vector2 a = anchoredPosition;
                anchoredPosition = new Vector2(a.x + d.x * pivotV.x, a.y + d.y * pivotV.y);
            }
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
            fourCornersArray[1] = new Vector3(r.x, r.y + r.height, 0f);
            fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height, 0f);
            fourCornersArray[3] = new Vector3(r.x + r.width, r.y, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect pr = ParentRect;
            if (axis == Axis.Horizontal)
            {
                sizeDeltaV = new Vector2(size - pr.width * (anchorMaxV.x - anchorMinV.x), sizeDeltaV.y);
            }
            else
            {
                sizeDeltaV = new Vector2(sizeDeltaV.x, size - pr.height * (anchorMaxV.y - anchorMinV.y));
            }
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchor = end ? 1f : 0f;
            if (axis == 0)
            {
                anchorMinV = new Vector2(anchor, anchorMinV.y);
                anchorMaxV = new Vector2(anchor, anchorMaxV.y);
                sizeDeltaV = new Vector2(size, sizeDeltaV.y);
                Vector2 a = anchoredPosition;
                anchoredPosition = new Vector2(end ? -inset - size * (1f - pivotV.x) : inset + size * pivotV.x, a.y);
            }
            else
            {
                anchorMinV = new Vector2(anchorMinV.x, anchor);
                anchorMaxV = new Vector2(anchorMaxV.x, anchor);
                sizeDeltaV = new Vector2(sizeDeltaV.x, size);
                Vector2 a = anchoredPosition;
                anchoredPosition = new Vector2(a.x, end ? -inset - size * (1f - pivotV.y) : inset + size * pivotV.y);
            }
        }

        public void ForceUpdateRectTransforms()
        {
        }
    }
}
