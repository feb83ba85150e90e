/*
 * Tests that run the program's Main in a fresh temporary folder and check its console output, its
 * factors file and the pixels of its window. Each test first writes the bitmap and points files
 * Main reads. Run swaps in console input holding the experiment number, captures console output,
 * and restores input, output and the working directory in finally. Dispose deletes the folder.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace factors.Tests
{
    // Каждая работа из JOBS.md проверяется через Main программы, во временной папке с известными входными файлами
    public class JobsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own random folder and
        /// tests never see each other's files.
        /// </summary>
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        //запускает Main с номером эксперимента n; shown получает окно после отрисовки, затем окно закрывается
        string Run(int n, Action<Form> shown = null)
        {
            // Main is static, non-public and has no parameters, so Invoke gets no target and no
            // arguments.
            MethodInfo main = Type.GetType("factors.Program+MainClass, factors").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            StringWriter output = new StringWriter();
            TextReader input = Console.In;
            TextWriter console = Console.Out;
            string cwd = Environment.CurrentDirectory;
            bool closed = false;
            // Main shows the form through the message loop, so the form is handled from
            // Application.Idle once the loop goes idle. The closed flag stops a second run, since
            // Idle fires again and again. Refresh paints the form before shown reads its pixels.
            EventHandler close = (s, e) =>
            {
                if (closed || Application.OpenForms.Count == 0) return;
                closed = true;
                Form form = Application.OpenForms[0];
                form.Refresh();
                if (shown != null) shown(form);
                form.Close();
            };
            Application.Idle += close;
            // The trailing newline ends the line, so a line read in Main gets the number alone.
            Console.SetIn(new StringReader(n + "\n"));
            Console.SetOut(output);
            // Main opens its files by relative name, so they resolve inside dir.
            Environment.CurrentDirectory = dir;
            try { main.Invoke(null, null); }
            finally
            {
                Environment.CurrentDirectory = cwd;
                Console.SetIn(input);
                Console.SetOut(console);
                Application.Idle -= close;
            }
            return output.ToString();
        }

        //пишет серое изображение name размером width x height, grey(x, y) - яркость пикселя
        void Image(string name, int width, int height, Func<int, int, int> grey)
        {
            // grey must return 0-255, or Color.FromArgb throws.
            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        bitmap.SetPixel(x, y, Color.FromArgb(grey(x, y), grey(x, y), grey(x, y)));
                bitmap.Save(Path.Combine(dir, name), ImageFormat.Bmp);
            }
        }

        [Fact]
        public void Experiment7ReadsItsOwnPointsAndImage2()
        {
            Image("image2.bmp", 5, 5, (x, y) => 100);
            File.WriteAllText(Path.Combine(dir, "points7.txt"), "0001\n0002 0002\n");
            // points2.txt also exists, with three points, so a factors7.txt that lists one point
            // shows experiment 7 read points7.txt.
            File.WriteAllText(Path.Combine(dir, "points2.txt"), "0002\n0001 0001\n0003 0003\n");

            string console = Run(7);

            Assert.Contains("Введите номер эксперимента: 1 - 10", console);
            Assert.Contains("Введен номер эксперимента: 7", console);
            Assert.Equal(new[] { "0001 0005", "0002 0002 0100  0000", "Средние значения: M= 0100 D = 0000" },
                File.ReadAllLines(Path.Combine(dir, "factors7.txt")));
        }

        [Fact]
        public void WindowShowsGreyPhotoWithRedSquare()
        {
            // The left half is 50 and the right half 200, so pixels (2, 2) and (11, 1) fall on
            // either side of the border.
            Image("image1.bmp", 20, 10, (x, y) => x < 10 ? 50 : 200);
            File.WriteAllText(Path.Combine(dir, "points1.txt"), "0001\n0015 0005\n");
            string title = null;
            Bitmap screen = new Bitmap(30, 12);

            Run(1, form =>
            {
                title = form.Text;
                using (Graphics g = Graphics.FromImage(screen))
                    g.CopyFromScreen(form.PointToScreen(Point.Empty), Point.Empty, screen.Size);
            });

            Assert.Equal("Характеристики окрестностей особых точек", title);
            Assert.Equal(Color.FromArgb(50, 50, 50).ToArgb(), screen.GetPixel(2, 2).ToArgb());
            Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), screen.GetPixel(11, 1).ToArgb());
            //квадрат окрестности точки (15, 5) начинается в (13, 3)
            Assert.Equal(Color.Red.ToArgb(), screen.GetPixel(13, 3).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), screen.GetPixel(18, 8).ToArgb());
            // The centre stays grey, so only the square's outline is red.
            Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), screen.GetPixel(15, 5).ToArgb());
        }

        [Fact]
        public void FactorsFileHoldsMeanAndSampleVarianceOfEachNeighbourhood()
        {
            //столбцы 0-4: 15 пикселей 129 и 10 пикселей 128; 5-9: 60, 90, 120, 150, 180; 10-12: 0; 13-14: 255
            Image("image1.bmp", 15, 5, (x, y) => x < 5 ? (y < 3 ? 129 : 128) : x < 10 ? 60 + 30 * (x - 5) : x < 13 ? 0 : 255);
            //точка (14, 0) у края: окрестность 3x3 из столбцов 12-14, строк 0-2
            File.WriteAllText(Path.Combine(dir, "points1.txt"), "0003\n0002 0002\n0007 0002\n0014 0000\n");

            Run(1);

            // Means are truncated and D is the sample variance over n-1. For (2, 2): 3215/25 =
            // 128.6 gives 0128, and (15*0.16+10*0.36)/24 = 0.25 gives 0000. For (7, 2): mean 120,
            // 5*9000/24 = 1875. For (14, 0): 1530/9 = 170, (3*28900+6*7225)/8 = 16256.25 gives
            // 16256. The last row averages the three rows.
            Assert.Equal(new[] { "0003 0005", "0002 0002 0128  0000", "0007 0002 0120  1875", "0014 0000 0170  16256",
                "Средние значения: M= 0139 D = 6043" }, File.ReadAllLines(Path.Combine(dir, "factors1.txt")));
        }
    }
}
