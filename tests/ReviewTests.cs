/*
 * Finishes a five-question test, then checks the review filters. It also checks that opening a
 * reviewed question shows its details read-only and leaves the saved result unchanged.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace QuizTrialApplication.Tests
{
    public class ReviewTests : TestSupport
    {
        [Fact]
        public void TheFilterPicksQuestionsAndAReviewedQuestionCannotBeChanged()
        {
            using (var form = LoggedIn())
            {
                StartQuiz(form, testMode: true, count: 5);
                foreach (string[] answer in new[] { new[] { "B" }, new[] { "A" }, new[] { "A" }, new[] { "au" }, new[] { "A" } })
                {
                    Answer(form, answer);
                    // Only the fourth question (index 3) is marked. Next is disabled on the last
                    // question, so the click is skipped there.
                    form.chkMark.Checked = form._currentIndex == 3;
                    if (form.btnNext.Enabled) form.btnNext.PerformClick();
                }
                form.FinishTest(false);

                // Applies a filter and returns the listed question ids, after checking that the
                // list box shows exactly the filtered questions.
                int[] Listed(ReviewFilter filter)
                {
                    form.cboFilter.SelectedItem = filter;
                    Assert.Equal(form._reviewQuestions.Count, form.lstReview.Items.Count);
                    return form._reviewQuestions.Select(q => q.Id).ToArray();
                }
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Listed(ReviewFilter.All));
                Assert.Equal(new[] { 4 }, Listed(ReviewFilter.Marked));
                // The answers B, A, A, au, A leave questions 2 and 3 wrong, since A alone misses
                // question 3's A and C.
                Assert.Equal(new[] { 2, 3 }, Listed(ReviewFilter.Incorrect));

                form.lstReview.SelectedIndex = 0;
                // Index 0 of the Incorrect list is question 2.
                form.OpenReviewQuestion();

                Assert.Equal(AppScreen.Quiz, form.CurrentScreen);
                Assert.Equal(QuizMode.Review, form._mode);
                Assert.Contains("Your answer: A  -  Incorrect", form.lblDetails.Text);
                Assert.Contains("Correct answer: B", form.lblDetails.Text);
                Assert.Contains("Explanation: 7 x 8 = 56.", form.lblDetails.Text);
                Assert.Contains("Reference: Times tables", form.lblDetails.Text);
                Assert.True(((RadioButton)Choice(form, 'A')).Checked);
                Assert.All(form.pnlAnswers.Controls.Cast<Control>(), c => Assert.False(c.Enabled));
                Assert.False(form.chkMark.Enabled);
                Assert.False(form.btnFinish.Visible);

                ((RadioButton)Choice(form, 'B')).Checked = true;
                form.chkMark.Checked = true;
                // Choosing B and ticking the mark box just above change nothing in the saved
                // result.
                Assert.Equal(new[] { 'A' }, form._lastResult.QuestionResults[1].UserAnswers);
                Assert.False(form._lastResult.QuestionResults[1].IsMarked);

                form.btnNext.PerformClick();
                // Review navigation runs over the filtered list, which here holds two questions.
                Assert.Equal("Question 2 of 2", form.lblProgress.Text);
                form.btnBackToReview.PerformClick();
                Assert.Equal(AppScreen.Review, form.CurrentScreen);
            }
        }
    }
}
