using System;
using System.Drawing;
using System.Windows.Forms;

namespace MCModHandler_Installer
{
    public static class WizardMagic
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// Casts a magic bolt that flies from the given point to the point (x, y) of the screen that holds it, and stays where it lands.
        /// </summary>
        /// <param name="x">x on that screen, or -1 with y -1 for a random point on that screen</param>
        /// <param name="y">y on that screen, or -1 with x -1 for a random point on that screen</param>
        public static void CastMagic(Point from, int x, int y)
        {
            Rectangle ScreenBounds = Screen.FromPoint(from).Bounds;
            if (x == -1 && y == -1)
            {
                x = random.Next(ScreenBounds.Width);
                y = random.Next(ScreenBounds.Height);
            }
            Point target = new Point(ScreenBounds.X + x, ScreenBounds.Y + y);

            Form bolt = new Form()
            {
                FormBorderStyle = FormBorderStyle.None,
                BackColor = Color.MediumPurple,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                Location = from,
                Size = new Size(16, 16),
                TopMost = true,
                Text = "Magic Bolt"
            };

            const int FlightSteps = 20;
            int step = 0;
            Timer flight = new Timer() { Interval = 15 };
            flight.Tick += (sender, e) =>
            {
                step++;
                float t = (float)step / FlightSteps;
                bolt.Location = new Point((int)Lerp(from.X, target.X, t), (int)Lerp(from.Y, target.Y, t));
                if (step == FlightSteps)
                {
                    flight.Dispose();
                }
            };
            bolt.Show();
            flight.Start();
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }
    }
}
