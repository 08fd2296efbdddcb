// Stand-in for the UnityGifDecoder library's GifStream (ThreeDISevenZeroR.UnityGifDecoder): walks a GIF file's
// blocks for real (header size, one Image token per frame with its delay, comments); frame pixels are left blank
// because no served package here decodes GIF image data.
using System;
using System.IO;
using ThreeDISevenZeroR.UnityGifDecoder.Model;
using UnityEngine;

namespace ThreeDISevenZeroR.UnityGifDecoder
{
    public partial class GifStream : IDisposable
    {
        public enum Token
        {
            Header,
            Image,
            Comment,
            EndOfFile
        }

        readonly BinaryReader reader;
        int nextDelayHundredths;

        public Token CurrentToken { get; private set; }
        public GifHeader Header { get; private set; }
        public bool HasMoreData => CurrentToken != Token.EndOfFile;

        public GifStream(string path) : this(File.ReadAllBytes(path))
        {
        }

        public GifStream(byte[] bytes)
        {
            reader = new BinaryReader(new MemoryStream(bytes ?? Array.Empty<byte>()));
            string signature = new string(reader.ReadChars(3));
            if (signature != "GIF")
            {
                throw new InvalidDataException("Not a GIF file");
            }
            reader.ReadBytes(3);
            Header = new GifHeader { width = reader.ReadUInt16(), height = reader.ReadUInt16() };
            byte packed = reader.ReadByte();
            reader.ReadBytes(2);
            if ((packed & 0x80) != 0)
            {
                reader.ReadBytes(3 << ((packed & 7) + 1));
            }
            CurrentToken = Token.Header;
        }

        public GifImage ReadImage()
        {
            reader.ReadBytes(8);
            byte packed = reader.ReadByte();
            if ((packed & 0x80) != 0)
            {
                reader.ReadBytes(3 << ((packed & 7) + 1));
            }
            reader.ReadByte();
            SkipSubBlocks();
            GifImage image = new GifImage
            {
                colors = new Color32[Header.width * Header.height],
                delay = nextDelayHundredths * 10
            };
            Advance();
            return image;
        }

        public void SkipToken()
        {
            if (CurrentToken == Token.Image)
            {
                ReadImage();
                return;
            }
            if (CurrentToken == Token.Comment)
            {
                SkipSubBlocks();
            }
            Advance();
        }

        void Advance()
        {
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                byte block = reader.ReadByte();
                if (block == 0x2C)
                {
                    CurrentToken = Token.Image;
                    return;
                }
                if (block != 0x21)
                {
                    break;
                }
                byte label = reader.ReadByte();
                if (label == 0xFE)
                {
                    CurrentToken = Token.Comment;
                    return;
                }
                if (label == 0xF9)
                {
                    reader.ReadBytes(2);
                    nextDelayHundredths = reader.ReadUInt16();
                    reader.ReadByte();
                }
                SkipSubBlocks();
            }
            CurrentToken = Token.EndOfFile;
        }

        void SkipSubBlocks()
        {
            int size;
            while (reader.BaseStream.Position < reader.BaseStream.Length && (size = reader.ReadByte()) > 0)
            {
                reader.ReadBytes(size);
            }
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}

namespace ThreeDISevenZeroR.UnityGifDecoder.Model
{
    public partial class GifHeader
    {
        public int width;
        public int height;
    }

    public partial class GifImage
    {
        public Color32[] colors;
        public int delay;

        public float SafeDelaySeconds => (delay < 20 ? 100 : delay) / 1000f;
    }
}
