/*
 * Drives whole quizzes through Form1 as a user would. One test answers, marks, revisits and scores
 * four questions, then reads the attempt back from history with a new form. Others end a
 * one-minute test by timer ticks, use learning mode with answer details and an image, and call
 * QuizQuestion.IsCorrect on its own. The answer steps assume a question type and key for each
 * position, so they depend on the sample questions coming in file order.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace QuizTrialApplication.Tests
{
    public class QuizTests : TestSupport
    {
        [Fact]
        public void ATestIsScoredAgainstThePassMarkAndSavedToTheHistory()
        {
            using (var form = LoggedIn())
            {
                StartQuiz(form, testMode: true, count: 4);
                Assert.Equal(AppScreen.Quiz, form.CurrentScreen);
                Assert.Equal("Question 1 of 4", form.lblProgress.Text);
                Assert.True(form.lblTimer.Visible);
                Assert.False(form.btnShowAnswer.Visible);

                Answer(form, "A", "B");                          // right: the last choice counts
                form.btnNext.PerformClick();
                Answer(form, "D");                               // wrong
                form.chkMark.Checked = true;
                form.btnNext.PerformClick();
                // The third question accepts several answers, so its choices are check boxes
                // rather than radio buttons.
                Assert.IsType<CheckBox>(Choice(form, 'A'));
                Answer(form, "A", "C");                          // right: both prime numbers
                form.btnNext.PerformClick();
                Answer(form, "Ag");                              // wrong free text
                // Going back twice from question 4 must restore both the radio choice and the mark
                // on question 2.
                form.btnPrev.PerformClick();
                form.btnPrev.PerformClick();
                Assert.Equal("Question 2 of 4", form.lblProgress.Text);
                Assert.True(((RadioButton)Choice(form, 'D')).Checked);
                Assert.True(form.chkMark.Checked);

                // With false the result isn't flagged as timed out. Two right out of four gives
                // 50%, which fails, so the pass mark is above half.
                form.FinishTest(false);

                Assert.Equal(AppScreen.Result, form.CurrentScreen);
                Assert.Contains("FAIL", form.lblResult.Text);
                Assert.Contains("50%", form.lblResult.Text);
                Assert.Contains("2/4", form.lblResult.Text);
                Assert.DoesNotContain("Timed Out", form.lblResult.Text);
            }

            // A fresh Form1 loads the saved history, so the attempt outlives the first form.
            // QuestionResults is zero-based, so index 1 is question 2.
            using (var restarted = new Form1())
            {
                var saved = Assert.Single(restarted._history);
                Assert.Equal(2, saved.CorrectCount);
                Assert.Equal(4, saved.TotalQuestions);
                Assert.False(saved.Passed);
                Assert.Equal(new[] { 'A', 'C' }, saved.QuestionResults[2].UserAnswers);
                Assert.Equal("Ag", saved.QuestionResults[3].UserTextAnswer);
                Assert.True(saved.QuestionResults[1].IsMarked);
            }
        }

        [Fact]
        public void WhenTheTimeRunsOutTheTestEndsByItselfAsTimedOut()
        {
            using (var form = LoggedIn())
            {
                form.numMinutes.Value = 1;
                StartQuiz(form, testMode: true, count: 5);
                // One minute is 60 ticks. After 59 ticks the label shows 00:01 and the quiz is
                // still open, and the sixtieth tick ends it.
                for (int second = 1; second < 60; second++) form.TimerTick();
                Assert.Equal(AppScreen.Quiz, form.CurrentScreen);
                Assert.Equal("Time left: 00:01", form.lblTimer.Text);

                form.TimerTick();

                Assert.Equal(AppScreen.Result, form.CurrentScreen);
                Assert.True(form._lastResult.TimedOut);
                Assert.Contains("Timed Out", form.lblResult.Text);
            }
        }

        [Fact]
        public void LearningModeShowsTheAnswerAndTheQuestionImage()
        {
            using (var form = LoggedIn())
            {
                StartQuiz(form, testMode: false, count: 5);
                Assert.False(form.lblTimer.Visible);
                // The first sample question's answer is B, so choosing A is shown as incorrect,
                // along with its explanation and reference.
                Answer(form, "A");
                form.btnShowAnswer.PerformClick();
                Assert.Contains("Your answer: A  -  Incorrect", form.lblDetails.Text);
                Assert.Contains("Correct answer: B", form.lblDetails.Text);
                Assert.Contains("Explanation: Iron oxide", form.lblDetails.Text);
                Assert.Contains("Reference: Solar System Basics", form.lblDetails.Text);

                // Index 4 is the fifth question: its IMAGE tag is removed from the text and the
                // picture is loaded into picQuestion.
                form.ShowQuestion(4);
                Assert.DoesNotContain("IMAGE[", form.lblQuestion.Text);
                Assert.NotNull(form.picQuestion.Image);
            }
        }

        [Fact]
        public void IsCorrectComparesTextLooselyAndChoicesAsAWholeSet()
        {
            // Free text matches after trimming and ignoring case, and a missing answer counts as
            // wrong.
            var text = new QuizQuestion { CorrectTextAnswer = "Au", UserTextAnswer = "  aU " };
            Assert.True(text.IsCorrect());
            text.UserTextAnswer = null;
            Assert.False(text.IsCorrect());

            // Choices count only when the ticked set equals the correct set. Order is ignored, but
            // a missing or an extra letter fails.
            var multi = new QuizQuestion { CorrectAnswers = { 'A', 'C' }, UserAnswers = { 'C', 'A' } };
            Assert.True(multi.IsCorrect());
            multi.UserAnswers.Remove('C');
            Assert.False(multi.IsCorrect());
            multi.UserAnswers.Add('B');
            Assert.False(multi.IsCorrect());
        }
    }
}
