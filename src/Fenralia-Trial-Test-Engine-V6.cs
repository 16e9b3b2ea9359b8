/*
 * Runs a quiz application: startup shows a splash dialog, then checks for a machine-bound license
 * file in the user's roaming application data folder, shows a trial notice when it is missing, and
 * finally runs Form1. The license value is a Base64 SHA-256 of a hashed hardware ID plus a salt;
 * ActivationForm writes that same value after the configured activation server replies
 * AUTH_SUCCESS, and IsLicensed recomputes and compares it on every start. QuizParser turns
 * marker-delimited text into QuizQuestion objects, which hold the user's answers and grade
 * themselves. TestResult records one attempt, and PerformanceGraphForm plots a list of them as
 * score over time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Management;
using System.Net.Http;
using System.Threading.Tasks;

namespace QuizTrialApplication
{
    /// <summary>
    /// One completed test attempt; PerformanceGraphForm reads Date, Score, CorrectCount,
    /// TotalQuestions, Passed and TimedOut from it to place and label one chart point.
    /// </summary>
    [Serializable]
    public class TestResult
    {
        public DateTime Date { get; set; }
        public int TotalQuestions { get; set; }
        public int CorrectCount { get; set; }
        public double Score { get; set; } // Percentage
        public bool Passed { get; set; }
        public bool TimedOut { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is never null unless a caller assigns null.
        /// </summary>
        public List<QuizQuestion> QuestionResults { get; set; } = new List<QuizQuestion>();
    }

    /// <summary>
    /// Maximized window with a single line chart that has one point per test result, plus Close and
    /// Back buttons.
    /// </summary>
    public class PerformanceGraphForm : Form
    {
        private readonly List<TestResult> _history;

        public PerformanceGraphForm(List<TestResult> history)
        {
            // Sorting once here makes the line join points in time order whatever order the caller
            // used; OrderBy builds a new list, so the caller's list keeps its own order, and a
            // null history throws.
            _history = history.OrderBy(r => r.Date).ToList();

            Text = "Fenralia Test Engine v6.0 - Performance Graph";
            WindowState = FormWindowState.Maximized;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.WhiteSmoke;
            Font = new Font("Segoe UI", 11);
            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = false;
            MinimizeBox = true;

            // Only user-initiated closes ask for confirmation, and both buttons below call Close,
            // so they are asked too; Button2 (No) is the default, so pressing Enter keeps the
            // window open.
            FormClosing += (s, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    if (MessageBox.Show("Are you sure you want to close the Performance Graph?",
                                        "Confirm Close",
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question,
                                        MessageBoxDefaultButton.Button2) == DialogResult.No)
                    {
                        e.Cancel = true;
                    }
                }
            };

            // Header
            var headerPicture = new PictureBox
            {
                Dock = DockStyle.Top,
                Height = 80,
                Image = Properties.Resources.header,
                SizeMode = PictureBoxSizeMode.StretchImage
            };

            // Main layout
            var layout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 2,
                ColumnCount = 1,
                Padding = new Padding(40, 20, 40, 20)
            };
            // Row 0 takes all height left over for the chart, while row 1 keeps a fixed 110 pixels
            // for the button panel.
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 110F)); // Taller for bigger buttons + padding

            // Chart
            var chart = new System.Windows.Forms.DataVisualization.Charting.Chart
            {
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                AntiAliasing = System.Windows.Forms.DataVisualization.Charting.AntiAliasingStyles.All,
                TextAntiAliasingQuality = System.Windows.Forms.DataVisualization.Charting.TextAntiAliasingQuality.High
            };

            // ElementPosition values are percentages: the area starts 12% down the chart to leave
            // room for the docked title, and the plot sits inside 12–88% of the area's width so
            // axis titles and labels fit.
            var chartArea = new System.Windows.Forms.DataVisualization.Charting.ChartArea("MainArea")
            {
                Position = new System.Windows.Forms.DataVisualization.Charting.ElementPosition(5, 12, 90, 75),
                InnerPlotPosition = new System.Windows.Forms.DataVisualization.Charting.ElementPosition(12, 10, 76, 75)
            };

            chartArea.AxisX.Title = "Test Date & Time";
            chartArea.AxisX.TitleFont = new Font("Segoe UI", 12, FontStyle.Bold);
            // The newline splits each X label into two lines, month and day above hour and minute.
            chartArea.AxisX.LabelStyle.Format = "MMM dd\nHH:mm";
            chartArea.AxisX.LabelStyle.Font = new Font("Segoe UI", 10);
            chartArea.AxisX.MajorGrid.LineColor = Color.LightGray;

            chartArea.AxisY.Title = "Score (%)";
            chartArea.AxisY.TitleFont = new Font("Segoe UI", 12, FontStyle.Bold);
            chartArea.AxisY.Minimum = 0;
            // A maximum of 105 rather than 100 leaves room above a perfect score, so the marker
            // and label of a 100% point stay inside the plot.
            chartArea.AxisY.Maximum = 105;
            chartArea.AxisY.Interval = 10;
            chartArea.AxisY.MajorGrid.LineColor = Color.LightGray;

            chart.ChartAreas.Add(chartArea);

            var series = new System.Windows.Forms.DataVisualization.Charting.Series("Performance")
            {
                ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line,
                Color = Color.DodgerBlue,
                BorderWidth = 5,
                MarkerStyle = System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Circle,
                MarkerSize = 16,
                MarkerColor = Color.Orange,
                MarkerBorderColor = Color.Navy,
                MarkerBorderWidth = 3,
                XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime,
                IsValueShownAsLabel = true,
                LabelForeColor = Color.Navy,
                Font = new Font("Segoe UI", 11, FontStyle.Bold)
            };

            // Each result becomes one point at (Date, Score); because XValueType is DateTime, the
            // X values are treated as dates and formatted by the axis label format.
            foreach (var r in _history)
            {
                // AddXY returns the index of the new point, which is used to set that point's
                // label and tooltip.
                int p = series.Points.AddXY(r.Date, r.Score);
                // The shown label replaces the score with the raw count, e.g. Score 90 with 18 of
                // 20 correct shows "18/20", while the tooltip shows "90.0%".
                series.Points[p].Label = $"{r.CorrectCount}/{r.TotalQuestions}";
                series.Points[p].ToolTip =
                    $"Date: {r.Date:yyyy-MM-dd HH:mm}\n" +
                    $"Score: {r.Score:F1}%\n" +
                    $"Correct: {r.CorrectCount}/{r.TotalQuestions}\n" +
                    $"Result: {(r.Passed ? "PASS" : "FAIL")}" +
                    (r.TimedOut ? " (Timed Out)" : "");
            }

            chart.Series.Add(series);

            // Title
            var title = new System.Windows.Forms.DataVisualization.Charting.Title(
                "Performance Over Time",
                System.Windows.Forms.DataVisualization.Charting.Docking.Top,
                new Font("Segoe UI", 28, FontStyle.Bold),
                Color.Navy)
            {
                Alignment = ContentAlignment.MiddleCenter,
                DockingOffset = 10
            };
            chart.Titles.Add(title);

            // Button panel
            var buttonPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.RightToLeft,
                BackColor = Color.WhiteSmoke,
                Padding = new Padding(0, 10, 0, 10)
            };

            var closeButton = new Button
            {
                Text = "Close",
                Width = 280,
                Height = 56,
                BackColor = Color.FromArgb(220, 53, 69),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 13, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat,
                FlatAppearance = { BorderSize = 0 },
                Margin = new Padding(10, 0, 0, 0)
            };
            closeButton.Click += (s, e) => this.Close();

            var backButton = new Button
            {
                Text = "Back to History",
                Width = 280,
                Height = 56,
                BackColor = Color.FromArgb(0, 123, 255),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 13, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat,
                FlatAppearance = { BorderSize = 0 },
                Margin = new Padding(10, 0, 20, 0)
            };
            // Both buttons only close this form, so both go through the confirmation prompt above.
            backButton.Click += (s, e) => this.Close();

            buttonPanel.Controls.Add(closeButton);
            buttonPanel.Controls.Add(backButton);

            // Assemble
            layout.Controls.Add(chart, 0, 0);
            layout.Controls.Add(buttonPanel, 0, 1);

            Controls.Add(layout);
            Controls.Add(headerPicture);
            // Docked controls are laid out from the back of the z-order forward; bringing the
            // fill-docked layout to the front makes the header dock to the top first and the
            // layout fill the space under it.
            layout.BringToFront();
        }
    }

    /// <summary>
    /// Startup sequence: splash, license check, optional trial notice, then the main form.
    /// </summary>
    internal static class Program
    {
        [STAThread] 
        static void Main() 
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Apply ClearType text smoothing
            using (Panel panel = new Panel())
            using (Graphics g = panel.CreateGraphics())
            {
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            }
            
            // Initial splash
            using (var splash = new SplashForm())
            {
                // Any result but OK (the Exit button, or Escape through CancelButton) ends the
                // program before the license check.
                if (splash.ShowDialog() != DialogResult.OK) return;
            }

            // ActivationForm builds this same folder path; the two must stay equal or a written
            // license is never found. CreateDirectory does nothing if the folder already exists.
            string licenseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Fenralia-Test-Engine");
            Directory.CreateDirectory(licenseDir);

            // An unlicensed machine sees the trial notice, and OK there continues to the same main
            // form a licensed machine gets.
            if (!IsLicensed(licenseDir))
            {
                using (var trialWarning = new TrialWarningForm())
                {
                    if (trialWarning.ShowDialog() != DialogResult.OK) return;
                }
            }

            Application.Run(new Form1());
        }

        /// <summary>
        /// Licensed only when license.dat exists and its trimmed text equals
        /// HashLicense(GetMachineID()); Trim allows a trailing newline, and a file copied from
        /// another machine fails because the machine ID differs.
        /// </summary>
        internal static bool IsLicensed(string licenseDir)
        {
            string path = Path.Combine(licenseDir, "license.dat");
            return File.Exists(path) && File.ReadAllText(path).Trim() == HashLicense(GetMachineID());
        }

        /// <summary>
        /// Concatenates the first processor's ProcessorId and the first baseboard's SerialNumber
        /// (each loop breaks after one item), hashes that with SHA-256, and keeps the first 16 hex
        /// characters, which are 8 bytes of the hash in uppercase.
        /// </summary>
        public static string GetMachineID()
        {
            string id = "";
            try {
                var searcher = new ManagementObjectSearcher("Select ProcessorId From Win32_processor");
                foreach (ManagementObject wmi in searcher.Get()) { id += wmi["ProcessorId"].ToString(); break; }
                var boardSearcher = new ManagementObjectSearcher("Select SerialNumber From Win32_BaseBoard");
                foreach (ManagementObject wmi in boardSearcher.Get()) { id += wmi["SerialNumber"].ToString(); break; }
            } catch { id = "GENERIC_ID_" + Environment.MachineName; }
            
            using (SHA256 sha = SHA256.Create()) {
                byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(id));
                // BitConverter gives "AB-CD-…"; removing the dashes gives 64 hex characters, and
                // Substring keeps 16.
                return BitConverter.ToString(bytes).Replace("-", "").Substring(0, 16);
            }
        }

        /// <summary>
        /// Appends the salt to the machine ID, hashes it with SHA-256 and returns Base64 (44
        /// characters for 32 bytes); IsLicensed and ActivationForm both depend on this exact
        /// output, so changing the salt or encoding invalidates every existing license file.
        /// </summary>
        public static string HashLicense(string machineId)
        {
    string salt = "LICENSE_SALT_PLACEHOLDER";

            // Combine machineId and salt and hash them together
            using (SHA256 sha = SHA256.Create())
            {
                byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(machineId + salt));
                // Return a string representation of the hash
                return Convert.ToBase64String(bytes);
            }
        }
    }

    /// <summary>
    /// Collects portal username, password, email and order ID and posts them with this machine's ID
    /// to the activation server; on success it writes the license file and closes with OK.
    /// </summary>
    public class ActivationForm : Form
    {
        private TextBox txtUser, txtPass, txtEmail, txtOrder;
        private Label lblStatus;

        public ActivationForm()
        {
            Text = "Activate Fenralia Test Engine V6.0";
            Size = new Size(450, 600);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.White;
            MaximizeBox = false;

            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(30), FlowDirection = FlowDirection.TopDown, WrapContents = false };

            panel.Controls.Add(new Label { Text = "Fenralia Test Engine v6.0\nActivation", Font = new Font("Segoe UI", 16, FontStyle.Bold), AutoSize = true, Margin = new Padding(0, 0, 0, 20) });
            
            panel.Controls.Add(new Label { Text = "Portal Username:", Font = new Font("Segoe UI", 10), AutoSize = true });
            txtUser = new TextBox { Width = 370, Font = new Font("Segoe UI", 12), Margin = new Padding(0, 5, 0, 15) };
            panel.Controls.Add(txtUser);

            panel.Controls.Add(new Label { Text = "Portal Password:", Font = new Font("Segoe UI", 10), AutoSize = true });
            txtPass = new TextBox { Width = 370, Font = new Font("Segoe UI", 12), PasswordChar = '*', Margin = new Padding(0, 5, 0, 15) };
            panel.Controls.Add(txtPass);

            panel.Controls.Add(new Label { Text = "Email Address:", Font = new Font("Segoe UI", 10), AutoSize = true });
            txtEmail = new TextBox { Width = 370, Font = new Font("Segoe UI", 12), Margin = new Padding(0, 5, 0, 15) };
            panel.Controls.Add(txtEmail);

            panel.Controls.Add(new Label { Text = "Order ID:", Font = new Font("Segoe UI", 10), AutoSize = true });
            txtOrder = new TextBox { Width = 370, Font = new Font("Segoe UI", 12), Margin = new Padding(0, 5, 0, 15) };
            panel.Controls.Add(txtOrder);

            // The status label first shows the machine ID, and HandleActivation reuses it for
            // progress and error text.
            lblStatus = new Label { Text = "Machine ID: " + Program.GetMachineID(), ForeColor = Color.Gray, AutoSize = true, Font = new Font("Segoe UI", 8) };
            panel.Controls.Add(lblStatus);

            Button btnActivate = new Button { Text = "Activate Now", Width = 370, Height = 50, BackColor = Color.FromArgb(0, 123, 255), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 12, FontStyle.Bold), Margin = new Padding(0, 20, 0, 0) };
            btnActivate.FlatAppearance.BorderSize = 0;
            // The async handler awaits HandleActivation, so the UI thread stays responsive while
            // the request runs.
            btnActivate.Click += async (s, e) => 
            {
                await HandleActivation();
            };
            panel.Controls.Add(btnActivate);
            Controls.Add(panel);
        }

        private async Task HandleActivation()
        {
            // Only username and password are required; an empty email or order ID is sent as an
            // empty string.
            if (string.IsNullOrWhiteSpace(txtUser.Text) || string.IsNullOrWhiteSpace(txtPass.Text)) { MessageBox.Show("Please enter all fields."); return; }

            // Multi-device usage warning
            if (MessageBox.Show("Important Notice:\n\nThis application can only be activated on TWO machines (e.g., Home and Office).\n\nDo you want to proceed with activating this computer?", "Confirm Activation", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                // Declining the two-machine notice returns before any network request.
                return;
            }

            lblStatus.Text = "Connecting to server...";
            lblStatus.ForeColor = Color.Blue;

            // A new HttpClient is made for each attempt and disposed when the attempt ends.
            using (HttpClient client = new HttpClient())
            {
                // Field names are what the server receives as form-urlencoded keys; the machine ID
                // is recomputed through WMI here.
                var values = new Dictionary<string, string>
                {
                    { "user", txtUser.Text.Trim() },
                    { "pass", txtPass.Text.Trim() },
                    { "email", txtEmail.Text.Trim() },
                    { "order_id", txtOrder.Text.Trim() },
                    { "machine_id", Program.GetMachineID() }
                };

                try
                {
                    var content = new FormUrlEncodedContent(values);
                    // The URL comes from application settings; the body is read whatever the HTTP
                    // status, so only the body text decides success.
                    var resp = await client.PostAsync(Properties.Settings.Default.ActivationUrl, content);
                    string result = await resp.Content.ReadAsStringAsync();

                    // Only a body that is exactly AUTH_SUCCESS after trimming activates; any other
                    // body, including a server error page, is shown as the failure text.
                    if (result.Trim() == "AUTH_SUCCESS")
                    {
                        string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Fenralia-Test-Engine");
                        Directory.CreateDirectory(dir);
                        string path = Path.Combine(dir, "license.dat");

                        // Writes the same value IsLicensed expects, then marks the file hidden.
                        File.WriteAllText(path, Program.HashLicense(Program.GetMachineID()));
                        File.SetAttributes(path, FileAttributes.Hidden);

                        MessageBox.Show("Activation Successful!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // Setting DialogResult tells a caller using ShowDialog that activation
                        // succeeded.
                        DialogResult = DialogResult.OK;
                        this.Close();
                    }
                    else
                    {
                        lblStatus.Text = "Error: " + result;
                        lblStatus.ForeColor = Color.Red;
                        MessageBox.Show("Activation failed: " + result);
                    }
                }
                catch (Exception ex) { MessageBox.Show("Connection error: " + ex.Message); }
            }
        }
    }

    /// <summary>
    /// Borderless splash sized to its image, with OK and Exit buttons whose DialogResult Main
    /// reads.
    /// </summary>
    public class SplashForm : Form
    {
        public SplashForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;

            // Get the size from the image resource
            this.Size = Properties.Resources.ke_splash.Size;

            this.BackgroundImage = Properties.Resources.ke_splash;
            this.BackgroundImageLayout = ImageLayout.Stretch;
            ShowInTaskbar = false;
            TopMost = true;

            // OK Button
            Button btnOk = new Button
            {
    Text = "OK",
                DialogResult = DialogResult.OK,
                Size = new Size(120, 45),
                Location = new Point(this.Width - 270, this.Height - 60),
                BackColor = Color.FromArgb(0, 102, 204),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 12, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat 
            };
            btnOk.FlatAppearance.BorderSize = 0;

            // Exit Button
            Button btnExit = new Button
            {
                Text = "Exit",
                DialogResult = DialogResult.Cancel,
                Size = new Size(120, 45),
                Location = new Point(this.Width - 140, this.Height - 60),
                BackColor = Color.FromArgb(204, 0, 0),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 12, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat 
            };
            btnExit.FlatAppearance.BorderSize = 0;

            this.Controls.Add(btnOk);
            this.Controls.Add(btnExit);

            // Enter maps to OK and Escape to Exit; a button with a DialogResult closes the modal
            // dialog with that value.
            this.AcceptButton = btnOk;
            this.CancelButton = btnExit;
        }
    }

    /// <summary>
    /// Fixed 900×500 borderless trial notice with one centered OK button; closing it any other way,
    /// such as Alt+F4, returns Cancel and Main exits.
    /// </summary>
    public class TrialWarningForm : Form
    {
        public TrialWarningForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            this.BackgroundImage = Properties.Resources.trial_splash;
            this.Size = new Size(900, 500);
            this.BackgroundImageLayout = ImageLayout.Stretch;
            ShowInTaskbar = false;
            TopMost = true;

            // --- OK Button (centered) ---
            Button okBtn = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Width = 150,
                Height = 45,
                Font = new Font("Segoe UI", 12, FontStyle.Bold),
                BackColor = Color.FromArgb(0, 102, 204), 
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            okBtn.FlatAppearance.BorderSize = 0;
            // Centers using the literal 900 rather than Width, so this must change together with
            // Size: (900 - 150) / 2 = 375. Top 435 plus height 45 ends 20 px above the bottom
            // edge.
            okBtn.Left = (900 - okBtn.Width) / 2;
            okBtn.Top = 435;
            
            this.Controls.Add(okBtn);

            // Support Enter key to close
            this.AcceptButton = okBtn;
        }
    }

    /// <summary>
    /// Holds either a multiple-choice question (Options and CorrectAnswers) or a free-text one
    /// (non-empty CorrectTextAnswer), plus the user's answers and review mark.
    /// </summary>
    public class QuizQuestion
    {
        public int Id { get; set; }
        public string QuestionText { get; set; }
        public string ImagePath { get; set; }
        public Dictionary<char, string> Options { get; set; } = new Dictionary<char, string>();
        public List<char> CorrectAnswers { get; set; } = new List<char>();
        public string CorrectTextAnswer { get; set; }
        public string UserTextAnswer { get; set; } = string.Empty;
        public string Explanation { get; set; }
        public string Reference { get; set; }
        public List<char> UserAnswers { get; set; } = new List<char>();
        public bool IsMarked { get; set; }

        /// <summary>
        /// Clears only the user's state; question content and answers stay as parsed.
        /// </summary>
        public void ResetUserAnswerState()
        {
            UserAnswers.Clear();
            UserTextAnswer = string.Empty;
            IsMarked = false;
        }

        /// <summary>
        /// A non-empty CorrectTextAnswer selects text grading: both sides are trimmed and compared
        /// ordinally ignoring case, so " paris" matches "Paris", and a null user answer never
        /// matches.
        /// </summary>
        public bool IsCorrect()
        {
            if (!string.IsNullOrEmpty(CorrectTextAnswer))
            {
                return string.Equals(UserTextAnswer?.Trim(), CorrectTextAnswer.Trim(), StringComparison.OrdinalIgnoreCase);
            }

            // Choice grading requires equal counts and every picked letter in the correct set, so
            // order is ignored: correct {A,C} and picked {C,A} is right; with no correct answers,
            // picking nothing counts as correct.
            if (UserAnswers.Count != CorrectAnswers.Count) return false;
            return UserAnswers.All(CorrectAnswers.Contains);
        }

        /// <summary>
        /// The option dictionary and both answer lists are copied into new collections, so changing
        /// the clone's answers leaves the original untouched.
        /// </summary>
        public QuizQuestion Clone()
        {
            return new QuizQuestion
            {
                Id = this.Id,
                QuestionText = this.QuestionText,
                ImagePath = this.ImagePath,
                Options = new Dictionary<char, string>(this.Options),
                CorrectAnswers = new List<char>(this.CorrectAnswers),
                CorrectTextAnswer = this.CorrectTextAnswer,
                UserTextAnswer = this.UserTextAnswer,
                Explanation = this.Explanation,
                Reference = this.Reference,
                UserAnswers = new List<char>(this.UserAnswers),
                IsMarked = this.IsMarked
            };
        }
    }

    /// <summary>
    /// Reads text where each question is QUESTION[**text**] followed by OPTION[X] lines,
    /// ANSWER[...], EXPLANATION[$$ ...$$] and REFERENCE[@@ ...@@]; Singleline lets matches span
    /// lines, and the lazy groups stop at the first closing marker.
    /// </summary>
    public static class QuizParser
    {
        private static readonly Regex QuestionRegex = new Regex(@"QUESTION\[\*\*(.*?)\*\*\]", RegexOptions.Singleline);
        internal static readonly Regex ImageRegex = new Regex(@"IMAGE\[(.*?)\]", RegexOptions.Singleline);
        /// <summary>
        /// An option's text runs up to the next OPTION[ or ANSWER[ (a lookahead, so that marker is
        /// not consumed); keys must be a single uppercase letter.
        /// </summary>
        private static readonly Regex OptionRegex = new Regex(@"OPTION\[([A-Z])\](.*?)\s*(?=OPTION\[[A-Z]\]|ANSWER\[)", RegexOptions.Singleline);
        private static readonly Regex AnswerRegex = new Regex(@"ANSWER\[(.*?)\]", RegexOptions.Singleline);
        private static readonly Regex ExplanationRegex = new Regex(@"EXPLANATION\[\$\$ (.*?)\$\$\]", RegexOptions.Singleline);
        private static readonly Regex ReferenceRegex = new Regex(@"REFERENCE\[@@ (.*?)@@\]", RegexOptions.Singleline);

        public static List<QuizQuestion> Parse(string decryptedText)
        {
            var questions = new List<QuizQuestion>();
            // Splitting on the opening marker gives one piece per question; text before the first
            // marker becomes its own piece, which normally has no closing marker and so no
            // question text, and is skipped.
            var parts = decryptedText.Split(new[] { "QUESTION[**" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in parts)
            {
                if (string.IsNullOrWhiteSpace(part)) continue;
                // Ids come from the count of questions already accepted, so they are 1-based and
                // consecutive even when blocks are skipped.
                var q = new QuizQuestion { Id = questions.Count + 1 };
                // Split removed the marker, and QuestionRegex needs it back to match.
                string block = "QUESTION[**" + part;
                var qMatch = QuestionRegex.Match(block);
                if (qMatch.Success)
                {
                    string qText = qMatch.Groups[1].Value.Trim();
                    q.QuestionText = qText;
                    // The IMAGE marker is looked for inside the question text and stays there;
                    // only its path is copied to ImagePath.
                    var imgMatch = ImageRegex.Match(qText);
                    if (imgMatch.Success) q.ImagePath = imgMatch.Groups[1].Value.Trim();
                }
                if (!string.IsNullOrWhiteSpace(q.QuestionText))
                {
                    // Appending ANSWER[ gives the last option a terminator for the lookahead even
                    // when the block has no ANSWER marker.
                    var optMatches = OptionRegex.Matches(part + "ANSWER[");
                    bool hasOptions = optMatches.Count > 0;
                    foreach (Match opt in optMatches)
                    {
                        if (opt.Groups.Count >= 3)
                        {
                            char key = opt.Groups[1].Value[0];
                            string value = opt.Groups[2].Value.Trim();
                            // Removes a trailing copy of the option's own key, e.g. "Paris [B]"
                            // under OPTION[B] becomes "Paris"; other bracketed suffixes stay.
                            string suffixPattern = @"\s*\[" + Regex.Escape(key.ToString()) + @"\]\s*$";
                            value = Regex.Replace(value, suffixPattern, "").Trim();
                            // Dictionary.Add throws on a repeated key, so a block with two
                            // OPTION[A] entries stops the whole Parse with an exception.
                            q.Options.Add(key, value);
                        }
                    }

                var ansMatch = AnswerRegex.Match(part);
                    if (ansMatch.Success)
                    {
                        string ansPart = ansMatch.Groups[1].Value.Trim();
                        if (hasOptions)
                        {
                            // Answer letters must be split by commas or spaces; each token gives
                            // only its first character, uppercased, so "a, c" becomes ['A','C'].
                            q.CorrectAnswers = ansPart.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                                          .Select(s => char.ToUpper(s.Trim()[0])).ToList();
                            q.CorrectTextAnswer = null;
                        }
                        else
                        {
                            // With no options, the answer is a free-text answer and the options
                            // are cleared, which sends IsCorrect down the text path; an empty
                            // ANSWER[] leaves CorrectTextAnswer empty, so choice grading is used
                            // instead.
                            q.CorrectTextAnswer = ansPart;
                            q.CorrectAnswers.Clear();
                            q.Options.Clear();
                        }
                    }

                    // Both markers need one space after the opening symbols ("$$ " and "@@ "), or
                    // the field stays null.
                    var expMatch = ExplanationRegex.Match(part);
                    if (expMatch.Success) q.Explanation = expMatch.Groups[1].Value.Trim();
                    var refMatch = ReferenceRegex.Match(part);
                    if (refMatch.Success) q.Reference = refMatch.Groups[1].Value.Trim();
                    // A question is kept even when its ANSWER marker is missing, with empty
                    // CorrectAnswers and no text answer.
                    questions.Add(q);
                }
            }
            return questions;
        }
    }
}
