using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;

namespace QuizTrialApplication
{
    public class Form1 : Form
    {
        private static readonly Color Blue = Color.FromArgb(0, 123, 255), Green = Color.FromArgb(40, 167, 69),
            Red = Color.FromArgb(220, 53, 69), Gray = Color.FromArgb(108, 117, 125);

        private readonly Dictionary<AppScreen, Panel> _screens = new Dictionary<AppScreen, Panel>();
        private readonly string _historyPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Fenralia-Test-Engine", "history.json");
        private readonly Timer _timer = new Timer { Interval = 1000 };

        internal TextBox txtUser, txtPass, txtExamFile;
        internal Label lblMenuInfo, lblProgress, lblTimer, lblQuestion, lblDetails, lblResult;
        internal RadioButton rbLearning, rbTest;
        internal NumericUpDown numCount, numMinutes, numPassMark;
        internal PictureBox picQuestion;
        internal FlowLayoutPanel pnlAnswers;
        internal CheckBox chkMark;
        internal Button btnPrev, btnNext, btnShowAnswer, btnFinish, btnBackToReview;
        internal ComboBox cboFilter;
        internal ListBox lstReview;

        internal AppScreen CurrentScreen { get; private set; }
        internal List<QuizQuestion> _allQuestions = new List<QuizQuestion>();
        internal List<QuizQuestion> _questions = new List<QuizQuestion>();
        internal List<QuizQuestion> _reviewQuestions = new List<QuizQuestion>();
        internal List<TestResult> _history = new List<TestResult>();
        internal TestResult _lastResult;
        internal QuizMode _mode;
        internal int _currentIndex, _secondsLeft;
        private string _examPath;

        public Form1()
        {
            Text = "Fenralia Test Engine v6.0";
            ClientSize = new Size(1024, 700);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            BackColor = Color.WhiteSmoke;
            Font = new Font("Segoe UI", 10);

            BuildLogin();
            BuildMainMenu();
            BuildSettings();
            BuildQuiz();
            BuildResult();
            BuildReview();

            _timer.Tick += (s, e) => TimerTick();
            if (File.Exists(_historyPath)) _history = JsonSerializer.Deserialize<List<TestResult>>(File.ReadAllText(_historyPath));
            ShowScreen(AppScreen.Login);
        }

        internal void ShowScreen(AppScreen screen)
        {
            foreach (var pair in _screens) pair.Value.Visible = pair.Key == screen;
            CurrentScreen = screen;
        }

        // ---------- Login ----------
        private void BuildLogin()
        {
            var p = AddScreen(AppScreen.Login, Properties.Resources.login_screen);
            AddLabel(p, "Fenralia Test Engine v6.0", 330, 90, 22, FontStyle.Bold);
            AddLabel(p, "Username:", 330, 180);
            txtUser = Add(p, new TextBox { Font = new Font("Segoe UI", 12) }, 330, 205, 360);
            AddLabel(p, "Password:", 330, 250);
            txtPass = Add(p, new TextBox { Font = new Font("Segoe UI", 12), PasswordChar = '*' }, 330, 275, 360);
            AddLabel(p, "Exam File:", 330, 320);
            txtExamFile = Add(p, new TextBox { Font = new Font("Segoe UI", 12) }, 330, 345, 260);
            AddButton(p, "Browse...", Gray, 600, 342, (s, e) => BrowseExamFile()).Width = 90;
            AddButton(p, "Login", Blue, 330, 410, (s, e) => Login());
            AddButton(p, "Exit", Red, 520, 410, (s, e) => Close());
        }

