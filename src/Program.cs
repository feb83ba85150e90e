/*
 * Reads an experiment number from the console, loads marker coordinates from the matching points
 * file and shows the matching bitmap in a window. On each repaint the window draws the image in
 * grayscale and outlines a square of side l around every marker. For each marker it stores in M
 * and D the mean and sample variance of the 0–255 brightness values inside that square, clipped to
 * the image. The static fields carry the input from Main to the form and the results back. Main
 * must fill them before creating the form, and it writes the results file only after
 * Application.Run returns when the window closes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace factors
{
    class Program
    {
        public static StreamReader sr;
        public static StreamWriter wr;

        public static int[] markerx;  //координаты маркеров
        public static int[] markery;
        public static long[] M, D;    //матожидания и дисперсии
        public static int m, l, n, ni;    //Размер изображения, номер исследуемого файла


        class MainClass : Form
        {
            int w = SystemInformation.PrimaryMonitorSize.Width;   //размер рабочей области 
            int h = SystemInformation.PrimaryMonitorSize.Height;

            Graphics g;
            /// <summary>
            /// The initializer reads ni, so Main must set ni before constructing the form;
            /// experiments 6–10 map back onto images 1–5.
            /// </summary>
            Bitmap bitmap = new Bitmap("image" + ni.ToString() + ".bmp");
            /// <summary>
            /// Brightness grid indexed [row][column], rebuilt on every paint and read by the marker
            /// statistics below.
            /// </summary>
            float[][] result;

            public MainClass()
            {
                Size = new Size(w - 5, h - 15);
                Text = "Характеристики окрестностей особых точек";
                Show();                                              //отображаем окно
                Paint += new PaintEventHandler(Form1_Paint);         //обработка события Paint объекта Form1
            }

            void Form1_Paint(object sender, PaintEventArgs gr)
            {
                // Each Paint recomputes everything from the bitmap, so the saved M and D come from
                // the last repaint before the window closed.
                result = new float[bitmap.Height][];
                g = gr.Graphics;

                //Вывод фотографии с исследуемыми окрестностями
                for (int i = 0; i < bitmap.Height; ++i)
                {
                    result[i] = new float[bitmap.Width];
                    for (int j = 0; j < bitmap.Width; ++j)
                    {
                        Color color = bitmap.GetPixel(j, i);
                        result[i][j] = color.GetBrightness();         //возвращает значение яркости цвета
                        // Brightness from 0.0 to 1.0 scaled to a gray level; the cast truncates,
                        // so 0.5 gives 127.
                        int g = (int)(255.0F * result[i][j]);
                        using (SolidBrush brush = new SolidBrush(Color.FromArgb(g, g, g)))
                            this.g.FillRectangle(brush, j, i, 1, 1);
                    }
                }

                // Half the window side: with l = 5, p = 2, and an unclipped window spans x-2..x+2,
                // which is 25 pixels.
                int p = l/2;
                int i1 = 0, j1 = 0, left = 0;
                int bottom = 0, right = 0 , top = 0;

                for (i1 = 0; i1 < m; i1++)               //m - число точек
                {
                    M[i1] = 0; D[i1] = 0;
                    j1 = 0; 
                    // Bounds are inclusive and clipped to the image: a marker at x = 1 gets left =
                    // 0 and right = 3, so only four columns are summed.
                    left = markerx[i1] - p;
                    //определяем координаты границы окрестности
                    if (left < 0) left = 0;
                    right = markerx[i1] + p;
                    if (right >= bitmap.Width) right = bitmap.Width - 1;
                    top = markery[i1] - p;
                    if (top < 0) top = 0;
                    bottom = markery[i1] + p;
                    if (bottom >= bitmap.Height) bottom = bitmap.Height - 1;

                    //выводим окрестность
                    this.g.DrawRectangle(Pens.Red, left, top, l, l);
                    //цикл по double for - иследуемой точки

                    //считаем матожидание величины для точки
                    for (int i = top; i <= bottom; i++)
                        for (int j = left; j <= right; j++)
                        {
                            // Uses the same truncated 0–255 scale as the drawn gray; j1 counts
                            // only the pixels inside the clipped window.
                            long x = (long)(255 * result[i][j]);         //результат выражаем в целых, не реальных
                            M[i1] = M[i1] + x;
                            D[i1] = D[i1] + x * x;
                            j1++;
                        }

                    // D - выборочная дисперсия по точным суммам: (j1*Sx2 - Sx*Sx) / (j1*(j1-1)),
                    // пока M[i1] хранит сумму Sx, а D[i1] - сумму квадратов Sx2. Если окрестность
                    // из одного пикселя, j1-1 равно нулю и деление даёт NaN до приведения к int.
                    D[i1] = (int)((double)(j1 * D[i1] - M[i1] * M[i1]) / (double)(j1 * (j1 - 1)));
                    // With pixel values 10 and 20, the line above gave j1 = 2, Sx = 30, Sx2 = 500
                    // and D = (1000 - 900) / 2 = 50; the mean here is 30 / 2 = 15.
                    M[i1] = (int)((float)M[i1] / (float)j1);
                }            
            }


            static void Main()
            {
                //считываем из файла x, y маркеров найденных особых точек
                Console.WriteLine("Введите номер эксперимента: 1 - 10");
                n = int.Parse(Console.ReadLine());
                Console.WriteLine("Введен номер эксперимента: " + n.ToString());

                string s;
                string filename1 = "points" + n.ToString() + ".txt";
                if (n <= 5) ni = n; else ni = n - 5;
                sr = new StreamReader(filename1);
                s = sr.ReadLine();
                // The header's first four characters hold the marker count; each later line holds
                // x in columns 0–3 and y in columns 5–8.
                m = Convert.ToInt32(s.Substring(0, 4));
                // The window side is fixed at 5 pixels and is also written to the output header.
                l = 5;
                markerx = new int[m];
                markery = new int[m];
                M = new long[m];
                D = new long[m];

                int i;
                for (i = 0; i < m; i++)
                {
                    s = sr.ReadLine();
                    markerx[i] = Convert.ToInt32(s.Substring(0, 4));
                    markery[i] = Convert.ToInt32(s.Substring(5,4));
                }
                sr.Close();

                //выводим фотографию
                Application.Run(new MainClass());

                //записываем в файл результаты
                string filename = "factors" + n.ToString() + ".txt";
                // The output mirrors the input layout: a header with the count and window side,
                // then one line per marker with x, y, mean and variance, each zero-padded to four
                // digits, so 7 becomes 0007.
                FileInfo file = new FileInfo(filename);
                wr = file.CreateText();
                wr.WriteLine(string.Format("{0:0000} {1:0000}", m, l));
                long ML = 0;         //матожидание
                long DL = 0;         //дисперсия
                for (i = 0; i < m; i++)
                {
                    wr.WriteLine(string.Format("{0:0000} {1:0000} {2:0000}  {3:0000}", markerx[i], markery[i], (int)M[i], (int)D[i]));
                    ML = ML + M[i];
                    DL = DL + D[i];
                }

                // Averages the per-marker means and variances over all m markers, truncated to
                // integers.
                ML = (int)((float)ML /(float) m);
                DL = (int)((float)DL/(float)m);

                wr.WriteLine(string.Format("Средние значения: M= {0:0000} D = {1:0000}", (int)ML, (int)DL));
                wr.Close();            
            }
        }
    }
}
