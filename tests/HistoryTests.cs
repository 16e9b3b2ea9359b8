using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Xunit;

namespace QuizTrialApplication.Tests
{
    public class HistoryTests : TestSupport
    {
        [Fact]
        public void TheHistoryListsSavedResultsNewestFirstAndTheGraphPlotsEachOne()
        {
            var saved = new List<TestResult>
            {
                new TestResult { Date = new DateTime(2026, 12, 2), TotalQuestions = 4, CorrectCount = 4, Score = 100, Passed = true },
                new TestResult { Date = new DateTime(2026, 12, 1), TotalQuestions = 4, CorrectCount = 1, Score = 25, TimedOut = true },
                new TestResult { Date = new DateTime(2026, 12, 3), TotalQuestions = 5, CorrectCount = 3, Score = 60 },
            };
            Directory.CreateDirectory(Path.Combine(AppData, "Fenralia-Test-Engine"));
            File.WriteAllText(Path.Combine(AppData, "Fenralia-Test-Engine", "history.json"), JsonSerializer.Serialize(saved));

            using (var form = new Form1())
            using (var dialog = form.CreateHistoryDialog())
            {
                var rows = dialog.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>()
                    .Select(i => string.Join(" ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
                Assert.Equal(new[]
                {
                    "2026-12-03 00:00:00 60% 3/5 FAIL No",
                    "2026-12-02 00:00:00 100% 4/4 PASS No",
                    "2026-12-01 00:00:00 25% 1/4 FAIL Yes",
                }, rows);

                using (var graph = new PerformanceGraphForm(form._history))
                {
                    var chart = graph.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<Chart>().Single();
                    Assert.Equal(new[] { "1/4", "4/4", "3/5" }, chart.Series.Single().Points.Select(p => p.Label).ToArray());
                    chart.Size = new Size(800, 500);
                    using (var image = new Bitmap(800, 500)) chart.DrawToBitmap(image, new Rectangle(0, 0, 800, 500));
                }
            }
        }
    }
}
