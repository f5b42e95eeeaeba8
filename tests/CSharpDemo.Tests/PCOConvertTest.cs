/*
 * Exercises the converter wrapper without a camera. Each test opens a grey converter for a 64 x 32
 * frame, feeds it a fixed 16-bit mosaic through pinned arrays, and inspects the output bytes or
 * private fields read by reflection. One test closes a converter inside a separate method and
 * forces garbage collection. It checks that finalising the closed converter leaves a newly opened
 * one working.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using PCO_CONVERT;
using SYSALIO;
using Xunit;

namespace CSharpDemo.Tests
{
    /// <summary>
    /// PCOConvert over the converter of stubs/, set up as Form1.SetupConvert does.
    /// </summary>
    public class PCOConvertTest
    {
        const int W = 64, H = 32;

        static PCOConvert Open(int bpp)
        {
            var conv = new PCOConvert(IntPtr.Zero);
            conv.CreateBW();
            conv.set_bpp(bpp);
            conv.set_sizes(W, H);
            return conv;
        }

        /// <summary>
        /// A mosaic frame whose red sites are bright and whose blue sites are dark.
        /// </summary>
        static ushort[] Frame()
        {
            var raw = new ushort[W * H];
            for (int i = 0; i < raw.Length; i++)
            {
                int x = i % W, y = i / W;
                // Tiles a 2 x 2 pattern: even row and column gives 4000, odd row and column 500,
                // and the rest 2000; e.g. (0,0) is 4000, (1,0) is 2000 and (1,1) is 500.
                raw[i] = (ushort)(((x & 1) == 0 && (y & 1) == 0) ? 4000 : ((x & 1) == 1 && (y & 1) == 1) ? 500 : 2000);
            }
            return raw;
        }

        static unsafe byte[] Convert(PCOConvert conv, int bytes)
        {
            ushort[] raw = Frame();
            byte[] image = new byte[W * H * bytes];
            fixed (ushort* r = raw)
            fixed (byte* p = image)
            {
                // The fixed block pins both arrays, so the native converter gets stable addresses
                // for the whole call.
                conv.Convert(r, p);
            }
            return image;
        }

        /// <summary>
        /// Whether a converted 32-bit image is grey and not black.
        /// </summary>
        static bool Grey(byte[] image)
        {
            for (int i = 0; i < image.Length; i += 4)
            {
                // Only the first three bytes of each four-byte pixel are compared; the fourth is
                // ignored.
                if ((image[i] != image[i + 1]) || (image[i + 1] != image[i + 2])) return false;
            }
            return image.Any(b => b != 0);
        }

        /// <summary>
        /// No inlining keeps the closed converter's only reference in this method's own frame, so
        /// it is unreachable once the call returns and GC.Collect can finalise it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void OpenAndClose()
        {
            PCOConvert conv = Open(32);
            conv.InitCrypt("pf_cam");
            conv.Close();
        }

        [Fact]
        public void ReopenedConverterSurvivesTheFinalizerOfTheClosedOne()
        {
            OpenAndClose();
            PCOConvert conv = Open(32);
            int cryptnum = conv.InitCrypt("pf_cam");
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // The new converter must still produce output after the old one's finalizer has run.
            Assert.Contains(Convert(conv, 4), b => b != 0);
            // 0 only while the registration still stands.
            Assert.Equal(0, PCO_Crypt_Lib.RemoveAppName(cryptnum));
            conv.Close();
        }

        [Fact]
        public void DialogCopyHoldsTheConvertedImageAndNoMore()
        {
            Func<PCOConvert, int> copied = conv => ((byte[])typeof(PCOConvert).GetField("imagedata", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(conv)).Length;
            PCOConvert converter = Open(8);
            // At 8 bits a pixel the copy holds one byte each: 64 * 32 = 2048.
            Assert.Equal(W * H, copied(converter));

            // Rows of 65 * 3 bytes are padded to 196.
            converter.set_bpp(24);
            converter.set_sizes(65, H);
            Assert.Equal(196 * H, copied(converter));
            converter.Close();
        }

        [Fact]
        public void SetBppIgnoresOtherDepths()
        {
            PCOConvert conv = Open(16);
            Assert.True(Convert(conv, 4).All(b => b == 0));

            conv.set_bpp(8);
            conv.set_bpp(24);
            // 12 is ignored, so the depth stays at 24: exactly the first 64 * 32 * 3 = 6144 bytes
            // are written, and the rest stay zero.
            conv.set_bpp(12);
            byte[] image = Convert(conv, 4);
            Assert.True(image.Take(W * H * 3).All(b => b != 0));
            Assert.True(image.Skip(W * H * 3).All(b => b == 0));
            conv.Close();
        }

        [Fact]
        public void UseColorWithoutColourConverterStaysGrey()
        {
            PCOConvert conv = Open(32);
            // Without a colour converter, use_color changes nothing and the output stays grey;
            // only after CreateColor does it turn coloured.
            conv.use_color();
            Assert.True(Grey(Convert(conv, 4)));

            conv.CreateColor();
            conv.use_color();
            Assert.False(Grey(Convert(conv, 4)));
            conv.Close();
        }

        [Fact]
        public void DlgPosFallsBackToHundred()
        {
            PCOConvert conv = Open(32);
            // A negative x falls back to 100, while a valid y is kept.
            conv.DlgPos(-1, 30);
            Func<string, int> field = name => (int)typeof(PCOConvert).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(conv);
            Assert.Equal(100, field("dlgpos_x"));
            Assert.Equal(30, field("dlgpos_y"));
            conv.Close();
        }

        [Fact]
        public void CameraTypeNamesFollowTheirConstants()
        {
            Assert.Equal("Long Exposure special", SYSALIO_SencamStructures.CAMTYPE_NAMES[SYSALIO_SencamStructures.LONGEXPI]);
            Assert.Equal("Long Exposure QE", SYSALIO_SencamStructures.CAMTYPE_NAMES[SYSALIO_SencamStructures.LONGEXPQE]);
            Assert.Equal("Fast Exposure QE", SYSALIO_SencamStructures.CAMTYPE_NAMES[SYSALIO_SencamStructures.FASTEXPQE]);
        }
    }
}
