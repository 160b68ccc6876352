// Stand-in for Unity (UnityEngine): baseline JPEG writer behind Texture2D.EncodeToJPG (4:4:4, the standard tables of ITU T.81 Annex K). Unity is not on these machines; see README.
using System;
using System.IO;

namespace UnityEngine
{
    internal sealed class JpegEncoder
    {
        private static readonly int[] ZigZag =
        {
            0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5, 12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
            35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51, 58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63
        };

        private static readonly int[] LumaQuant =
        {
            16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
            18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92, 49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99
        };

        private static readonly int[] ChromaQuant =
        {
            17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99, 24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99
        };

        private static readonly byte[] DcLumaBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
        private static readonly byte[] DcChromaBits = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };
        private static readonly byte[] DcValues = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        private static readonly byte[] AcLumaBits = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };
        private static readonly byte[] AcChromaBits = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };

        private static readonly byte[] AcLumaValues =
        {
            0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07,
            0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08, 0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0,
            0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28,
            0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49,
            0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69,
            0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89,
            0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7,
            0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5,
            0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2,
            0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8,
            0xf9, 0xfa
        };

        private static readonly byte[] AcChromaValues =
        {
            0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71,
            0x13, 0x22, 0x32, 0x81, 0x08, 0x14, 0x42, 0x91, 0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0,
            0x15, 0x62, 0x72, 0xd1, 0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26,
            0x27, 0x28, 0x29, 0x2a, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48,
            0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68,
            0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87,
            0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5,
            0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3,
            0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda,
            0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8,
            0xf9, 0xfa
        };

        private static readonly float[] Cos = BuildCos();

        private readonly int width;
        private readonly int height;
        private readonly Color[] pixels;
        private readonly int[] lumaQ;
        private readonly int[] chromaQ;
        private readonly MemoryStream output = new MemoryStream();
        private int bitBuffer;
        private int bitCount;

        public JpegEncoder(int width, int height, Color[] pixels, int quality)
        {
            this.width = width;
            this.height = height;
            this.pixels = pixels;
            quality = Math.Clamp(quality, 1, 100);
            int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
            lumaQ = ScaleTable(LumaQuant, scale);
            chromaQ = ScaleTable(ChromaQuant, scale);
        }

        private static int[] ScaleTable(int[] table, int scale)
        {
            var result = new int[64];
            for (int i = 0; i < 64; i++)
            {
                result[i] = Math.Clamp((table[i] * scale + 50) / 100, 1, 255);
            }
            return result;
        }

        private static float[] BuildCos()
        {
            var table = new float[64];
            for (int u = 0; u < 8; u++)
            {
                for (int x = 0; x < 8; x++)
                {
                    table[u * 8 + x] = MathF.Cos((2 * x + 1) * u * MathF.PI / 16f) * (u == 0 ? 1f / MathF.Sqrt(2f) : 1f) / 2f;
                }
            }
            return table;
        }

        private static void BuildCodes(byte[] bits, byte[] values, out int[] codes, out int[] sizes)
        {
            codes = new int[256];
            sizes = new int[256];
            int code = 0;
            int k = 0;
            for (int len = 1; len <= 16; len++)
            {
                for (int i = 0; i < bits[len - 1]; i++)
                {
                    codes[values[k]] = code;
                    sizes[values[k]] = len;
                    k++;
                    code++;
                }
                code <<= 1;
            }
        }

        public byte[] Encode()
        {
            BuildCodes(DcLumaBits, DcValues, out int[] dcLumaCodes, out int[] dcLumaSizes);
            BuildCodes(DcChromaBits, DcValues, out int[] dcChromaCodes, out int[] dcChromaSizes);
            BuildCodes(AcLumaBits, AcLumaValues, out int[] acLumaCodes, out int[] acLumaSizes);
            BuildCodes(AcChromaBits, AcChromaValues, out int[] acChromaCodes, out int[] acChromaSizes);

            WriteMarker(0xD8);
            WriteSegment(0xE0, new byte[] { (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 });
            var dqt = new byte[130];
            dqt[0] = 0;
            dqt[65] = 1;
            for (int i = 0; i < 64; i++)
            {
                dqt[1 + i] = (byte)lumaQ[ZigZag[i]];
                dqt[66 + i] = (byte)chromaQ[ZigZag[i]];
            }
            WriteSegment(0xDB, dqt);
            WriteSegment(0xC0, new byte[] { 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3, 1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1 });
            WriteHuffman(0x00, DcLumaBits, DcValues);
            WriteHuffman(0x10, AcLumaBits, AcLumaValues);
            WriteHuffman(0x01, DcChromaBits, DcValues);
            WriteHuffman(0x11, AcChromaBits, AcChromaValues);
            WriteSegment(0xDA, new byte[] { 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0 });

            var y = new float[64];
            var cb = new float[64];
            var cr = new float[64];
            int prevY = 0, prevCb = 0, prevCr = 0;
            for (int by = 0; by < height; by += 8)
            {
                for (int bx = 0; bx < width; bx += 8)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        int row = Math.Min(by + j, height - 1);
                        int sourceRow = height - 1 - row;
                        for (int i = 0; i < 8; i++)
                        {
                            int col = Math.Min(bx + i, width - 1);
                            Color c = pixels[sourceRow * width + col];
                            float r = Mathf.Clamp01(c.r) * 255f;
                            float g = Mathf.Clamp01(c.g) * 255f;
                            float b = Mathf.Clamp01(c.b) * 255f;
                            y[j * 8 + i] = 0.299f * r + 0.587f * g + 0.114f * b - 128f;
                            cb[j * 8 + i] = -0.168736f * r - 0.331264f * g + 0.5f * b;
                            cr[j * 8 + i] = 0.5f * r - 0.418688f * g - 0.081312f * b;
                        }
                    }
                    prevY = EncodeBlock(y, lumaQ, prevY, dcLumaCodes, dcLumaSizes, acLumaCodes, acLumaSizes);
                    prevCb = EncodeBlock(cb, chromaQ, prevCb, dcChromaCodes, dcChromaSizes, acChromaCodes, acChromaSizes);
                    prevCr = EncodeBlock(cr, chromaQ, prevCr, dcChromaCodes, dcChromaSizes, acChromaCodes, acChromaSizes);
                }
            }
            if (bitCount > 0)
            {
                WriteBits((1 << (8 - bitCount)) - 1, 8 - bitCount);
            }
            WriteMarker(0xD9);
            return output.ToArray();
        }

        private int EncodeBlock(float[] block, int[] quant, int prevDc, int[] dcCodes, int[] dcSizes, int[] acCodes, int[] acSizes)
        {
            var rows = new float[64];
            for (int j = 0; j < 8; j++)
            {
                for (int u = 0; u < 8; u++)
                {
                    float s = 0f;
                    for (int x = 0; x < 8; x++)
                    {
                        s += block[j * 8 + x] * Cos[u * 8 + x];
                    }
                    rows[j * 8 + u] = s;
                }
            }
            var coefficients = new int[64];
            for (int v = 0; v < 8; v++)
            {
                for (int u = 0; u < 8; u++)
                {
                    float s = 0f;
                    for (int j = 0; j < 8; j++)
                    {
                        s += rows[j * 8 + u] * Cos[v * 8 + j];
                    }
                    int natural = v * 8 + u;
                    coefficients[natural] = (int)MathF.Round(s / quant[natural]);
                }
            }

            int dc = coefficients[0];
            int diff = dc - prevDc;
            int category = BitLength(diff);
            WriteBits(dcCodes[category], dcSizes[category]);
            WriteValue(diff, category);

            int run = 0;
            for (int k = 1; k < 64; k++)
            {
                int value = coefficients[ZigZag[k]];
                if (value == 0)
                {
                    run++;
                    continue;
                }
                while (run > 15)
                {
                    WriteBits(acCodes[0xF0], acSizes[0xF0]);
                    run -= 16;
                }
                int size = BitLength(value);
                int symbol = (run << 4) | size;
                WriteBits(acCodes[symbol], acSizes[symbol]);
                WriteValue(value, size);
                run = 0;
            }
            if (run > 0)
            {
                WriteBits(acCodes[0x00], acSizes[0x00]);
            }
            return dc;
        }

        private static int BitLength(int value)
        {
            int v = Math.Abs(value);
            int n = 0;
            while (v > 0)
            {
                n++;
                v >>= 1;
            }
            return n;
        }

        private void WriteValue(int value, int size)
        {
            if (size == 0)
            {
                return;
            }
            WriteBits(value < 0 ? value + (1 << size) - 1 : value, size);
        }

        private void WriteBits(int code, int size)
        {
            for (int i = size - 1; i >= 0; i--)
            {
                bitBuffer = (bitBuffer << 1) | ((code >> i) & 1);
                bitCount++;
                if (bitCount == 8)
                {
                    output.WriteByte((byte)bitBuffer);
                    if (bitBuffer == 0xFF)
                    {
                        output.WriteByte(0);
                    }
                    bitBuffer = 0;
                    bitCount = 0;
                }
            }
        }

        private void WriteMarker(int marker)
        {
            output.WriteByte(0xFF);
            output.WriteByte((byte)marker);
        }

        private void WriteSegment(int marker, byte[] data)
        {
            WriteMarker(marker);
            int length = data.Length + 2;
            output.WriteByte((byte)(length >> 8));
            output.WriteByte((byte)length);
            output.Write(data, 0, data.Length);
        }

        private void WriteHuffman(int classAndId, byte[] bits, byte[] values)
        {
            var data = new byte[1 + 16 + values.Length];
            data[0] = (byte)classAndId;
            Array.Copy(bits, 0, data, 1, 16);
            Array.Copy(values, 0, data, 17, values.Length);
            WriteSegment(0xC4, data);
        }
    }
}
