/*
 * Tests the path from charges entered in the converter dialog to the tree's converted values.
 * EnterCharges fills the dialog's rows from a fixed table, top level first, and either confirms or
 * leaves the dialog. The first test traces the resulting inner and option values through a
 * two-period tree by hand; the second checks the converter's level lookups and sums directly. The
 * residual-annuity switch is static and saved in settings, so the test turns it off again in a
 * finally block.
 */
using System;
using System.Linq;
using RealOptionsTool.Model;
using RealOptionsTool.Properties;
using RealOptionsTool.ViewModel;
using Xunit;

namespace RealOptionsTool.Tests
{
    public class ConverterTests
    {
        // Level:                      +2  +1   0  -1  -2
        static readonly double[] Cloud = { 30, 20, 10, 5, 2 };
        /// <summary>
        /// Rows come ordered from +2 down to -2, so index i of these arrays is level 2 - i.
        /// </summary>
        static readonly double[] Annuity = { 8, 25, 0, 0, 0 };

        static void EnterCharges(MainWindowViewModel window, bool confirm)
        {
            // Replaces the dialog with code that fills every row, so Rows.Count must not exceed
            // the five entries in each array.
            window.ShowConverter = converter =>
            {
                for (int i = 0; i < converter.Rows.Count; i++)
                {
                    converter.Rows[i].Cloud = Cloud[i];
                    converter.Rows[i].Annuity = Annuity[i];
                }
                if (confirm)
                    converter.Confirm();
            };
            window.ConverterCommand.Execute(window.Nodes.Single(box => box.Node == window.Project.Root));
        }

        [Fact]
        public void ChargesFromTheConverterGiveTheItInvestmentValues()
        {
            var window = Trees.New(S: 100, X: 100, T: 2, n: 2, r: 0.05, o2: 0.04);
            RootNode root = window.Project.Root;
            double p = root.Parameters.ProbabilityP, q = 1 - p, growth = 1.05;

            // Without Confirm the edits are dropped, and no converted option value appears
            // anywhere.
            EnterCharges(window, confirm: false);
            Assert.All(window.Nodes, box => Assert.Equal(0, box.Node.ConvertedOptionValue));

            EnterCharges(window, confirm: true);

            Node up = root.UpperSucc, down = root.LowerSucc;
            Assert.Equal(p * (25 - (20 - 10)), up.ConvertedInnerValue, 10);           // up to a new level: annuity less cloud savings
            Assert.Equal(p * q * (25 + 20 - 10), up.LowerSucc.ConvertedInnerValue, 10); // down below the level paid, plus the path d-u paying nothing
            Assert.Equal(q * (10 - 5), down.ConvertedInnerValue, 10);                 // below level 0: cloud savings
            // Each successor keeps the larger of exercising now and waiting one period, discounted
            // by growth 1.05; the root then rolls back both successors the same way.
            double upOption = Math.Max(up.ConvertedInnerValue, (p * up.UpperSucc.ConvertedInnerValue + q * up.LowerSucc.ConvertedInnerValue) / growth);
            double downOption = Math.Max(down.ConvertedInnerValue, (p * down.UpperSucc.ConvertedInnerValue + q * down.LowerSucc.ConvertedInnerValue) / growth);
            Assert.Equal((p * upOption + q * downOption) / growth, root.ConvertedOptionValue, 10);
            Assert.Contains("Cloud/Hw inner: " + up.ConvertedInnerValue.ToString("F2"), window.Nodes.Single(box => box.Node == up).Text);

            double withoutResidual = up.ConvertedInnerValue;
            window.ResidualAnnuits = true;
            try
            {
                Assert.True(Settings.Default.ResidualAnnuits);
                // The residual term adds the paid annuity of 25, weighted by p and discounted
                // continuously over T = 2 at r = 0.05.
                Assert.Equal(withoutResidual + p * 25 * Math.Exp(-0.05 * 2), up.ConvertedInnerValue, 10);
            }
            finally
            {
                window.ResidualAnnuits = false;
            }
        }

        [Fact]
        public void ConverterKeepsNegativeLevelsApartAndSumsAnnuitiesDownToLevelOne()
        {
            var window = Trees.New(S: 100, X: 100, T: 2, n: 2, r: 0.05, o2: 0.04);
            EnterCharges(window, confirm: true);
            PriceToChargesConverter converter = window.Project.Root.Converter;
            double u = window.Project.Root.Parameters.UpperMultipU;

            Assert.Equal(new[] { 2, 1, 0, -1, -2 }, new ConverterViewModel(converter).Rows.Select(row => row.Level));
            // A level below zero divides the starting price of 100 by u once per step.
            Assert.Equal(100 / u, converter[-1].Price, 10);
            Assert.Equal((5.0, 20.0), (converter[-1].Cloud, converter[1].Cloud));
            // Levels outside the range of 2 throw.
            Assert.Throws<IndexOutOfRangeException>(() => converter[3]);
            Assert.Throws<IndexOutOfRangeException>(() => converter[-3]);
            // Annuities are summed from level 1 up to the level asked for: 25 + 8 for level 2, and
            // nothing below level 1.
            Assert.Equal(25 + 8, converter.GetAnnuitySumForLevel(2));
            Assert.Equal(0, converter.GetAnnuitySumForLevel(-1));
            // Paid at level 2 and now at level 1 leaves only level 2's 8; now at level -1 it gives
            // both 25 and 8.
            Assert.Equal(8, converter.GetAnnuitySumFromPaidLevelToCurrent(2, 1));
            Assert.Equal(25 + 8, converter.GetAnnuitySumFromPaidLevelToCurrent(2, -1));
            // The savings at a level are the cloud one level above less this level's cloud: 10 - 5
            // at level -1 and 20 - 10 at level 0.
            Assert.Equal(10 - 5, converter.GetCloudSavingsForDecreasedLevel(-1));
            Assert.Equal(20 - 10, converter.GetCloudSavingsForDecreasedLevel(0));
        }
    }
}
