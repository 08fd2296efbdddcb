// Stand-in for the Steamworks (Facepunch) Data.Image: RGBA pixels of an avatar.
namespace Steamworks.Data
{
    public partial struct Image
    {
        public uint Width;
        public uint Height;
        public byte[] Data;

        public Color GetPixel(int x, int y)
        {
            int i = (y * (int)Width + x) * 4;
            return new Color { r = Data[i], g = Data[i + 1], b = Data[i + 2], a = Data[i + 3] };
        }
    }

    public partial struct Color
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;
    }
}
