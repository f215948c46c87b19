/*
 * Holds the main lattice and any sub-trees grown from its nodes, and runs the valuation passes
 * over them. BuildTree and CreateNewTreeFromNode create a RootNode, grow its lattice, set up its
 * converter and re-measure the whole tree from Root, remembering the newest root as LastRoot.
 * CalculateConvertedPriceAndOptionsValues walks forward from LastRoot period by period, carrying
 * per-node path counts in RealOptionMemory to accumulate converted inner values. It then rolls
 * option values back from LastRoot up its chain of roots to Root. The static helpers spread
 * collapse state through the roots found in a period.
 */
using RealOptionsTool.Extensions;
using RealOptionsTool.Properties;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RealOptionsTool.Model
{
    [DataContract]
    internal class RealOptionProject
    {
        [DataMember]
        public RootNode Root { get; protected set; }
        [DataMember]
        public TreeProportions Proportions { get; private set; }
        [DataMember]
        private RootNode LastRoot { get; set; }
        [DataMember]
        static public bool CalculateResidualAnnuits { get; set; }

        public RealOptionProject()
        {
            // Gives Proportions a value before any tree exists.
            Proportions = new TreeProportions();
        }

        static RealOptionProject()
        {
            try
            {
                // Any failure reading the setting leaves residual annuities off.
                CalculateResidualAnnuits = Settings.Default.ResidualAnnuits;
            }
            catch
            {
                CalculateResidualAnnuits = false;
            }
        }

        public RootNode BuildTree(RealOptionParameters rop)
        {
            // Parameters are recomputed before any node is created from them.
            rop.RecountValues();
            Root = new RootNode(rop.StartPriceS, rop, null);
            Root.GenerateNewTree();
            // InitConverter walks the top edge of the finished lattice, so it must follow
            // GenerateNewTree.
            Root.InitConverter();
            Proportions = Root.CountProportions();
            LastRoot = Root;
            return Root;
        }

        public RootNode CreateNewTreeFromNode(Node selectedNode, RealOptionParameters rop)
        {
            rop.RecountValues();
            // The new root takes over the selected node's place in the lattice and uses the
            // selected node's root as its MyRoot, so sub-tree roots form a chain ending at the
            // main root.
            RootNode newRoot = new RootNode(selectedNode.PriceValue, rop, selectedNode.MyRoot, selectedNode);
            // A node without successors, or one that is already a root, leads to collapsing the
            // other sub-trees in its period. Otherwise the other non-root nodes of that period
            // lose their successors before the new sub-tree is grown.
            if(selectedNode.UpperSucc == null || Utility.IsNodeRoot(selectedNode))
            {
                CollapsePeriod(selectedNode);
            }
            else
            {
                RemoveReferencesToNextPeriods(selectedNode);
            }
            newRoot.GenerateNewSubTree();
            newRoot.Collapsed = false;
            newRoot.InitConverter();
            // Measured from the main Root so the extent includes every sub-tree.
            Proportions = Root.CountProportions();
            LastRoot = newRoot;
            return newRoot;
        }

        public void CalculateConvertedPriceAndOptionsValues()
        {
            LastRoot.ConvertedInnerValue = 0;
            LastRoot.Memory = new RealOptionMemory();
            LastRoot.Memory.AddPath(0, 1); //Starting root has one path leading to it

            int level = 0;
            int period = 0;
            Node current = null;
            Node upperMost = LastRoot;
            // The outer loop steps along the top edge, one period per pass. The top node of period
            // k sits at level k, and each step down the column lowers the level by two, so period
            // 2 has levels 2, 0 and -2.
            while(upperMost != null) //Iter Upper Most
            {
                current = upperMost;
                level = period;
                if (Utility.IsNodeRoot(current) && !(current == LastRoot)) //There is no need to compute for roots of subtrees before the start one
                    upperMost = null;
                else
                    upperMost = current.UpperSucc;
                while (current != null) //Iter Under
                {
                    // A node without both successors ends the column, which also leaves current
                    // there for the cleanup loop below.
                    if (current.UpperSucc == null || current.LowerSucc == null)
                        break;
                    if(Utility.IsNodeRoot(current) && !(current == LastRoot)) //There is no need to compute for roots of subtrees before the start one
                    {
                        current = current.NodeUnder; //Add has to be accounted this way to prevent loss of references to nodes under subtree root
                        level -= 2; //Remember that when we jump to node under the level is decremented by 2 also when we iter
                        continue;
                    }
                    // Every successor is shared by two parents, so only the first parent to reach
                    // it gives it fresh memory and zeroes its sums; the second parent adds into
                    // them.
                    if(current.UpperSucc.Memory == null)
                    {
                        current.UpperSucc.Memory = new RealOptionMemory();
                        current.UpperSucc.ResetConvertedValues();
                    }
                    if(current.LowerSucc.Memory == null)
                    {
                        current.LowerSucc.Memory = new RealOptionMemory();
                        current.LowerSucc.ResetConvertedValues();
                    }
                    double probU = PriceToChargesConverter.GetProbabilityForLevelAndPeriod(level + 1, period + 1, current.Parameters.ProbabilityP);
                    double probD = PriceToChargesConverter.GetProbabilityForLevelAndPeriod(level - 1, period + 1, current.Parameters.ProbabilityP);
                    // Each entry maps a number of levels paid to how many paths reach this node
                    // with that count. Every path is offered to both successors, weighted by that
                    // step's probability.
                    foreach (KeyValuePair<int, int> item in current.Memory.Paths)
                    {
                        CountConvertedPriceForUpperNodeAndPath(current.UpperSucc, item.Key, item.Value, level + 1, period + 1, probU);
                        CountConvertedPriceForLowerNodeAndPath(current.LowerSucc, item.Key, item.Value, level - 1, period + 1, probD);
                    }
                    // Starts each successor's converted option value from its converted inner
                    // value; the later rollback may raise it.
                    current.UpperSucc.ConvertedOptionValue = current.UpperSucc.ConvertedInnerValue;
                    current.LowerSucc.ConvertedOptionValue = current.LowerSucc.ConvertedInnerValue;
                    current.Memory = null; //Key values already were transfered to node below, so we can delete this one
                    current = current.NodeUnder;
                    level -= 2; //Remember that when we jump to node under the level is decremented by 2 also when we iter
                }
                period++;
            }
            for (; current != null; current = current.NodeUnder)
            {
                current.Memory = null; //Release node below first root
            }
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // The rollback reads the converted values set by the forward pass, so it must come
            // last.
            CountOptionsValues();
        }

        private void CountOptionsValues()
        {
            // When LastRoot is a sub-tree root, each root up the chain is rolled back from the
            // innermost outward. The loop stops on the main root, whose MyRoot is itself, so Root
            // is rolled back once after the loop.
            RootNode root = LastRoot;
            if(root == root.MyRoot)
            {
                root.CalculateOptionsValues();
            }
            else
            {
                while(root != root.MyRoot)
                {
                    root.CalculateOptionsValues();
                    root = root.MyRoot;
                }
                Root.CalculateOptionsValues();
            }
        }

        private void CountConvertedPriceForUpperNodeAndPath(Node node, int levelsPaid, int numberOfPaths, int level, int period, double prob)
        {
            PriceToChargesConverter Converter = node.MyRoot.Converter;
            // Distance of this level's Cloud value from level 0, used as a saving whichever way
            // the level moved.
            double cloudSavings = Math.Abs(Converter[level].Cloud - Converter[0].Cloud);
            // A path that has paid for fewer levels than the successor's level pays for the new
            // level and is recorded one level higher: key 1 reaching level 2 moves to key 2.
            // Otherwise the key is kept.
            if(levelsPaid < level) //Increased growth, having to pay annuits
            {
                if(CalculateResidualAnnuits)
                    node.ConvertedInnerValue += numberOfPaths * prob * Math.Max(Converter.GetAnnuitySumForLevel(level) - cloudSavings + Converter.GetDiscountedSumOfResidualAnnuits(node.Parameters, level, period), 0);
                else
                    node.ConvertedInnerValue += numberOfPaths * prob * Math.Max(Converter.GetAnnuitySumForLevel(level) - cloudSavings, 0);
                node.Memory.AddPath(levelsPaid + 1, numberOfPaths); //Keep your money, bank!
            }
            else if(levelsPaid >= level) //Decreased growth, doesn't have to pay the full annuits
            {
                // Below level 0 the saving is added to the annuity sum instead of subtracted, and
                // the result is not floored at zero.
                if (level < 0) //No annuits to pay but gets the savings
                    node.ConvertedInnerValue += numberOfPaths * prob * (Converter.GetAnnuitySumForLevel(levelsPaid) + cloudSavings);
                else
                    node.ConvertedInnerValue += numberOfPaths * prob * Math.Max(Converter.GetAnnuitySumForLevel(levelsPaid) - cloudSavings, 0);
                node.Memory.AddPath(levelsPaid, numberOfPaths); //Keep your money, bank!
            }
        }

        private void CountConvertedPriceForLowerNodeAndPath(Node node, int levelsPaid, int numberOfPaths, int level, int period, double prob)
        {
            PriceToChargesConverter Converter = node.MyRoot.Converter;
            double cloudSavings = Math.Abs(Converter[level].Cloud - Converter[0].Cloud);
            // Stepping down below the level already paid keeps the key and adds the annuity
            // difference plus the cloud saving for the lower level. A path whose key is below the
            // level adds nothing and is not carried.
            if(levelsPaid > level) //Decreased growth, to have to pay less annuits, get some money from bank
            {
                node.ConvertedInnerValue += numberOfPaths * prob * (Converter.GetAnnuitySumFromPaidLevelToCurrent(levelsPaid, level) + Converter.GetCloudSavingsForDecreasedLevel(level));
                node.Memory.AddPath(levelsPaid, numberOfPaths);
            }
            else if(levelsPaid == level) //Same growth, have to pay same annuits
            {
                node.ConvertedInnerValue += numberOfPaths * prob * Math.Max(Converter.GetAnnuitySumForLevel(levelsPaid) - cloudSavings, 0);
                node.Memory.AddPath(levelsPaid, numberOfPaths); //Memento...
            }
        }

        /// <summary>
        /// Walks the whole column above and below the given node, marking every sub-tree root found
        /// as collapsed and refreshing the collapse state of the roots reachable from it. The given
        /// node itself is skipped.
        /// </summary>
        static public void CollapsePeriod(Node nodeFromPeriod)
        {
            Node current = nodeFromPeriod;
            while (current.NodeAbove != null)
            {
                current = current.NodeAbove;
                if (Utility.IsNodeRoot(current))
                {
                    RootNode currentRoot = current as RootNode;
                    currentRoot.Collapsed = true;
                    NotifyToCollapseSuccessors(currentRoot, currentRoot.UpperSucc, true);

                }
            }
            current = nodeFromPeriod;
            while (current.NodeUnder != null)
            {
                current = current.NodeUnder;
                if (Utility.IsNodeRoot(current))
                {
                    RootNode currentRoot = current as RootNode;
                    currentRoot.Collapsed = true;
                    NotifyToCollapseSuccessors(currentRoot, currentRoot.UpperSucc, true);
                }
            }
        }

        static public void NotifyToCollapseSuccessors(RootNode originalRoot, Node node, bool canGoUp = true)
        {
            // Each root met reports whether it or any enclosing root is collapsed; meeting
            // originalRoot again stops the walk.
            if (Utility.IsNodeRoot(node))
            {
                RootNode nextRoot = node as RootNode;
                if (nextRoot == originalRoot)
                {
                    nextRoot.NotifyAboutCollapseState(nextRoot.Collapsed);
                    return;
                }
                else
                {
                    nextRoot.NotifyAboutCollapseState(GetRootsRootCollapseStates(nextRoot));
                }
            }
            // Uses the same step rules as Node.CountProportionsOfTree: go up while allowed, else
            // down the column, else back to UpperPred without going up again.
            if (canGoUp && node.UpperSucc != null)
                NotifyToCollapseSuccessors(originalRoot, node.UpperSucc);
            else if (node.NodeUnder != null)
                NotifyToCollapseSuccessors(originalRoot, node.NodeUnder);
            else if (node.UpperPred != null)
                NotifyToCollapseSuccessors(originalRoot, node.UpperPred, false);
        }

        /// <summary>
        /// Climbs the MyRoot chain. For sub-root A inside collapsed B inside main root M, it
        /// returns true at B; M refers to itself and ends the climb with false.
        /// </summary>
        private static bool GetRootsRootCollapseStates(RootNode root)
        {
            RootNode nextRoot = root.MyRoot;
            if (root.Collapsed) //One of tree roots is collapsed, return signal to collapse
                return true;
            else if (nextRoot == root) //Reached main root and didn't find collapsed state
                return false;
            else //Recursively find if any of roots above us are collapsed
                return GetRootsRootCollapseStates(nextRoot);
        }

        private void RemoveReferencesToNextPeriods(Node selectedNode)
        {
            Node current = selectedNode;
            while (current.NodeAbove != null)
            {
                current = current.NodeAbove;
                // Roots are skipped, so sub-trees already attached in this period keep their
                // successors; the selected node itself is not touched here.
                if (Utility.IsNodeRoot(current))
                    continue;
                current.ForgetYourSuccessors();
            }
            current = selectedNode;
            while (current.NodeUnder != null)
            {
                current = current.NodeUnder;
                if (Utility.IsNodeRoot(current))
                    continue;
                current.ForgetYourSuccessors();
            }
        }
    }

    [DataContract]
    public class TreeProportions
    {
        [DataMember]
        public int Width { get; set; }
        [DataMember]
        public int HeightUp { get; set; }
        [DataMember]
        public int HeightDown { get; set; }

        public int Height
        {
            get
            {
                // Counts rows of levels including level 0, so HeightUp 3 and HeightDown 2 give 6.
                return HeightUp + HeightDown + 1;
            }
        }

        public TreeProportions()
        {
        }

        /// <summary>
        /// Note the argument order: height below comes before height above.
        /// </summary>
        public TreeProportions(int width, int heightDown, int heightUp)
        {
            this.Width = width;
            this.HeightDown = heightDown;
            this.HeightUp = heightUp;
        }
    }
}
