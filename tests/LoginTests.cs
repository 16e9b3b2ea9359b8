/*
 * Covers logging in and reading an exam: a full login through Form1 with the sample exam, the
 * checks VB6Cipher.DecryptFile makes on credentials, file names and empty files, and how
 * QuizParser.Parse turns tagged text into questions.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace QuizTrialApplication.Tests
{
    public class LoginTests : TestSupport
    {
        [Fact]
        public void LoginWithTheSampleExamShowsTheMainMenuWithAllItsQuestions()
        {
            using (var form = LoggedIn())
            {
                // After Login the form is on the main menu with all five sample questions loaded,
                // and that count also caps numCount, so a quiz can't ask for more questions than
                // exist.
                Assert.Equal(AppScreen.MainMenu, form.CurrentScreen);
                Assert.Equal(5, form._allQuestions.Count);
                Assert.Contains("Questions: 5", form.lblMenuInfo.Text);
                Assert.Equal(5, form.numCount.Maximum);
                Assert.Equal("What is 7 × 8?", form._allQuestions[1].QuestionText);
                // The parser keeps a multi-sentence explanation whole, with its parentheses,
                // digits and symbols intact.
                Assert.Equal("2 and 5 have no divisors but 1 and themselves; 4 = (2)(2) and 9 = (3)(3). Every divisor d of n has d ≤ n, and every prime p ≥ 2.",
                    form._allQuestions[2].Explanation);
            }
        }

        [Fact]
        public void DecryptFileRefusesWrongCredentialsARenamedFileAndAnEmptyFile()
        {
            // A wrong user name must raise UnauthorizedAccessException in particular, while a
            // wrong password only has to fail in some way.
            Assert.Throws<UnauthorizedAccessException>(() => VB6Cipher.DecryptFile(SampleExam, "someone", "exam2026"));
            Assert.ThrowsAny<Exception>(() => VB6Cipher.DecryptFile(SampleExam, "student", "wrong-password"));

            // A copy that keeps the FTE-SAMPLE-001 name and changes only the part number still
            // decrypts, and the user name matches even in capitals.
            string otherPart = Path.Combine(AppData, "FTE-SAMPLE-001-Part2.txt");
            File.Copy(SampleExam, otherPart);
            Assert.StartsWith("QUESTION[**", VB6Cipher.DecryptFile(otherPart, "STUDENT", "exam2026"));

            // A copy renamed to a different code is rejected with a File code mismatch error.
            string renamed = Path.Combine(AppData, "FTE-OTHER-002-Part1.txt");
            File.Copy(SampleExam, renamed);
            Assert.Contains("File code mismatch", Assert.Throws<InvalidOperationException>(() => VB6Cipher.DecryptFile(renamed, "student", "exam2026")).Message);

            string empty = Path.Combine(AppData, "FTE-SAMPLE-001-Part3.txt");
            File.WriteAllText(empty, "");
            Assert.Equal("The file is empty.", Assert.Throws<InvalidOperationException>(() => VB6Cipher.DecryptFile(empty, "student", "exam2026")).Message);
        }

        [Fact]
        public void ParserReadsOptionsAnswersImagesExplanationsAndReferences()
        {
            // The title line before the first QUESTION is skipped and the trailing [A] after an
            // option's text is dropped. Answer letters are split on the comma and upper-cased, and
            // the $$ and @@ markers are trimmed.
            var questions = QuizParser.Parse(
                "Title line\r\n" +
                "QUESTION[**Pick two IMAGE[img/a.png]**]\r\nOPTION[A] One [A]\r\nOPTION[B] Two\r\nOPTION[C] Three\r\nANSWER[A, c]\r\n" +
                "EXPLANATION[$$ Because.$$]\r\nREFERENCE[@@ Book 1@@]\r\n" +
                "QUESTION[**Type it**]\r\nANSWER[Free text]\r\n");

            Assert.Equal(2, questions.Count);
            var multi = questions[0];
            Assert.Equal("img/a.png", multi.ImagePath);
            Assert.Equal(new[] { 'A', 'B', 'C' }, multi.Options.Keys.ToArray());
            Assert.Equal("One", multi.Options['A']);
            Assert.Equal(new[] { 'A', 'C' }, multi.CorrectAnswers);
            Assert.Equal("Because.", multi.Explanation);
            Assert.Equal("Book 1", multi.Reference);

            var text = questions[1];
            // A question with no OPTION lines becomes a free-text question, and its ANSWER is kept
            // as the expected text.
            Assert.Empty(text.Options);
            Assert.Equal("Free text", text.CorrectTextAnswer);
        }
    }
}
