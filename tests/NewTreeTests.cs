/*
 * Tests tree building, the parameter validation rule and the roll-back of a put. The first test
 * recomputes a two-step call tree by hand and then checks the drawn boxes' count, places, colour,
 * text and visibility. The validation cases run the rule directly under the invariant culture.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using RealOptionsTool.Extensions;
using RealOptionsTool.Model;
using Xunit;

namespace RealOptionsTool.Tests
{
    public class NewTreeTests
    {
        [Fact]
        public void NewTreeDrawsEveryNodeAndRollsTheCallBack()
        {
            var window = Trees.New(S: 100, X: 100, T: 1, n: 2, r: 0.05, o2: 0.04);

            // Two steps over one year make each step half a year, so u is exp(0.2·√0.5), d is its
            // inverse and growth is 1.05 raised to 0.5.
            double u = Math.Exp(0.2 * Math.Sqrt(0.5)), d = 1 / u, growth = Math.Pow(1.05, 0.5);
            double p = (growth - d) / (u - d);
            // Only the top node, 100·u², ends above X = 100, and the middle node ends at exactly
            // 100, so cu weights just that one payoff and the root weights just cu.
            double cu = (p * (100 * u * u - 100)) / growth;
            double root = (p * cu) / growth;

            // Periods 0, 1 and 2 hold one, two and three nodes, which makes six boxes.
            Assert.Equal(6, window.Nodes.Count);
            var rootBox = window.Nodes.Single(node => node.Node == window.Project.Root);
            Assert.Equal(root, rootBox.Node.RealOptionValue, 10);
            Assert.True(rootBox.IsRoot);
            // The root sits in column 0 and, with two levels above it, in row 2.
            Assert.Equal((0, 2), (rootBox.Column, rootBox.Row));
            Assert.Equal(window.Project.Root.ColorOfNodes, rootBox.Color);
            var top = window.Nodes.Single(node => node.Column == 2 && node.Row == 0);
            Assert.Equal(100 * u * u, top.Node.PriceValue, 10);
            Assert.Equal(window.Project.Root.ColorOfNodes, top.Color);
            Assert.StartsWith("S: " + (100 * u * u).ToString("F2"), top.Text);
            Assert.All(window.Nodes, node => Assert.True(node.Visible));
        }

        [Theory]
        [InlineData(typeof(double), false, "", "Field cannot be empty.")]
        [InlineData(typeof(double), false, "abc", "Please insert valid positive decimal number.")]
        [InlineData(typeof(double), false, "0", "Please insert valid positive decimal number.")]
        [InlineData(typeof(double), true, "0", null)]
        [InlineData(typeof(double), true, "-1", "Please insert valid positive decimal number.")]
        [InlineData(typeof(double), false, "0.5", null)]
        [InlineData(typeof(int), false, "0.5", "Please insert valid positive integer number.")]
        [InlineData(typeof(int), false, "0", "Please insert valid positive integer number.")]
        [InlineData(typeof(int), true, "0", null)]
        [InlineData(typeof(int), false, "-3", "Please insert valid positive integer number.")]
        [InlineData(typeof(int), false, "3", null)]
        [InlineData(typeof(string), false, "3", "Type of field is missing.")]
        public void ValidationRuleAcceptsOnlyPositiveNumbersOfItsType(Type type, bool canBeZero, string text, string error)
        {
            // Zero passes only with CanBeZero, negatives never pass, and a type other than double
            // or int is rejected outright.
            var rule = new PositiveNumberValidationRule { ValidationType = type, CanBeZero = canBeZero };

            ValidationResult result = rule.Validate(text, CultureInfo.InvariantCulture);

            Assert.Equal(error == null, result.IsValid);
            Assert.Equal(error, result.ErrorContent);
        }

        [Fact]
        public void PutRollBackKeepsEarlyExerciseWhereItIsWorthMore()
        {
            // A put with X = 110 above S = 100. At the down node, exercising now beats waiting, so
            // the option value there equals the inner value.
            var window = Trees.New(S: 100, X: 110, T: 2, n: 2, r: 0.1, o2: 0.01, OptionTypes.Put);
            var parameters = window.Project.Root.Parameters;
            double p = parameters.ProbabilityP, growth = 1.1;
            Node down = window.Project.Root.LowerSucc;

            double waited = (p * down.UpperSucc.InnerValue + (1 - p) * down.LowerSucc.InnerValue) / growth;
            Assert.True(down.InnerValue > waited);
            Assert.Equal(down.InnerValue, down.RealOptionValue, 10);
            double rootWaited = (p * window.Project.Root.UpperSucc.RealOptionValue + (1 - p) * down.RealOptionValue) / growth;
            // The root's 10 is its inner value, 110 - 100, which it keeps when waiting is worth
            // less.
            Assert.Equal(Math.Max(10, rootWaited), window.Project.Root.RealOptionValue, 10);
        }
    }
}