        private void BrowseExamFile()
        {
            using (var dialog = new OpenFileDialog { Title = "Select Exam File", Filter = "Exam files (*.txt)|*.txt|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) txtExamFile.Text = dialog.FileName;
            }
        }

        internal void Login()
        {
            if (string.IsNullOrWhiteSpace(txtUser.Text) || string.IsNullOrWhiteSpace(txtPass.Text) || string.IsNullOrWhiteSpace(txtExamFile.Text))
            {
                MessageBox.Show("Please enter the username, the password and the exam file.", "Login", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                var questions = QuizParser.Parse(VB6Cipher.DecryptFile(txtExamFile.Text, txtUser.Text, txtPass.Text));
                if (questions.Count == 0)
                {
                    MessageBox.Show("No questions were found in the exam file.", "Login", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                _allQuestions = questions;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Login Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            _examPath = txtExamFile.Text;
            lblMenuInfo.Text = $"Welcome, {txtUser.Text.Trim()}\n\nExam: {Path.GetFileNameWithoutExtension(_examPath)}\nQuestions: {_allQuestions.Count}";
            numCount.Maximum = _allQuestions.Count;
            numCount.Value = _allQuestions.Count;
            ShowScreen(AppScreen.MainMenu);
        }

        // ---------- Main menu ----------
        private void BuildMainMenu()
        {
            var p = AddScreen(AppScreen.MainMenu, Properties.Resources.main_menu);
            AddLabel(p, "Main Menu", 420, 70, 22, FontStyle.Bold);
            lblMenuInfo = AddLabel(p, "", 420, 130, 13);
            AddButton(p, "Start Test", Green, 420, 280, (s, e) => ShowScreen(AppScreen.Settings));
            AddButton(p, "Test History", Blue, 420, 335, (s, e) => ShowHistory());
            AddButton(p, "Activate", Blue, 420, 390, (s, e) => { using (var activation = new ActivationForm()) activation.ShowDialog(this); });
            AddButton(p, "Logout", Gray, 420, 445, (s, e) => { txtPass.Clear(); ShowScreen(AppScreen.Login); });
            AddButton(p, "Exit", Red, 420, 500, (s, e) => Close());
        }

        // ---------- Settings ----------
        private void BuildSettings()
        {
            var p = AddScreen(AppScreen.Settings, Properties.Resources.test_settings);
            AddLabel(p, "Test Settings", 380, 80, 22, FontStyle.Bold);
            AddLabel(p, "Mode:", 380, 150);
            rbLearning = Add(p, new RadioButton { Text = "Learning", Checked = true, BackColor = Color.Transparent }, 600, 148, 110);
            rbTest = Add(p, new RadioButton { Text = "Test", BackColor = Color.Transparent }, 720, 148, 90);
            AddLabel(p, "Number of questions:", 380, 200);
            numCount = Add(p, new NumericUpDown { Minimum = 1 }, 600, 198, 100);
            AddLabel(p, "Time limit (minutes):", 380, 250);
            numMinutes = Add(p, new NumericUpDown { Minimum = 1, Maximum = 600, Value = 30, Enabled = false }, 600, 248, 100);
            AddLabel(p, "Pass mark (%):", 380, 300);
            numPassMark = Add(p, new NumericUpDown { Minimum = 0, Maximum = 100, Value = 70 }, 600, 298, 100);
            rbTest.CheckedChanged += (s, e) => numMinutes.Enabled = rbTest.Checked;
            AddButton(p, "Start", Green, 380, 370, (s, e) => StartQuiz());
            AddButton(p, "Back", Gray, 570, 370, (s, e) => ShowScreen(AppScreen.MainMenu));
        }

        internal void StartQuiz()
        {
            _mode = rbTest.Checked ? QuizMode.Test : QuizMode.Learning;
            _questions = _allQuestions.Take((int)numCount.Value).Select(q =>
            {
                var clone = q.Clone();
                clone.ResetUserAnswerState();
                return clone;
            }).ToList();
            _secondsLeft = (int)numMinutes.Value * 60;
            ShowTimeLeft();
            ShowQuestion(0);
            ShowScreen(AppScreen.Quiz);
            if (_mode == QuizMode.Test) _timer.Start();
        }

        // ---------- Quiz ----------
        private void BuildQuiz()
        {
            var p = AddScreen(AppScreen.Quiz, null);
            p.Controls.Add(new PictureBox { Dock = DockStyle.Top, Height = 80, Image = Properties.Resources.header, SizeMode = PictureBoxSizeMode.StretchImage });
            lblProgress = AddLabel(p, "", 30, 95, 12, FontStyle.Bold);
            lblTimer = AddLabel(p, "", 800, 95, 12, FontStyle.Bold);
            lblTimer.ForeColor = Red;
            lblQuestion = Add(p, new Label { Font = new Font("Segoe UI", 12), Height = 75 }, 30, 125, 960);
            pnlAnswers = Add(p, new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Height = 190 }, 30, 205, 640);
            picQuestion = Add(p, new PictureBox { SizeMode = PictureBoxSizeMode.Zoom, Height = 190, BorderStyle = BorderStyle.FixedSingle }, 690, 205, 300);
            lblDetails = Add(p, new Label { Font = new Font("Segoe UI", 11), Height = 170 }, 30, 405, 960);
            chkMark = Add(p, new CheckBox { Text = "Mark for review" }, 30, 610, 160);
            chkMark.CheckedChanged += (s, e) => { if (_mode != QuizMode.Review) _questions[_currentIndex].IsMarked = chkMark.Checked; };
            btnPrev = AddButton(p, "Previous", Gray, 200, 600, (s, e) => ShowQuestion(_currentIndex - 1));
            btnNext = AddButton(p, "Next", Blue, 380, 600, (s, e) => ShowQuestion(_currentIndex + 1));
            btnShowAnswer = AddButton(p, "Show Answer", Green, 560, 600, (s, e) => ShowDetails(_questions[_currentIndex]));
            btnFinish = AddButton(p, "Finish", Red, 820, 600, (s, e) =>
            {
                if (MessageBox.Show("Are you sure you want to finish the test?", "Finish Test", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    FinishTest(false);
            });
            btnBackToReview = AddButton(p, "Back", Gray, 820, 600, (s, e) => ShowScreen(AppScreen.Review));
        }

        internal void ShowQuestion(int index)
        {
            _currentIndex = index;
            var q = _questions[index];
            bool review = _mode == QuizMode.Review;

            lblProgress.Text = $"Question {index + 1} of {_questions.Count}";
            lblQuestion.Text = QuizParser.ImageRegex.Replace(q.QuestionText, "").Trim();
            string image = string.IsNullOrEmpty(q.ImagePath) ? null : Path.Combine(Path.GetDirectoryName(_examPath), q.ImagePath);
            picQuestion.Image?.Dispose();
            picQuestion.Image = image != null && File.Exists(image) ? Image.FromFile(image) : null;
            picQuestion.Visible = picQuestion.Image != null;

            pnlAnswers.Controls.Clear();
            if (q.Options.Count == 0)
            {
                var box = new TextBox { Text = q.UserTextAnswer, Width = 400, Font = new Font("Segoe UI", 12), ReadOnly = review };
                box.TextChanged += (s, e) => { if (_mode != QuizMode.Review) q.UserTextAnswer = box.Text; };
                pnlAnswers.Controls.Add(box);
            }
            foreach (var option in q.Options)
            {
                char key = option.Key;
                bool chosen = q.UserAnswers.Contains(key);
                Control choice;
                if (q.CorrectAnswers.Count > 1)
                {
                    var box = new CheckBox { Checked = chosen };
                    box.CheckedChanged += (s, e) => SetAnswer(q, key, box.Checked, false);
                    choice = box;
                }
                else
                {
                    var radio = new RadioButton { Checked = chosen };
                    radio.CheckedChanged += (s, e) => SetAnswer(q, key, radio.Checked, true);
                    choice = radio;
                }
                choice.Text = $"{key}. {option.Value}";
                choice.AutoSize = true;
                choice.Enabled = !review;
                choice.Font = new Font("Segoe UI", 11);
                pnlAnswers.Controls.Add(choice);
            }

            chkMark.Checked = q.IsMarked;
            chkMark.Enabled = !review;
            btnPrev.Enabled = index > 0;
            btnNext.Enabled = index < _questions.Count - 1;
            btnShowAnswer.Visible = _mode == QuizMode.Learning;
            btnFinish.Visible = !review;
            btnBackToReview.Visible = review;
            lblTimer.Visible = _mode == QuizMode.Test;
            lblDetails.Text = "";
            if (review) ShowDetails(q);
        }

        private void SetAnswer(QuizQuestion q, char key, bool chosen, bool single)
        {
            if (_mode == QuizMode.Review) return;
            if (single && chosen) q.UserAnswers.Clear();
            q.UserAnswers.Remove(key);
            if (chosen) q.UserAnswers.Add(key);
        }

        private void ShowDetails(QuizQuestion q)
        {
            bool text = q.Options.Count == 0;
            string yours = text ? q.UserTextAnswer : string.Join(", ", q.UserAnswers.OrderBy(c => c));
            string correct = text ? q.CorrectTextAnswer : string.Join(", ", q.CorrectAnswers);
            lblDetails.ForeColor = q.IsCorrect() ? Color.DarkGreen : Color.DarkRed;
            lblDetails.Text = $"Your answer: {(string.IsNullOrEmpty(yours) ? "(none)" : yours)}  -  {(q.IsCorrect() ? "Correct" : "Incorrect")}\n" +
                              $"Correct answer: {correct}\n\nExplanation: {q.Explanation}\n\nReference: {q.Reference}";
        }

        internal void TimerTick()
        {
            _secondsLeft--;
            ShowTimeLeft();
            if (_secondsLeft <= 0) FinishTest(true);
        }

        private void ShowTimeLeft() => lblTimer.Text = $"Time left: {_secondsLeft / 60:D2}:{_secondsLeft % 60:D2}";

        internal void FinishTest(bool timedOut)
        {
            _timer.Stop();
            int correct = _questions.Count(q => q.IsCorrect());
            double score = correct * 100.0 / _questions.Count;
            _lastResult = new TestResult
            {
                Date = DateTime.Now,
                TotalQuestions = _questions.Count,
                CorrectCount = correct,
                Score = score,
                Passed = score >= (double)numPassMark.Value,
                TimedOut = timedOut,
                QuestionResults = _questions.Select(q => q.Clone()).ToList()
            };
            _history.Add(_lastResult);
            Directory.CreateDirectory(Path.GetDirectoryName(_historyPath));
            File.WriteAllText(_historyPath, JsonSerializer.Serialize(_history));

            lblResult.Text = $"{(_lastResult.Passed ? "PASS" : "FAIL")}\n\nScore: {score:0.#}%\nCorrect: {correct}/{_questions.Count}" + (timedOut ? "\n\nTimed Out" : "");
            lblResult.ForeColor = _lastResult.Passed ? Green : Red;
            ShowScreen(AppScreen.Result);
        }

        // ---------- Result ----------
        private void BuildResult()
        {
            var p = AddScreen(AppScreen.Result, null);
            AddLabel(p, "Test Result", 420, 80, 22, FontStyle.Bold);
            lblResult = AddLabel(p, "", 420, 150, 18, FontStyle.Bold);
            AddButton(p, "Review Answers", Blue, 330, 460, (s, e) =>
            {
                cboFilter.SelectedItem = ReviewFilter.All;
                ApplyReviewFilter();
                ShowScreen(AppScreen.Review);
            });
            AddButton(p, "Main Menu", Gray, 520, 460, (s, e) => ShowScreen(AppScreen.MainMenu));
        }

        // ---------- Review ----------
        private void BuildReview()
        {
            var p = AddScreen(AppScreen.Review, null);
            AddLabel(p, "Review Answers", 30, 25, 20, FontStyle.Bold);
            AddLabel(p, "Show:", 30, 85);
            cboFilter = Add(p, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 90, 82, 180);
            cboFilter.Items.AddRange(Enum.GetValues(typeof(ReviewFilter)).Cast<object>().ToArray());
            cboFilter.SelectedIndexChanged += (s, e) => ApplyReviewFilter();
            lstReview = Add(p, new ListBox { Height = 450, Font = new Font("Segoe UI", 11) }, 30, 125, 960);
            lstReview.DoubleClick += (s, e) => OpenReviewQuestion();
            AddButton(p, "Open Question", Blue, 30, 600, (s, e) => OpenReviewQuestion());
            AddButton(p, "Back", Gray, 220, 600, (s, e) => ShowScreen(AppScreen.Result));
        }

        internal void ApplyReviewFilter()
        {
            var filter = (ReviewFilter)(cboFilter.SelectedItem ?? ReviewFilter.All);
            _reviewQuestions = _lastResult.QuestionResults
                .Where(q => filter == ReviewFilter.All || (filter == ReviewFilter.Incorrect ? !q.IsCorrect() : q.IsMarked)).ToList();
            lstReview.Items.Clear();
            foreach (var q in _reviewQuestions)
                lstReview.Items.Add($"Question {q.Id}: {(q.IsCorrect() ? "Correct" : "Incorrect")}{(q.IsMarked ? "  [Marked]" : "")}  -  {QuizParser.ImageRegex.Replace(q.QuestionText, "").Trim()}");
        }

        internal void OpenReviewQuestion()
        {
            if (lstReview.SelectedIndex < 0) return;
            _mode = QuizMode.Review;
            _questions = _reviewQuestions;
            ShowQuestion(lstReview.SelectedIndex);
            ShowScreen(AppScreen.Quiz);
        }

        // ---------- Test history ----------
        private void ShowHistory()
        {
            if (_history.Count == 0)
            {
                MessageBox.Show("There is no test history yet.", "Test History", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            using (var dialog = CreateHistoryDialog()) dialog.ShowDialog(this);
        }

        internal Form CreateHistoryDialog()
        {
            var dialog = new Form
            {
                Text = "Test History",
                Size = new Size(760, 480),
                StartPosition = FormStartPosition.CenterParent,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false,
                Font = new Font("Segoe UI", 10)
            };
            var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
            foreach (string column in new[] { "Date", "Score", "Correct", "Result", "Timed Out" }) list.Columns.Add(column, column == "Date" ? 200 : 120);
            foreach (var r in _history.OrderByDescending(r => r.Date))
                list.Items.Add(new ListViewItem(new[] { r.Date.ToString("yyyy-MM-dd HH:mm:ss"), $"{r.Score:0.#}%", $"{r.CorrectCount}/{r.TotalQuestions}", r.Passed ? "PASS" : "FAIL", r.TimedOut ? "Yes" : "No" }));

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 65, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8) };
            AddButton(buttons, "Close", Red, 0, 0, (s, e) => dialog.Close());
            AddButton(buttons, "Performance Graph", Blue, 0, 0, (s, e) =>
            {
                using (var graph = new PerformanceGraphForm(_history)) graph.ShowDialog(dialog);
            }).Width = 200;
            dialog.Controls.Add(list);
            dialog.Controls.Add(buttons);
            return dialog;
        }

        // ---------- Building blocks ----------
        private Panel AddScreen(AppScreen screen, Image background)
        {
            var panel = new Panel { Dock = DockStyle.Fill, BackgroundImage = background, BackgroundImageLayout = ImageLayout.Stretch, Visible = false };
            _screens[screen] = panel;
            Controls.Add(panel);
            return panel;
        }

        private static T Add<T>(Control parent, T control, int x, int y, int width) where T : Control
        {
            control.Location = new Point(x, y);
            control.Width = width;
            parent.Controls.Add(control);
            return control;
        }

        private static Label AddLabel(Control parent, string text, int x, int y, float size = 11, FontStyle style = FontStyle.Regular)
        {
            var label = new Label { Text = text, Location = new Point(x, y), AutoSize = true, BackColor = Color.Transparent, Font = new Font("Segoe UI", size, style) };
            parent.Controls.Add(label);
            return label;
        }

        private static Button AddButton(Control parent, string text, Color color, int x, int y, EventHandler click)
        {
            var button = new Button
            {
                Text = text,
                Location = new Point(x, y),
                Size = new Size(170, 45),
                BackColor = color,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 11, FontStyle.Bold)
            };
            button.FlatAppearance.BorderSize = 0;
            button.Click += click;
            parent.Controls.Add(button);
            return button;
        }
    }
}
