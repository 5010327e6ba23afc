/*
 * Checks the LibTools helpers: photo download and shrinking, file compression under a size limit,
 * JSON settings, the MD5 form token, checksums, hex conversions and the one-at-a-time TaskQueue.
 * The photo tests read from the server on port 8080 that ProgramFixture starts before any test in
 * the collection runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LibTools;
using Model;
using Xunit;

namespace Tests
{
    [Collection("program")]
    public class LibToolsTests
    {
        public LibToolsTests(ProgramFixture fx) { }

        [Fact]
        public void ImgSaveDownloadsThePhoto()
        {
            Image img = ImageDownload.ImgSave("http://127.0.0.1:8080/photo/101.jpg", "101", 1, 1);
            // The 200x200 photo keeps its size, and its Base64 string decodes back to an image of
            // the same size.
            Assert.Equal(new Size(200, 200), img.Size);
            using (var back = Image.FromStream(new MemoryStream(Convert.FromBase64String(ImageDownload.ImgToBase64String(img)))))
                Assert.Equal(img.Size, back.Size);
        }

        [Fact]
        public void ImgSaveShrinksLargePhotosAndRejectsBadInput()
        {
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:8081/");
            server.Start();
            byte[] big = Jpeg(1920, 1080, false);
            // The listener answers a single request, so ImgSave gets exactly one try at it.
            Task.Run(() =>
            {
                var ctx = server.GetContext();
                ctx.Response.OutputStream.Write(big, 0, big.Length);
                ctx.Response.Close();
            });
            try
            {
                Image img = ImageDownload.ImgSave("http://127.0.0.1:8081/big.jpg", "201", 1, 1);
                // 1920x1080 is halved so that its longer side is 960, giving 960x540 whichever way
                // the result is oriented.
                Assert.Equal(960, Math.Max(img.Width, img.Height));
                Assert.Equal(540, Math.Min(img.Width, img.Height));
            }
            finally
            {
                server.Close();
            }
            // A missing photo, a closed port and an empty address each give null rather than an
            // exception; the name ".." throws ArgumentException.
            Assert.Null(ImageDownload.ImgSave("http://127.0.0.1:8080/photo/none.jpg", "202", 1, 1));
            Assert.Null(ImageDownload.ImgSave("http://127.0.0.1:1/101.jpg", "203", 1, 1));
            Assert.Null(ImageDownload.CheckImg("http://127.0.0.1:1/101.jpg"));
            Assert.Null(ImageDownload.ImgSave("", "204", 1, 1));
            Assert.Throws<ArgumentException>(() => ImageDownload.ImgSave("http://127.0.0.1:8080/photo/101.jpg", "..", 1, 1));
        }

        [Fact]
        public void CompressImageCopiesSmallFilesAndFitsLargeOnesInto960()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + "/";
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllBytes(dir + "small.jpg", Jpeg(1200, 800, false));
                // A plain 1200x800 JPEG is copied byte for byte although it is wider than 960, so
                // a small file passes through because of its size, not its dimensions.
                Assert.True(ImageDownload.CompressImage(dir + "small.jpg", dir + "small2.jpg"));
                Assert.Equal(File.ReadAllBytes(dir + "small.jpg"), File.ReadAllBytes(dir + "small2.jpg"));

                // Seeded noise keeps the JPEG from compressing, which pushes it past 300 KB on
                // every run.
                File.WriteAllBytes(dir + "big.jpg", Jpeg(1920, 1080, true));
                Assert.True(new FileInfo(dir + "big.jpg").Length > 300 * 1024);
                Assert.True(ImageDownload.CompressImage(dir + "big.jpg", dir + "big2.jpg"));
                using (var img = Image.FromFile(dir + "big2.jpg"))
                    Assert.Equal(new Size(960, 960), img.Size);
                Assert.True(new FileInfo(dir + "big2.jpg").Length <= 300 * 1024);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void JsonWritesPlainDatesSkipsNullsAndSwallowsBadInput()
        {
            // Dates are written as yyyy-MM-dd HH:mm:ss, and the null property n is left out.
            Assert.Equal("{\"d\":\"2030-01-02 03:04:05\"}", JsonNewtonsoft.ToJSON(new { d = new DateTime(2030, 1, 2, 3, 4, 5), n = (string)null }));
            Assert.Null(JsonNewtonsoft.ToJSON(null));
            Assert.Equal("1001", JsonNewtonsoft.FromJSON<loginInfo>("{\"xqId\":\"1001\"}").xqId);
            // Input that is not JSON yields null instead of throwing.
            Assert.Null(JsonNewtonsoft.FromJSON<loginInfo>("<html>"));
        }

        [Fact]
        public void TokenIsUpperMd5OfValuesSortedByKey()
        {
            var form = new Dictionary<string, string> { { "b", "2" }, { "a", "1" }, { "B", "3" } };
            // Values are joined in ordinal key order, uppercase first: B=3, a=1, b=2 gives "312".
            Assert.Equal("312", PublicLibHelper.getDictionary(form));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", "abc".UserMd5());
        }

        [Fact]
        public void ChecksumsAndHexConversions()
        {
            Assert.Equal(0x10, PublicLibHelper.jiaoyanhe(new byte[] { 0x80, 0x90, 0xFF, 0xFF }));
            // 0x55 ^ 0xAA = 0xFF, then ^ 0x0F = 0xF0; an empty array gives 0.
            Assert.Equal(0xF0, PublicLibHelper.xorArray(new byte[] { 0x55, 0xAA, 0x0F }));
            Assert.Equal(0, PublicLibHelper.xorArray(new byte[0]));
            Assert.Equal(new byte[] { 0x00, 0xA1, 0xFF }, PublicLibHelper.StringToByte("00A1ff"));
            // Each byte becomes two uppercase hex digits and a space, with the trailing space
            // kept.
            Assert.Equal("0A FF ", PublicLibHelper.byteTo16(new byte[] { 0x0A, 0xFF }));
            Assert.Equal(new byte[] { 0x55, 0xAA, 0x0F }, CommDatas.ASCIIToByte(Encoding.ASCII.GetBytes("55aA0f")));
            Assert.Throws<FormatException>(() => CommDatas.ASCIIToByte(Encoding.ASCII.GetBytes("5G")));
        }

        [Fact]
        public void TaskQueueRunsWorkOneAtATimeInOrder()
        {
            // With AutoCancelPreviousTask off, every queued job runs; the counters below check
            // what UseSingleThread does.
            var queue = new TaskQueue { AutoCancelPreviousTask = false, UseSingleThread = true };
            var done = new List<int>();
            int running = 0, most = 0;
            var tasks = new List<Task>();
            for (int i = 0; i < 10; i++)
            {
                int n = i;
                tasks.Add(queue.Run(() =>
                {
                    // most holds the highest number of jobs seen running at once, and it must stay
                    // 1.
                    most = Math.Max(most, Interlocked.Increment(ref running));
                    Thread.Sleep(20);
                    lock (done) done.Add(n);
                    Interlocked.Decrement(ref running);
                }));
            }
            Task<int> last = queue.Run(() => done.Count);
            // The counting job queued last sees all ten earlier jobs finished, so Run starts work
            // in the order it was queued.
            Assert.Equal(10, last.Result);
            Assert.True(Task.WaitAll(tasks.ToArray(), 10000));
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, done);
            Assert.Equal(1, most);
        }

        /// <summary>
        /// Builds a JPEG in memory; with noise on, seeded random bytes fill the whole locked
        /// buffer, including the stride padding.
        /// </summary>
        private static byte[] Jpeg(int width, int height, bool noise)
        {
            using (var bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            using (var ms = new MemoryStream())
            {
                if (noise)
                {
                    var data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bmp.PixelFormat);
                    var bytes = new byte[data.Stride * height];
                    new Random(1).NextBytes(bytes);
                    Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
                    bmp.UnlockBits(data);
                }
                bmp.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }
    }
}
