using System;
using System.IO;
using System.Linq;
using System.Threading;
using Velrivo.Interactive.Drone.Control;
using Velrivo.Interactive.Drone.StandIn;
using Xunit;

namespace Velrivo.Interactive.Drone.Tests
{
    [Collection("Drone stand-in")]
    public class VideoTests
    {
        /// <summary>
        /// Reads one pixel from a row-major buffer of three bytes per pixel; at width 320, (5, 2)
        /// starts at (2 * 320 + 5) * 3 = 1935.
        /// </summary>
        private static Byte[] Pixel(Byte[] pixels, Int32 width, Int32 x, Int32 y)
        {
            return pixels.Skip((y * width + x) * 3).Take(3).ToArray();
        }

        [Theory]
        [InlineData(320, 240)]
        [InlineData(176, 144)]
        public void DecodesTheStandInFramePatternAndSize(Int32 width, Int32 height)
        {
            VideoDecoder decoder = new VideoDecoder();
            Byte[] pixels = decoder.DecodeFrame(VideoFrame.Create(3, width, height));

            // Width and Height are read after DecodeFrame, checking that the decoder took the size
            // from the frame.
            Assert.Equal(new[] { width, height }, new[] { decoder.Width, decoder.Height });
            // Columns are counted in steps of 16: column 53 in the bottom row, then 47 and 64 in
            // row 7.
            Assert.Equal(new Byte[] { 200, 149, 255 }, Pixel(pixels, width, 3 * 16 + 5, height - 1));
            Assert.Equal(new Byte[] { 40, 40, 40 }, Pixel(pixels, width, 2 * 16 + 15, 7));
            Assert.Equal(new Byte[] { 40, 40, 40 }, Pixel(pixels, width, 4 * 16, 7));
        }

        [Fact]
        public void DecodesAcCoefficientsThroughTheRunAndLevelCodes()
        {
            BitStreamWriter writer = new BitStreamWriter();
            // Writes a string of '0' and '1' characters one bit at a time, so the variable-length
            // codes below can be spelled out as they appear in the stream.
            Action<String> write = bits => { foreach (Char bit in bits) { writer.Write(bit == '1' ? 1u : 0u, 1); } };
            writer.Write(0x20, 22);
            write("01" + "010" + "000" + "00001");
            writer.Write(0, 32);
            write("0" + "11000001" + "10");
            write("0000111001" + "100111" + "0001000001110" + "10001011" + "101");
            writer.Write(0, 30);
            writer.Write(341, 10);
            writer.Write(341, 10);
            // Each group after the first opens on a byte boundary with a 22-bit header carrying
            // the loop index in its low bits; the first group writes ten one bits, the rest
            // eleven.
            for (Int32 gob = 0; gob < 9; gob++)
            {
                if (gob > 0)
                {
                    writer.Align(8);
                    writer.Write(0x20u | (UInt32)gob, 22);
                    writer.Write(1, 5);
                }
                write(new String('1', gob == 0 ? 10 : 11));
            }
            writer.Align(8);
            // The stream ends byte-aligned with one more 22-bit value.
            writer.Write(0x3F, 22);

            Byte[] pixels = new VideoDecoder().DecodeFrame(writer.ToArray());

            // The quantizer 1 goes up by 1 to 2. DC 57, then -3, four zeros, 7, -5: rows and
            // columns (0,0), (0,1), (0,3), (1,2); Cb and Cr 341 * 3 / 8 = 128, no colour.
            Int32[,] coefficients = { { 0, 0, 57 }, { 0, 1, -3 }, { 0, 3, 7 }, { 1, 2, -5 } };
            // One-dimensional DCT basis with the square root of one half as the scale for index 0,
            // so basis(0, x) is about 0.354 for every x.
            Func<Int32, Int32, Double> basis = (u, x) => (u == 0 ? Math.Sqrt(0.5) : 1) * Math.Cos((2 * x + 1) * u * Math.PI / 16) / 2;
            for (Int32 y = 0; y < 8; y++)
            {
                for (Int32 x = 0; x < 8; x++)
                {
                    Double expected = 0;
                    for (Int32 k = 0; k < 4; k++)
                    {
                        Int32 i = coefficients[k, 0], j = coefficients[k, 1];
                        // Each level is scaled by 1 + (1 + i + j) * 2 for quantizer 2: the DC 57
                        // becomes 171, which alone adds 171 * 0.354 * 0.354 = 21.375 to every
                        // pixel.
                        expected += coefficients[k, 2] * (1 + (1 + i + j) * 2) * basis(i, y) * basis(j, x);
                    }
                    // Compares the pixel's second byte with the rounded sum, clamped at 0 because
                    // a byte cannot hold a negative value; precision 0 compares whole numbers.
                    Assert.Equal(Math.Max(0, Math.Round(expected)), Pixel(pixels, 176, x, y)[1], 0);
                }
            }
        }

        [Fact]
        public void RefusesAFrameThatIsCutShort()
        {
            Byte[] frame = VideoFrame.Create(0, 320, 240);
            // Half of a valid frame must raise InvalidDataException instead of yielding pixels.
            Assert.Throws<InvalidDataException>(() => new VideoDecoder().DecodeFrame(frame.Take(frame.Length / 2).ToArray()));
        }

        [Fact]
        public void RecordingWritesTheReceivedFramesUntilStopped()
        {
            // A fresh temporary folder for each run, so Single() sees only this recording's file.
            String folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            using (StandInLink link = new StandInLink())
            {
                Int32 frameLength = VideoFrame.Create(0, 320, 240).Length;
                link.Controller.StartRecordVideo(folder);
                Assert.True(link.Controller.DroneIsRecording);
                // Waits until the one file holds at least three frames' worth of bytes.
                StandInLink.Until(() => new FileInfo(Directory.GetFiles(folder).Single()).Length >= 3 * frameLength);
                link.Controller.StopRecordVideo();
                Assert.False(link.Controller.DroneIsRecording);

                Byte[] recorded = File.ReadAllBytes(Directory.GetFiles(folder).Single());
                // Pauses after stopping and checks that the file size is unchanged, so no writes
                // continue after StopRecordVideo.
                Thread.Sleep(300);
                Assert.Equal(recorded.Length, new FileInfo(Directory.GetFiles(folder).Single()).Length);
                // Only whole frames are written: the length is a multiple of one frame's size, and
                // the second frame must decode without throwing.
                Assert.Equal(0, recorded.Length % frameLength);
                new VideoDecoder().DecodeFrame(recorded.Skip(frameLength).Take(frameLength).ToArray());
            }
            // The folder is deleted after the link is disposed, outside the using block.
            Directory.Delete(folder, true);
        }
    }
}
