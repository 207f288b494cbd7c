/*
 * Builds one window that hosts a browser, a Back button, a load progress bar and a message panel,
 * and opens the page named by the first argument. The browser's events drive the other controls: a
 * navigation resets the bar to 0, a finished load sets it to 100, each page message is added to a
 * list that the panel shows in full, and a close request closes the window. A 20 ms timer calls
 * browser.Test from the form's Load handler onward. Once the message loop ends, the timer is
 * stopped and then FinalProcessClose is called.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Zenlefen.Launcher.Controls;

namespace Zenlefen.Launcher.Example
{
    /// <summary>
    /// Hosts the controls: a browser, a Back button, a progress bar for loads and a panel of the
    /// page's messages. The first argument, a URL or a file path, is the page to open.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Form form = new Form { Text = "Example", ClientSize = new Size(640, 520), BackColor = Color.Black };
            // The browser sits below a 40-pixel strip that holds the button and the bar, and the
            // panel takes the last 80 pixels (440 + 80 = 520, the client height).
            AwesomiumBrowser browser = new AwesomiumBrowser { Bounds = new Rectangle(0, 40, 640, 400) };
            ImageButton back = new ImageButton
            {
                Bounds = new Rectangle(8, 4, 96, 32),
                Caption = "Back",
                ForeColor = Color.White,
                BitmapNormal = Placeholder(Color.SteelBlue),
                BitmapHighlight = Placeholder(Color.RoyalBlue),
                BitmapPressed = Placeholder(Color.Navy),
                BitmapDisabled = Placeholder(Color.Gray)
            };
            ImageProgressBar progress = new ImageProgressBar
            {
                Bounds = new Rectangle(112, 12, 520, 16),
                BitmapOff = Placeholder(Color.DimGray),
                BitmapOn = Placeholder(Color.LimeGreen)
            };
            TransparentRichTextPanel messages = new TransparentRichTextPanel
            {
                Bounds = new Rectangle(0, 440, 640, 80),
                ForeColor = Color.White,
                BulletColor = Color.Gold
            };
            form.Controls.AddRange(new Control[] { browser, back, progress, messages });

            // Holds every message since start; the panel gets a new array of all of them each
            // time, so it lists the whole history, not only the latest message.
            List<string> received = new List<string>();
            back.Click += (sender, e) => browser.Back();
            // The bar only ever shows 0 or 100: it is reset here and set again only when the load
            // completes.
            browser.BeginNavigation += (sender, url) => progress.Value = 0;
            browser.LoadCompleted += sender =>
            {
                progress.Value = 100;
                Console.WriteLine("Loaded " + browser.URL + " (" + browser.MostRecentPageContents.Length + " characters)");
            };
            browser.BackDoorMessageReceived += (sender, message) =>
            {
                Console.WriteLine("Message: " + message);
                received.Add(message);
                messages.Lines = received.ToArray();
            };
            // Closing the form ends Application.Run, and the shutdown steps after it follow.
            browser.CloseWasRequested += sender => form.Close();

            // The engine does its work only when pumped.
            Timer timer = new Timer { Interval = 20 };
            // This Timer is the WinForms one, so Test runs on the UI thread that owns the browser.
            timer.Tick += (sender, e) => browser.Test();
            form.Load += (sender, e) =>
            {
                // Init runs before Navigate and before the timer starts calling Test.
                browser.Init(true, null);
                if (args.Length > 0)
                    browser.Navigate(File.Exists(args[0]) ? new Uri(Path.GetFullPath(args[0])).AbsoluteUri : args[0]);
                timer.Start();
            };

            Application.Run(form);
            // The timer is stopped first, so no tick calls Test once FinalProcessClose has run.
            timer.Stop();
            browser.FinalProcessClose();
        }

        /// <summary>
        /// Returns a 16x16 bitmap filled with one colour; the button gets one for each of its four
        /// states.
        /// </summary>
        static Bitmap Placeholder(Color color)
        {
            Bitmap bmp = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bmp))
                g.Clear(color);
            return bmp;
        }
    }
}
