/*
 * Decodes one UVLC frame at a time into Bgr24 pixels and hands each out as a frozen WPF bitmap.
 * DecodeFrame reads the picture header to size the image, then walks the frame one GOB (a row of
 * 16-pixel macroblocks) at a time. For each macroblock, DecodeMacroBlock fills its coefficient
 * blocks from the bit stream and WriteMacroBlock turns them into pixels at once. The stream, bit
 * cursor and running quantizer are fields shared by these methods, so an instance decodes one
 * frame at a time. Each macroblock must be written before the next is decoded, because a later
 * quantizer change would alter its dequantization.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Velrivo.Interactive.Drone.Control
{
    /// <summary>
    /// Decodes the drone's UVLC frames: one ImageSlice per GOB, dequantized, inverse DCT, YCbCr
    /// 4:2:0 to RGB.
    /// </summary>
    internal class VideoDecoder
    {
        #region Constants

        private const Int32 CONST_BlockWidth = 8;
        private const Int32 CONST_MacroBlockWidth = 16;
        private const Int32 CONST_BytesPerPixel = 3;
        /// <summary>
        /// 0000 0000 0000 0000 1 followed by a GOB number of 5 bits.
        /// </summary>
        private const UInt32 CONST_StartCode = 0x20;
        /// <summary>
        /// End-of-frame code: the start code with GOB number 31 (0x20 | 0x1F).
        /// </summary>
        private const UInt32 CONST_EndCode = 0x3F;
        /// <summary>
        /// Maps the n-th coefficient in coded order to its row * 8 + column index in the block;
        /// entry 2 is 8, which is row 1, column 0.
        /// </summary>
        private static readonly Int32[] ZigZag =
        {
            0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5, 12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
            35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51, 58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63
        };
        /// <summary>
        /// Indexed by a 2-bit code: 0 lowers the quantizer by 1, 1 lowers it by 2, 2 raises it by 1
        /// and 3 raises it by 2.
        /// </summary>
        private static readonly Int32[] QuantizerChanges = { -1, -2, 1, 2 };
        /// <summary>
        /// Cosines[x, u] = C(u) cos((2x + 1) u pi / 16) / 2, so that a flat block of DC d gives d / 8.
        /// </summary>
        private static readonly Double[,] Cosines = CreateCosines();

        #endregion

        #region Private Members

        /// <summary>
        /// DecodeFrame resets the stream and cursor for each frame, while the quantizer carries
        /// over from macroblock to macroblock within a GOB.
        /// </summary>
        private Byte[] stream;
        private Int32 bitPosition;
        private Int32 quantizer;

        #endregion

        internal event EventHandler<ImageCompleteEventArgs> ImageComplete;

        /// <summary>
        /// Set from each frame's header, so Width and Height describe the last frame decoded.
        /// </summary>
        internal Int32 Width { get; private set; }

        internal Int32 Height { get; private set; }

        /// <summary>
        /// Decodes one frame and raises ImageComplete with it as a frozen image.
        /// </summary>
        internal void AddImageStream(Byte[] frame)
        {
            Byte[] pixels = this.DecodeFrame(frame);
            // The stride is Width * 3 bytes, one Bgr24 row with no padding.
            BitmapSource image = BitmapSource.Create(this.Width, this.Height, 96, 96, PixelFormats.Bgr24, null, pixels, this.Width * CONST_BytesPerPixel);
            // Freezing lets handlers on other threads use the bitmap.
            image.Freeze();
            EventHandler<ImageCompleteEventArgs> eventHandler = this.ImageComplete;
            if (eventHandler != null)
            {
                eventHandler(this, new ImageCompleteEventArgs(image));
            }
        }

        /// <summary>
        /// Decodes one frame to Bgr24 pixels, Width x Height; a frame that does not follow the
        /// format throws InvalidDataException.
        /// </summary>
        internal Byte[] DecodeFrame(Byte[] frame)
        {
            this.stream = frame;
            this.bitPosition = 0;
            if (this.ReadBits(22) != CONST_StartCode)
            {
                throw new InvalidDataException("The frame has no picture start code.");
            }
            UInt32 format = this.ReadBits(2);
            // The size is shifted by resolution - 1, so resolution 0 is refused, and only formats
            // 1 and 2 have base sizes.
            Int32 resolution = (Int32)this.ReadBits(3);
            if (resolution == 0 || (format != 1 && format != 2))
            {
                throw new InvalidDataException("The frame has an unknown format.");
            }
            // For example, format 2 with resolution 2 gives 160 << 1 = 320 by 240, and format 1
            // with resolution 2 gives 176 by 144.
            this.Width = (format == 1 ? 88 : 160) << (resolution - 1);
            this.Height = (format == 1 ? 72 : 120) << (resolution - 1);
            this.ReadBits(3);
            this.quantizer = (Int32)this.ReadBits(5);
            this.ReadBits(32);

            Byte[] pixels = new Byte[this.Width * this.Height * CONST_BytesPerPixel];
            // There is one GOB per 16 pixel rows; 320 by 240 gives 15 GOBs of 20 macroblocks each.
            for (Int32 gob = 0; gob < this.Height / CONST_MacroBlockWidth; gob++)
            {
                if (gob > 0)
                {
                    // Each later GOB header starts on a byte boundary and carries its own number,
                    // so a stream that is out of step throws here; its 5 bits then replace the
                    // quantizer.
                    this.Align();
                    if (this.ReadBits(22) != (CONST_StartCode | (UInt32)gob))
                    {
                        throw new InvalidDataException("GOB " + gob + " has no start code.");
                    }
                    this.quantizer = (Int32)this.ReadBits(5);
                }
                ImageSlice slice = new ImageSlice(this.Width / CONST_MacroBlockWidth);
                for (Int32 index = 0; index < slice.MacroBlocks.Count; index++)
                {
                    this.DecodeMacroBlock(slice.MacroBlocks[index]);
                    this.WriteMacroBlock(slice.MacroBlocks[index], pixels, index * CONST_MacroBlockWidth, gob * CONST_MacroBlockWidth);
                }
            }
            this.Align();
            if (this.ReadBits(22) != CONST_EndCode)
            {
                throw new InvalidDataException("The frame has no end code.");
            }
            return pixels;
        }

        #region Private Methods

        /// <summary>
        /// Reads count bits of the 32-bit little-endian words, each from its most significant bit.
        /// </summary>
        private UInt32 ReadBits(Int32 count)
        {
            UInt32 value = 0;
            for (Int32 index = 0; index < count; index++)
            {
                // Bits come in 32-bit words, and reading from a word that starts past the end
                // throws. Missing bytes of a partial last word read as 0.
                Int32 word = this.bitPosition >> 5;
                if (word * 4 >= this.stream.Length)
                {
                    throw new InvalidDataException("The frame is cut short.");
                }
                // For example, bitPosition 0 is bit 31 of word 0, which is byteIndex 3, bit 7, so
                // the top bit of the fourth byte comes first.
                Int32 bit = 31 - (this.bitPosition & 31);
                Int32 byteIndex = word * 4 + (bit >> 3);
                Int32 data = byteIndex < this.stream.Length ? this.stream[byteIndex] : 0;
                value = (value << 1) | (UInt32)((data >> (bit & 7)) & 1);
                this.bitPosition++;
            }
            return value;
        }

        private void Align()
        {
            // Rounds the cursor up to a multiple of 8; 13 becomes 16, and 16 stays 16.
            this.bitPosition = (this.bitPosition + 7) & ~7;
        }

        /// <summary>
        /// Counts 0 bits up to the terminating 1, which it consumes; more than limit zeros throws.
        /// </summary>
        private Int32 ReadLeadingZeros(Int32 limit)
        {
            Int32 zeros = 0;
            while (this.ReadBits(1) == 0)
            {
                if (++zeros > limit)
                {
                    throw new InvalidDataException("The frame has an unknown code.");
                }
            }
            return zeros;
        }

        private void DecodeMacroBlock(MacroBlock macroBlock)
        {
            // A leading 1 marks the macroblock as not coded: nothing more is read, and its blocks
            // keep whatever coefficients they hold.
            if (this.ReadBits(1) == 1)
            {
                return;
            }
            UInt32 header = this.ReadBits(8);
            // Bit 6 announces a 2-bit quantizer change; bits 0 to 5 say which blocks carry AC
            // coefficients.
            if ((header & 0x40) != 0)
            {
                this.quantizer += QuantizerChanges[this.ReadBits(2)];
            }
            for (Int32 block = 0; block < macroBlock.DataBlocks.Count; block++)
            {
                Int16[] coefficients = macroBlock.DataBlocks[block];
                // Every block, coded or not, has a 10-bit DC value, read as unsigned 0 to 1023.
                coefficients[0] = (Int16)this.ReadBits(10);
                Int32 position = 1;
                // The condition never changes inside the loop; only the end-of-block code or a
                // throw leaves it.
                while (((header >> block) & 1) != 0)
                {
                    Int32 zeros = this.ReadLeadingZeros(6);
                    // With z leading zeros, the run is z when z < 2, otherwise 2^(z-1) plus z - 1
                    // further bits; for example, 001 followed by bit 1 gives 2 + 1 = 3.
                    Int32 run = zeros < 2 ? zeros : (1 << (zeros - 1)) + (Int32)this.ReadBits(zeros - 1);
                    zeros = this.ReadLeadingZeros(7);
                    // A level code of exactly one zero ends the block.
                    if (zeros == 1)
                    {
                        break;
                    }
                    // No zeros means level 1; otherwise the level is read like the run, so 0001
                    // followed by 10 gives 4 + 2 = 6.
                    Int32 level = zeros == 0 ? 1 : (1 << (zeros - 1)) + (Int32)this.ReadBits(zeros - 1);
                    position += run;
                    // The run skips zero coefficients in coded order, so position 63 is the last
                    // one that fits.
                    if (position >= coefficients.Length)
                    {
                        throw new InvalidDataException("A block has more than 64 coefficients.");
                    }
                    // The sign bit follows the level, and 1 means negative.
                    coefficients[ZigZag[position++]] = (Int16)(this.ReadBits(1) == 1 ? -level : level);
                }
            }
        }

        /// <summary>
        /// Dequantizes (row i, column j times 1 + (1 + i + j) * quantizer) and runs the 8x8
        /// inverse DCT.
        /// </summary>
        private Byte[] InverseTransform(Int16[] coefficients)
        {
            // The first pass runs the inverse transform down each column j into rows[y * 8 + j],
            // applying the dequantization factor to each coefficient as it is summed.
            Double[] rows = new Double[coefficients.Length];
            for (Int32 y = 0; y < CONST_BlockWidth; y++)
            {
                for (Int32 j = 0; j < CONST_BlockWidth; j++)
                {
                    for (Int32 i = 0; i < CONST_BlockWidth; i++)
                    {
                        rows[y * CONST_BlockWidth + j] += Cosines[y, i] * coefficients[i * CONST_BlockWidth + j] * (1 + (1 + i + j) * this.quantizer);
                    }
                }
            }
            Byte[] samples = new Byte[coefficients.Length];
            for (Int32 y = 0; y < CONST_BlockWidth; y++)
            {
                for (Int32 x = 0; x < CONST_BlockWidth; x++)
                {
                    Double sample = 0;
                    for (Int32 j = 0; j < CONST_BlockWidth; j++)
                    {
                        sample += Cosines[x, j] * rows[y * CONST_BlockWidth + j];
                    }
                    // The second pass runs along each row. A block with only DC d gives d * (1 +
                    // quantizer) / 8 everywhere; for example, d 128 with quantizer 3 gives 64.
                    samples[y * CONST_BlockWidth + x] = Clamp(sample);
                }
            }
            return samples;
        }

        /// <summary>
        /// Writes the macroblock's 16x16 pixels at (left, top): Y0 to Y3 as its quarters, Cb and
        /// Cr over the whole of it.
        /// </summary>
        private void WriteMacroBlock(MacroBlock macroBlock, Byte[] pixels, Int32 left, Int32 top)
        {
            // Expects at least six blocks: 0 to 3 luma, 4 Cb and 5 Cr.
            Byte[][] samples = new Byte[macroBlock.DataBlocks.Count][];
            for (Int32 block = 0; block < samples.Length; block++)
            {
                samples[block] = this.InverseTransform(macroBlock.DataBlocks[block]);
            }
            for (Int32 y = 0; y < CONST_MacroBlockWidth; y++)
            {
                for (Int32 x = 0; x < CONST_MacroBlockWidth; x++)
                {
                    // Luma block (y / 8) * 2 + x / 8 gives 0 top-left, 1 top-right, 2 bottom-left
                    // and 3 bottom-right.
                    Double luma = samples[(y / CONST_BlockWidth) * 2 + x / CONST_BlockWidth][(y % CONST_BlockWidth) * CONST_BlockWidth + x % CONST_BlockWidth];
                    // Each chroma sample covers 2 x 2 pixels, and subtracting 128 centres Cb and
                    // Cr on zero.
                    Double blue = samples[4][(y / 2) * CONST_BlockWidth + x / 2] - 128.0;
                    Double red = samples[5][(y / 2) * CONST_BlockWidth + x / 2] - 128.0;
                    // For example, with Width 320, left 32, top 16 and x = y = 0, the offset is
                    // (16 * 320 + 32) * 3 = 15456.
                    Int32 offset = ((top + y) * this.Width + left + x) * CONST_BytesPerPixel;
                    // Bytes go blue, green, red, which is the Bgr24 order.
                    pixels[offset] = Clamp(luma + 1.772 * blue);
                    pixels[offset + 1] = Clamp(luma - 0.344 * blue - 0.714 * red);
                    pixels[offset + 2] = Clamp(luma + 1.402 * red);
                }
            }
        }

        private static Byte Clamp(Double value)
        {
            // Math.Round rounds halves to even, so 12.5 gives 12, and the result is then held to
            // 0..255.
            return (Byte)Math.Max(0, Math.Min(255, Math.Round(value)));
        }

        private static Double[,] CreateCosines()
        {
            Double[,] cosines = new Double[CONST_BlockWidth, CONST_BlockWidth];
            for (Int32 x = 0; x < CONST_BlockWidth; x++)
            {
                for (Int32 u = 0; u < CONST_BlockWidth; u++)
                {
                    // C(0) is the square root of one half, so Cosines[x, 0] is about 0.354 and its
                    // square is 1/8.
                    cosines[x, u] = (u == 0 ? Math.Sqrt(0.5) : 1.0) * Math.Cos((2 * x + 1) * u * Math.PI / 16) / 2;
                }
            }
            return cosines;
        }

        #endregion
    }
}
