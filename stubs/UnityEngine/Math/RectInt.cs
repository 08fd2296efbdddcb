// Stand-in for the engine's RectInt (UnityEngine): an integer rectangle by position and size.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public partial struct RectInt : IEquatable<RectInt>
    {
        public int x;
        public int y;
        public int width;
        public int height;

        public RectInt(int xMin, int yMin, int width, int height)
        {
            x = xMin;
            y = yMin;
            this.width = width;
            this.height = height;
        }

        public RectInt(Vector2Int position, Vector2Int size)
        {
            x = position.x;
            y = position.y;
            width = size.x;
            height = size.y;
        }

        public int xMin
        {
            get => Math.Min(x, x + width);
            set
            {
                int oldMax = xMax;
                x = value;
                width = oldMax - x;
            }
        }

        public int yMin
        {
            get => Math.Min(y, y + height);
            set
            {
                int oldMax = yMax;
                y = value;
                height = oldMax - y;
            }
        }

        public int xMax
        {
            get => Math.Max(x, x + width);
            set => width = value - x;
        }

        public int yMax
        {
            get => Math.Max(y, y + height);
            set => height = value - y;
        }

        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);

        public Vector2Int min
        {
            get => new Vector2Int(xMin, yMin);
            set
            {
                xMin = value.x;
                yMin = value.y;
            }
        }

        public Vector2Int max
        {
            get => new Vector2Int(xMax, yMax);
            set
            {
                xMax = value.x;
                yMax = value.y;
            }
        }

        public Vector2Int position
        {
            get => new Vector2Int(x, y);
            set
            {
                x = value.x;
                y = value.y;
            }
        }

        public Vector2Int size
        {
            get => new Vector2Int(width, height);
            set
            {
                width = value.x;
                height = value.y;
            }
        }

        public void SetMinMax(Vector2Int minPosition, Vector2Int maxPosition)
        {
            min = minPosition;
            max = maxPosition;
        }

        public void ClampToBounds(RectInt bounds)
        {
            position = new Vector2Int(Math.Max(Math.Min(bounds.xMax, position.x), bounds.xMin), Math.Max(Math.Min(bounds.yMax, position.y), bounds.yMin));
            size = new Vector2Int(Math.Min(bounds.xMax - position.x, size.x), Math.Min(bounds.yMax - position.y, size.y));
        }

        public bool Contains(Vector2Int position)
        {
            return position.x >= xMin && position.y >= yMin && position.x < xMax && position.y < yMax;
        }

        public bool Overlaps(RectInt other)
        {
            return other.xMin < xMax && other.xMax > xMin && other.yMin < yMax && other.yMax > yMin;
        }

        public static bool operator ==(RectInt lhs, RectInt rhs) => lhs.x == rhs.x && lhs.y == rhs.y && lhs.width == rhs.width && lhs.height == rhs.height;
        public static bool operator !=(RectInt lhs, RectInt rhs) => !(lhs == rhs);

        public override bool Equals(object other) => other is RectInt r && Equals(r);
        public bool Equals(RectInt other) => this == other;
        public override int GetHashCode() => HashCode.Combine(x, y, width, height);

        public override string ToString() => string.Format("(x:{0}, y:{1}, width:{2}, height:{3})", x, y, width, height);
    }
}
