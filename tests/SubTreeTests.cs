/*
 * Tests sub-trees started from nodes of a drawn tree. NewSubTree answers the parameters dialog
 * with a chosen X and finds the new root as the root box carrying that X, so each call within a
 * test needs a distinct X. The tests cover a sub-tree replacing what followed its start node,
 * expanding a tree collapsing the others of its period, a new colour repainting one tree's boxes
 * only, and a parent rolling back from sub-tree roots.
 */
using System.Collections.Generic;
using System.Linq;
using RealOptionsTool.Model;
using RealOptionsTool.ViewModel;
using Xunit;

namespace RealOptionsTool.Tests
{
    public class SubTreeTests
    {
        static RootNode NewSubTree(MainWindowViewModel window, Node node, double X)
        {
            // Changes only X; every other parameter keeps the value the dialog was seeded with.
            window.AskParameters = parameters => { parameters.InvestmentPriceX = X; return true; };
            window.NewSubTreeCommand.Execute(window.Nodes.Single(box => box.Node == node));
            return (RootNode)window.Nodes.Single(box => box.Node.Parameters.InvestmentPriceX == X && box.IsRoot).Node;
        }

        [Fact]
        public void SubTreeReplacesTheBranchesOfItsPeriod()
        {
            var window = Trees.New(S: 100, X: 100, T: 3, n: 3, r: 0.05, o2: 0.04);
            // The middle node of period 2, at level 0.
            Node middle = window.Project.Root.UpperSucc.LowerSucc;
            var oldLastPeriod = window.Nodes.Where(box => box.Column == 3).Select(box => box.Node).ToList();

            RootNode subRoot = NewSubTree(window, middle, X: 90);

            // The sub-tree root takes its start node's place among the six boxes of periods 0 to
            // 2, and its three further periods add 2 + 3 + 4 = 9.
            Assert.Equal(6 + 9, window.Nodes.Count);
            // The whole old last period is gone, including nodes the sub-tree did not start from.
            Assert.DoesNotContain(window.Nodes, box => oldLastPeriod.Contains(box.Node));
            Assert.DoesNotContain(window.Nodes, box => box.Node == middle);
            var subBox = window.Nodes.Single(box => box.Node == subRoot);
            Assert.Equal((2, 3), (subBox.Column, subBox.Row)); // level 0, under the sub-tree's three levels up
            Assert.Equal(middle.PriceValue, subRoot.PriceValue);
            Assert.Equal(middle.PriceValue - 90, subRoot.InnerValue, 10);
            Assert.True(subRoot.RealOptionValue >= subRoot.InnerValue);
            // Every box after period 2 now belongs to the sub-tree and takes its colour.
            Assert.All(window.Nodes.Where(box => box.Column > 2), box => Assert.Equal(subRoot, box.Node.MyRoot));
            Assert.All(window.Nodes.Where(box => box.Column > 2), box => Assert.Equal(subRoot.ColorOfNodes, box.Color));
            Assert.All(window.Nodes, box => Assert.True(box.Visible));
        }

        [Fact]
        public void CollapseHidesATreeAndExpandCollapsesTheOthersOfItsPeriod()
        {
            var window = Trees.New(S: 100, X: 100, T: 3, n: 3, r: 0.05, o2: 0.04);
            RootNode first = NewSubTree(window, window.Project.Root.UpperSucc.LowerSucc, X: 90);
            RootNode second = NewSubTree(window, window.Project.Root.UpperSucc.UpperSucc, X: 80);
            IEnumerable<NodeViewModel> Tree(RootNode root) => window.Nodes.Where(box => box.Node.MyRoot == root && box.Node != root);
            NodeViewModel Box(RootNode root) => window.Nodes.Single(box => box.Node == root);

            // Making the second sub-tree in the same period left the first one collapsed, so only
            // Expand is offered for it.
            Assert.True(first.Collapsed);
            Assert.All(Tree(first), box => Assert.False(box.Visible));
            Assert.All(Tree(second), box => Assert.True(box.Visible));
            Assert.False(window.CollapseCommand.CanExecute(Box(first)));

            // Expanding the first tree collapses the second, yet the second tree's root box stays
            // visible.
            window.ExpandCommand.Execute(Box(first));

            Assert.All(Tree(first), box => Assert.True(box.Visible));
            Assert.All(Tree(second), box => Assert.False(box.Visible));
            Assert.True(Box(second).Visible);

            // Collapse hides the tree's boxes but keeps its root box showing.
            window.CollapseCommand.Execute(Box(first));

            Assert.All(Tree(first), box => Assert.False(box.Visible));
            Assert.True(Box(first).Visible);
        }

        [Fact]
        public void NewColourRepaintsOnlyTheBoxesOfThatTree()
        {
            var window = Trees.New(S: 100, X: 100, T: 3, n: 3, r: 0.05, o2: 0.04);
            RootNode subRoot = NewSubTree(window, window.Project.Root.UpperSucc.LowerSucc, X: 90);
            var repainted = new HashSet<NodeViewModel>();
            // Records every box that raises PropertyChanged.
            window.Nodes.ForEach(box => box.PropertyChanged += (sender, e) => repainted.Add(box));
            var mainColor = window.Project.Root.ColorOfNodes;

            window.NewColorCommand.Execute(window.Nodes.Single(box => box.Node == subRoot));

            // Only the sub-tree's boxes, its root included, were told to refresh; the main tree's
            // boxes keep the old colour.
            Assert.True(repainted.SetEquals(window.Nodes.Where(box => box.Node == subRoot || box.Node.MyRoot == subRoot)));
            Assert.All(repainted, box => Assert.Equal(subRoot.ColorOfNodes, box.Color));
            Assert.All(window.Nodes.Except(repainted), box => Assert.Equal(mainColor, box.Color));
        }

        [Fact]
        public void ParentRollsBackFromSubTreeRootsOnTopOfAPeriod()
        {
            var window = Trees.New(S: 100, X: 100, T: 2, n: 2, r: 0.05, o2: 0.04);
            Node up = window.Project.Root.UpperSucc;
            // Sub-trees at the top and the middle of period 2 replace both successors of the up
            // node.
            RootNode top = NewSubTree(window, up.UpperSucc, X: 90);
            RootNode middle = NewSubTree(window, up.LowerSucc, X: 80);
            double p = up.Parameters.ProbabilityP;

            Assert.Equal((up.UpperSucc, up.LowerSucc), ((Node)top, (Node)middle));
            // The up node keeps the larger of its inner value and waiting, where waiting weights
            // the sub-tree roots' option values and discounts by 1.05.
            Assert.Equal(System.Math.Max(up.InnerValue, (p * top.RealOptionValue + (1 - p) * middle.RealOptionValue) / 1.05), up.RealOptionValue, 10);
        }
    }
}
