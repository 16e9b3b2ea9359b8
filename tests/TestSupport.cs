/*
 * Base for the form tests. Each instance makes a fresh temporary folder, points the per-user data
 * variables at it and deletes it in Dispose. Helpers log in and answer questions through Form1's
 * controls. Environment variables are shared by the whole process, so the assembly attribute turns
 * off parallel test runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuizTrialApplication.Tests
{
    /// <summary>Gives each test its own licence folder and logs in with the portal's sample exam.</summary>
    public abstract class TestSupport : IDisposable
    {
        protected static readonly string SampleExam = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exam", "FTE-SAMPLE-001-Part1.txt");
        protected readonly string AppData = Path.Combine(Path.GetTempPath(), "fte-tests-" + Guid.NewGuid().ToString("N"));

        protected TestSupport()
        {
            Directory.CreateDirectory(AppData);
            // Both variables point to the per-test folder, so data paths derived from them stay
            // inside it.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
            Environment.SetEnvironmentVariable("APPDATA", AppData);
        }

        /// <summary>
        /// The caller owns the returned form and must dispose it.
        /// </summary>
        protected static Form1 LoggedIn()
        {
            var form = new Form1();
            form.Show();
            form.txtUser.Text = "student";
            form.txtPass.Text = "exam2026";
            form.txtExamFile.Text = SampleExam;
            form.Login();
            return form;
        }

        protected static void StartQuiz(Form1 form, bool testMode, int count)
        {
            form.rbTest.Checked = testMode;
            form.rbLearning.Checked = !testMode;
            // The value must stay within the Maximum set at login, which is five for the sample
            // exam.
            form.numCount.Value = count;
            form.StartQuiz();
        }

        protected static Control Choice(Form1 form, char key) =>
            form.pnlAnswers.Controls.Cast<Control>().First(c => c.Text.StartsWith(key + "."));

        /// <summary>Answers the question on screen as a user would: ticks the options or types the text.</summary>
        protected static void Answer(Form1 form, params string[] answers)
        {
            // A text box in first place means free text. On radio questions each later letter
            // replaces the earlier one, while check boxes add up and are never unticked.
            foreach (string answer in answers)
            {
                if (form.pnlAnswers.Controls[0] is TextBox box) box.Text = answer;
                else if (Choice(form, answer[0]) is RadioButton radio) radio.Checked = true;
                else ((CheckBox)Choice(form, answer[0])).Checked = true;
            }
        }

        public void Dispose() => Directory.Delete(AppData, true);
    }
}
