/*
 * Shows a borderless, topmost splash window whose status text and progress bar advance on a UI
 * timer, then opens the target address in a browser app window and ends the program. The
 * constructor builds the window and starts the timer. Each tick raises currentProgress by one and
 * repaints, and the Paint handler draws the logo or a fallback title, a subtitle and a bar filled
 * in proportion to currentProgress. At 100 the tick stops the timer, hides the form, calls
 * LaunchAppStandalone and exits the message loop. LaunchAppStandalone starts the first browser
 * FindAppBrowser finds, with its own profile folder, and otherwise opens the address through the
 * shell.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace TelvaVio
{
    public class SplashScreenForm : Form
    {
        private Image logoImage;
        private Label lblStatus;
        private Timer splashTimer;
        private string targetUrl;

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetWindowText(IntPtr hWnd, string lpString);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public SplashScreenForm(string url)
        {
            // A null or empty address falls back to the default page, so later code such as
            // url.Replace in LaunchAppStandalone always gets a non-null string.
            targetUrl = string.IsNullOrEmpty(url) ? "https://retail-portal.example/home" : url;

            // Window setup
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            // The layout is tied to these sizes: the 420-wide label at x=20 and the 340-wide bar
            // at x=60 are both centred in the 460-pixel width, since (460-340)/2 = 60.
            this.Width = 460;
            this.Height = 240;
            this.BackColor = Color.FromArgb(15, 23, 42); // Slate 900
            this.ShowInTaskbar = true; // Shows the launcher in the Windows taskbar
            this.TopMost = true;
            // The whole form repaints on every tick, so double buffering draws each frame
            // off-screen before it is shown.
            this.DoubleBuffered = true;

            // Try loading the logo
            LoadEmbeddedLogo();

            // Status label
            lblStatus = new Label();
            lblStatus.Text = "Starting TelvaVio Desktop Edition...";
            lblStatus.Font = new Font("Segoe UI", 9.5f, FontStyle.Regular);
            lblStatus.ForeColor = Color.FromArgb(148, 163, 184); // Slate 400
            lblStatus.Location = new Point(20, 150);
            lblStatus.Size = new Size(420, 24);
            lblStatus.TextAlign = ContentAlignment.MiddleCenter;
            lblStatus.BackColor = Color.Transparent;
            this.Controls.Add(lblStatus);

            // Paint custom splash UI
            this.Paint += new PaintEventHandler(SplashScreenForm_Paint);

            // Ticker to animate progress from 0 to 100%
            splashTimer = new Timer();
            // Forms timer ticks run on the UI thread, so SplashTimer_Tick can change lblStatus and
            // call Invalidate without marshalling.
            splashTimer.Interval = 35; // ~ 3.5s total sequence
            splashTimer.Tick += new EventHandler(SplashTimer_Tick);
            splashTimer.Start();
        }

        private void LoadEmbeddedLogo()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // The name must match the manifest resource name exactly. When there is no such
                // resource the stream is null and logoImage stays null, so Paint draws the text
                // title instead.
                using (Stream stream = assembly.GetManifestResourceStream("TelvaVio.logo.png"))
                {
                    if (stream != null)
                    {
                        // Copy into a Bitmap: an image read from a stream needs that stream open while it is drawn
                        using (Image image = Image.FromStream(stream))
                        {
                            logoImage = new Bitmap(image);
                        }
                    }
                }
            }
            catch
            {
                // Ignore load error, will fallback to plain text title
            }
        }

        private void SplashScreenForm_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.SmoothingMode = SmoothingMode.HighQuality;

            // Draw outer border
            using (Pen borderPen = new Pen(Color.FromArgb(51, 65, 85), 1f))
            {
                // A one-pixel pen drawn with the full Width and Height would fall one pixel
                // outside the client area on the right and bottom, so the rectangle is one pixel
                // smaller.
                g.DrawRectangle(borderPen, 0, 0, Width - 1, Height - 1);
            }

            // Draw Logo
            if (logoImage != null)
            {
                // Calculate responsive constraints (max 240x55)
                int maxW = 240;
                int maxH = 55;
                // The logo is scaled by the tighter of the two ratios, which keeps its aspect and
                // scales it up as well as down. For example, 480x110 gives min(0.5, 0.5) = 0.5,
                // which is 240x55, and 100x50 gives min(2.4, 1.1) = 1.1, which is 110x55.
                float r = Math.Min((float)maxW / logoImage.Width, (float)maxH / logoImage.Height);
                int w = (int)(logoImage.Width * r);
                int h = (int)(logoImage.Height * r);

                // The logo is centred horizontally. For the 110-wide example, x = (460-110)/2 =
                // 175.
                int x = (this.Width - w) / 2;
                int y = 38;

                g.DrawImage(logoImage, new Rectangle(x, y, w, h));
            }
            else
            {
                // Fallback simple title text
                using (Brush titleBrush = new SolidBrush(Color.FromArgb(245, 158, 11)))
                using (Font titleFont = new Font("Segoe UI", 16f, FontStyle.Bold))
                {
                    string title = "TELVAVIO";
                    SizeF titleSize = g.MeasureString(title, titleFont);
                    // The measured text width centres the title in the same way as the logo.
                    g.DrawString(title, titleFont, titleBrush, (this.Width - titleSize.Width) / 2f, 42f);
                }
            }

            // Draw Subtitle
            using (Brush subBrush = new SolidBrush(Color.FromArgb(203, 213, 225)))
            using (Font subFont = new Font("Segoe UI", 8.5f, FontStyle.Bold))
            {
                string sub = "SMART RETAIL & CLOUD ERP";
                SizeF subSize = g.MeasureString(sub, subFont);
                g.DrawString(sub, subFont, subBrush, (this.Width - subSize.Width) / 2f, 105f);
            }

            // Draw Custom Progress Bar track
            int barX = 60;
            int barY = 186;
            int barWidth = 340;
            int barHeight = 5;
            using (Brush trackBrush = new SolidBrush(Color.FromArgb(30, 41, 59)))
            {
                g.FillRectangle(trackBrush, barX, barY, barWidth, barHeight);
            }

            // Draw Progress gradient fill
            int fillWidth = (int)(barWidth * (Math.Min(100, Math.Max(0, currentProgress)) / 100f));
            if (fillWidth > 0)
            {
                Rectangle fillRect = new Rectangle(barX, barY, fillWidth, barHeight);
                // The gradient spans the whole track rather than fillRect. Each x position
                // therefore keeps the same colour, and a growing fill uncovers more of the
                // amber-to-emerald ramp instead of squeezing it.
                using (LinearGradientBrush fillBrush = new LinearGradientBrush(
                    new Rectangle(barX, barY, barWidth, barHeight),
                    Color.FromArgb(245, 158, 11), // Amber 500
                    Color.FromArgb(16, 185, 129), // Emerald 500
                    LinearGradientMode.Horizontal))
                {
                    g.FillRectangle(fillBrush, fillRect);
                }
            }
        }

        /// <summary>
        /// This counter is shared by the tick handler, which raises it, and the Paint handler,
        /// which reads it. It starts at 0, so the first paint shows an empty bar.
        /// </summary>
        private int currentProgress = 0;
        private void SplashTimer_Tick(object sender, EventArgs e)
        {
            currentProgress++;

            // The status text bands are ticks 1-25, 26-55, 56-80 and 81-99, and tick 100 finishes
            // the sequence.
            if (currentProgress <= 25)
            {
                lblStatus.Text = "Starting TelvaVio Desktop Edition...";
            }
            else if (currentProgress <= 55)
            {
                lblStatus.Text = "Connecting to Gardetix Cloud ERP...";
            }
            else if (currentProgress <= 80)
            {
                lblStatus.Text = "Loading terminal & POS modules...";
            }
            else if (currentProgress < 100)
            {
                lblStatus.Text = "Opening TelvaVio...";
            }
            else
            {
                // Animation complete, close splash and show browser directly, then close launcher completely
                splashTimer.Stop();
                lblStatus.Text = "Ready!";
                // The final label and the full bar are drawn before the form hides. Invalidate
                // queues the repaint and DoEvents processes it now.
                this.Invalidate();
                Application.DoEvents();
                
                // Hiding first removes the topmost splash before the browser window opens.
                this.Hide();
                LaunchAppStandalone(targetUrl);
                Close();
                // Close and Application.Exit end the message loop so Main returns. The return
                // skips the repaint below on the closed form.
                Application.Exit();
                return;
            }
            // The form repaints after every tick so the bar follows the new currentProgress.
            this.Invalidate();
        }

        private void LaunchAppStandalone(string url)
        {
            try
            {
                // A null result means no browser was found, and the address goes to the shell
                // fallback below.
                string browserPath = FindAppBrowser();
                if (!string.IsNullOrEmpty(browserPath))
                {
                    string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    string profileDir = Path.Combine(appData, "TelvaVio", "Profile");
                    // A failure to create the folder is ignored, and the browser is still given
                    // the path.
                    try { Directory.CreateDirectory(profileDir); } catch { }

                    // Quotes become %22 so the address stays inside the quoted --app argument.
                    // Trailing backslashes are trimmed because, under Windows command-line
                    // parsing, a backslash before the closing quote escapes it.
                    string safeUrl = url.Replace("\"", "%22").TrimEnd('\\');
                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.FileName = browserPath;
                    psi.Arguments = $"--app=\"{safeUrl}\" --user-data-dir=\"{profileDir}\" --window-size=1280,800 --start-maximized --no-first-run --no-default-browser-check --disable-features=Translate,OptimizationHints --disable-extensions";
                    // The executable is started directly, so Arguments is passed to it as written.
                    psi.UseShellExecute = false;

                    Process p = Process.Start(psi);
                    if (p != null)
                    {
                        // A background thread polls every 100 ms, up to 30 times (about 3
                        // seconds), for the browser's main window, then retitles it, brings it
                        // forward and stops. Refresh is needed because Process caches
                        // MainWindowHandle. Being a background thread, it does not keep the
                        // program alive after Application.Exit.
                        new Thread(() =>
                        {
                            for (int i = 0; i < 30; i++)
                            {
                                Thread.Sleep(100);
                                try
                                {
                                    p.Refresh();
                                    IntPtr hWnd = p.MainWindowHandle;
                                    if (hWnd != IntPtr.Zero)
                                    {
                                        SetWindowText(hWnd, "TelvaVio - Smart Retail & Cloud ERP");
                                        SetForegroundWindow(hWnd);
                                        break;
                                    }
                                }
                                catch { }
                            }
                        })
                        {
                            IsBackground = true
                        }.Start();
                    }
                }
                else
                {
                    // With no browser found, the shell opens the address with the system's default
                    // handler.
                    Process.Start(new ProcessStartInfo(url)
                    {
                        UseShellExecute = true
                    });
                }
            }
            catch
            {
                try
                {
                    // Any exception in the browser launch retries through the shell. Errors there
                    // are swallowed, so the program still exits silently.
                    Process.Start(new ProcessStartInfo(url)
                    {
                        UseShellExecute = true
                    });
                }
                catch { }
            }
        }

        private static string FindAppBrowser()
        {
            // The Edge locations are checked before the Chrome ones, and the first file that
            // exists wins.
            string[] paths = new string[]
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Microsoft\\Edge\\Application\\msedge.exe"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Microsoft\\Edge\\Application\\msedge.exe"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft\\Edge\\Application\\msedge.exe"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Google\\Chrome\\Application\\chrome.exe"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Google\\Chrome\\Application\\chrome.exe"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google\\Chrome\\Application\\chrome.exe")
            };

            foreach (string path in paths)
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    return path;
                }
            }

            // Null tells LaunchAppStandalone to use the shell fallback.
            return null;
        }
    }
}
