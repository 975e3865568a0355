// Stand-in for the AR.Drone 1.0 (a device): makes the UVLC frames the drone stand-in sends, after
// shared/drone-protocol.md; flat 8x8 blocks, DC only.
using System;
using System.Collections.Generic;

namespace Velrivo.Interactive.Drone.StandIn
{
    /// <summary>
    /// Writes bits into 32-bit little-endian words, each from its most significant bit.
    /// </summary>
    public class BitStreamWriter
    {
        private readonly List<Byte> bytes = new List<Byte>();
        private UInt32 word;
        private Int32 count;

        public void Write(UInt32 value, Int32 bits)
        {
            for (Int32 bit = bits - 1; bit >= 0; bit--)
            {
                this.word = (this.word << 1) | ((value >> bit) & 1);
                if (++this.count == 32)
                {
                    this.bytes.AddRange(BitConverter.GetBytes(this.word));
                    this.word = 0;
                    this.count = 0;
                }
            }
        }

        /// <summary>
        /// Pads with zeros to the next multiple of the given number of bits.
        /// </summary>
        public void Align(Int32 bits)
        {
            while ((this.bytes.Count * 8 + this.count) % bits != 0)
            {
                this.Write(0, 1);
            }
        }

        public Byte[] ToArray()
        {
            this.Align(32);
            return this.bytes.ToArray();
        }
    }

    public static class VideoFrame
    {
        /// <summary>
        /// A frame of width x height (320x240 or 176x144) in quantizer 1: a grey image (40) with
        /// one reddish macroblock column (Y 200, Cr 200) at the frame number modulo the columns.
        /// </summary>
        public static Byte[] Create(UInt32 frameNumber, Int32 width, Int32 height)
        {
            BitStreamWriter writer = new BitStreamWriter();
            writer.Write(0x20, 22);
            writer.Write(width == 320 ? 2u : 1u, 2);
            writer.Write(2, 3);
            writer.Write(0, 3);
            writer.Write(1, 5);
            writer.Write(frameNumber, 32);
            Int32 columns = width / 16;
            for (Int32 gob = 0; gob < height / 16; gob++)
            {
                if (gob > 0)
                {
                    writer.Align(8);
                    writer.Write(0x20u | (UInt32)gob, 22);
                    writer.Write(1, 5);
                }
                for (Int32 column = 0; column < columns; column++)
                {
                    Boolean lit = column == frameNumber % columns;
                    writer.Write(0, 1);
                    writer.Write(0x80, 8);
                    for (Int32 block = 0; block < 4; block++)
                    {
                        writer.Write(lit ? 800u : 160u, 10);
                    }
                    writer.Write(512, 10);
                    writer.Write(lit ? 800u : 512u, 10);
                }
            }
            writer.Align(8);
            writer.Write(0x3F, 22);
            return writer.ToArray();
        }
    }
}
