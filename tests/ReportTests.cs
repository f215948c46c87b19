/*
 * Tests the Excel report by reading the saved workbook back with ClosedXML. Report points the save
 * dialog at a temporary file and runs the report command, which throws after saving. The tests
 * check sheet names, cell values, bold roots, fill colours taken from each tree's root, cell
 * comments and number formats.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using RealOptionsTool.Model;
using RealOptionsTool.Reporting;
using RealOptionsTool.ViewModel;
using Xunit;

namespace RealOptionsTool.Tests
{
    public class ReportTests
    {
        static XLWorkbook Report(MainWindowViewModel window, TypeOfReport type)
        {
            // There is one file per report type, so a later run of the same type overwrites it.
            string file = Path.Combine(Path.GetTempPath(), "RealOptionsTool-" + type + ".xlsx");
            window.AskSaveFile = filter => file;
            // Opening the saved workbook in the spreadsheet program works on Windows only.
            Assert.Throws<Win32Exception>(() => window.ReportCommands[type].Execute(null));
            return new XLWorkbook(file);
        }

        static XLColor ColorOf(RootNode root)
        {
            // Converts a root's colour into the form ClosedXML cells report, byte for byte, so the
            // two can be compared.
            return XLColor.FromArgb(root.ColorOfNodes.A, root.ColorOfNodes.R, root.ColorOfNodes.G, root.ColorOfNodes.B);
        }

        [Fact]
        public void ReportWritesEachTreeWithItsColoursAndOverlappingTreesOnNumberedSheets()
        {
            var window = Trees.WithOverlappingSubTrees();
            RootNode root = window.Project.Root;
            // The sub-tree root in the middle of period 2.
            var second = (RootNode)root.UpperSucc.LowerSucc;

            // With overlapping trees, each kind of value gets two numbered sheets, in the order
            // current price, inner value, option value and the two converted values.
            using (XLWorkbook book = Report(window, TypeOfReport.CompleteReport))
                Assert.Equal(new[] { "Current Price 1", "Current Price 2", "Inner Value 1", "Inner Value 2", "Real Option Value 1", "Real Option Value 2",
                    "IT Investment Inner Value 1", "IT Investment Inner Value 2", "IT Investment Option Value 1", "IT Investment Option Value 2" },
                    book.Worksheets.Select(sheet => sheet.Name));

            using (XLWorkbook book = Report(window, TypeOfReport.RealOptionValueOnly))
            {
                Assert.Equal(new[] { "Real Option Value 1", "Real Option Value 2" }, book.Worksheets.Select(sheet => sheet.Name));
                IXLWorksheet first = book.Worksheet(1);
                // The sub-trees reach four levels up, so the root stands in row 1 + 4 + 1.
                IXLCell rootCell = first.Cell("A6");
                Assert.Equal(root.RealOptionValue, rootCell.GetDouble(), 10);
                Assert.True(rootCell.Style.Font.Bold);
                Assert.Equal(ColorOf(root), rootCell.Style.Fill.BackgroundColor);
                Assert.Contains("Real Option Value", rootCell.Comment.Text);
                Assert.Contains(Math.Round(root.RealOptionValue, 2).ToString(), rootCell.Comment.Text);
                // The up successor sits one column right and one row higher.
                IXLCell upCell = first.Cell("B5");
                Assert.Equal(root.UpperSucc.RealOptionValue, upCell.GetDouble(), 10);
                Assert.False(upCell.Style.Font.Bold);
                Assert.Equal(ColorOf(root), upCell.Style.Fill.BackgroundColor);

                // The cell where the second tree overlaps the first is empty on sheet 1 and holds
                // that tree's value, in its colour, on sheet 2.
                Assert.True(first.Cell("E8").IsEmpty());
                IXLCell overlapping = book.Worksheet(2).Cell("E8");
                Assert.Equal(second.LowerSucc.LowerSucc.RealOptionValue, overlapping.GetDouble(), 10);
                Assert.Equal(ColorOf(second), overlapping.Style.Fill.BackgroundColor);
            }
        }

        [Theory]
        [InlineData(0, "### ### ### ##0", "S: 100")]
        [InlineData(2, "### ### ### ##0.00", "S: 100.00")]
        public void DecimalPlacesSetTheReportsNumberFormatAndRoundTheBoxes(int places, string format, string priceLine)
        {
            var window = Trees.New(S: 100, X: 100, T: 2, n: 2, r: 0.05, o2: 0.04);
            NodeViewModel rootBox = window.Nodes.Single(box => box.IsRoot);
            bool refreshed = false;
            rootBox.PropertyChanged += (sender, e) => refreshed = true;
            try
            {
                // Setting the places refreshes the boxes at once, and the next report uses the
                // matching format: zero places give no decimal part, two give .00.
                window.DecimalPlaces = places;

                Assert.True(refreshed);
                Assert.Equal(priceLine, rootBox.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.None)[0]);
                // A4 holds the root: one row above the tree, then two levels above the root.
                using (XLWorkbook book = Report(window, TypeOfReport.CurrentPriceOnly))
                    Assert.Equal(format, book.Worksheet(1).Cell("A4").Style.NumberFormat.Format);
            }
            finally
            {
                // DecimalPlaces is static, so it is reset for the other tests.
                window.DecimalPlaces = 2;
            }
        }
    }
}
