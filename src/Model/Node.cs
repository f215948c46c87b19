/*
 * Models one node of a recombining binomial price lattice and rolls option values back through it.
 * Each node links to two successors in the next period, to its predecessors, and to its vertical
 * neighbours in the same period. GenerateYourSuccessors builds the lattice recursively, sharing
 * successors between neighbours. CalculateOptionsValues first recurses along the top edge to the
 * last period; then each period's top node walks its column and writes discounted values into the
 * previous period, so later periods are finished before earlier ones.
 */
using RealOptionsTool.Extensions;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace RealOptionsTool.Model
{
    [DataContract]
    [KnownType(typeof(RootNode))]
    internal class Node
    {
        [DataMember]
        public RealOptionParameters Parameters { get; set; }
        [DataMember]
        public double PriceValue { get; protected set; }
        public double InnerValue
        {
            get
            {
                // Exercise value: for a call with InvestmentPriceX 100 and PriceValue 120 it is
                // 20, while the same node as a put gives 0.
                return Parameters.OptionType == OptionTypes.Call ?
                    Math.Max(PriceValue - Parameters.InvestmentPriceX, 0) :
                    Math.Max(Parameters.InvestmentPriceX - PriceValue, 0);
            }
        }
        [DataMember]
        public double RealOptionValue { get; protected set; }
        [DataMember]
        public double ConvertedInnerValue {get; set;}
        [DataMember]
        public double ConvertedOptionValue { get; set; }
        [DataMember]
        public Node UpperSucc { get; set; }
        [DataMember]
        public Node LowerSucc { get; set; }
        [DataMember]
        public Node UpperPred { get; set; }
        [DataMember]
        public Node LowerPred { get; set; }
        [DataMember]
        public Node NodeAbove { get; set; }
        [DataMember]
        public Node NodeUnder { get; set; }
        [DataMember]
        public RootNode MyRoot { get; set; }
        
        /// <summary>
        /// Not a data member, so it is not serialized; it holds path counts only during the
        /// conversion pass.
        /// </summary>
        public RealOptionMemory Memory { get; set; }

        public Node(double value, RealOptionParameters rop, RootNode root)
        {
            PriceValue = value;
            Parameters = rop;
            // Nodes of the last period keep this exercise value, and rollback overwrites it for
            // earlier periods.
            RealOptionValue = InnerValue;
            UpperSucc = null;
            LowerSucc = null;
            NodeAbove = null;
            NodeUnder = null;
            // Without a root the node becomes its own root, which yields null unless the object is
            // a RootNode.
            if (root == null)
                MyRoot = this as RootNode;
            else
                MyRoot = root;
        }

        public void GenerateYourSuccessors(int currPeriod)
        {
            if (currPeriod == Parameters.NumberOfPeriodsN)
                return;

            // The up-move from this node is the same node as the down-move from the node above, so
            // it is reused. This keeps one node per level per period instead of doubling the count
            // each period.
            if (NodeAbove != null && NodeAbove.LowerSucc != null)
            {
                UpperSucc = NodeAbove.LowerSucc;
                UpperSucc.LowerPred = this;
            }
            else
            {
                UpperSucc = new Node(PriceValue * Parameters.UpperMultipU, Parameters, MyRoot);
                UpperSucc.LowerPred = this;
            }

            if (NodeUnder != null && NodeUnder.UpperSucc != null)
            {
                LowerSucc = NodeUnder.UpperSucc;
                LowerSucc.UpperPred = this;
            }
            else
            {
                LowerSucc = new Node(PriceValue * Parameters.LowerMultipD, Parameters, MyRoot);
                LowerSucc.UpperPred = this;
            }

            UpperSucc.NodeUnder = LowerSucc;
            LowerSucc.NodeAbove = UpperSucc;

            // Successors already expanded through a neighbour are not regenerated.
            if (UpperSucc.UpperSucc == null || UpperSucc.LowerSucc == null)
                UpperSucc.GenerateYourSuccessors(currPeriod + 1);
            if (LowerSucc.UpperSucc == null || LowerSucc.LowerSucc == null)
                LowerSucc.GenerateYourSuccessors(currPeriod + 1);
        }

        public void CalculateOptionsValues() 
        {
            if (UpperSucc != null && !Utility.IsNodeRoot(UpperSucc))
            {
                UpperSucc.CalculateOptionsValues();
                if (NodeAbove == null)
                {
                    CalculateOptionValuesForPeriod();
                }
            }
            else if (NodeAbove == null)
            {
                // A sub-tree root on top of the next period still rolls that period back.
                UpperSucc?.CalculateOptionValuesForPeriod();
                CalculateOptionValuesForPeriod();
            }
            return;
        }

        private void CalculateOptionValuesForPeriod()
        {
            if (NodeUnder == null)
                return;
            // Risk-neutral expectation of this node (the up state) and the node under it (the down
            // state), discounted over one step. For example, p 0.5, values 20 and 0, rate 0.05 and
            // one year per step give 10 / 1.05 ≈ 9.52. The predecessor then keeps the larger of
            // this and its own exercise value.
            double calculatedRealValue = (Parameters.ProbabilityP * RealOptionValue + (1 - Parameters.ProbabilityP) * NodeUnder.RealOptionValue) / Math.Pow(1 + Parameters.RiskFreeRateR, Parameters.LifetimeT / Parameters.NumberOfPeriodsN);
            double calculatedConvValue = (Parameters.ProbabilityP * ConvertedOptionValue + (1 - Parameters.ProbabilityP) * NodeUnder.ConvertedOptionValue) / Math.Pow(1 + Parameters.RiskFreeRateR, Parameters.LifetimeT / Parameters.NumberOfPeriodsN);
            LowerPred.RealOptionValue = Math.Max(LowerPred.InnerValue, calculatedRealValue);
            LowerPred.ConvertedOptionValue = Math.Max(LowerPred.ConvertedInnerValue, calculatedConvValue);
            // Continues down the column; the bottom node has no NodeUnder and ends the walk.
            NodeUnder.CalculateOptionValuesForPeriod();
        }

        /// <summary>
        /// Walks the lattice one step at a time. Moving up to UpperSucc adds one to width and
        /// height, moving down to NodeUnder subtracts two from height, and moving back to UpperPred
        /// subtracts one from width and adds one to height. max keeps the largest width and the
        /// farthest levels above and below the start.
        /// </summary>
        protected void CountProportionsOfTree(int currWidth, int currHeight, TreeProportions max, bool canGoUp)
        {
            if (currWidth > max.Width)
                max.Width = currWidth;
            if (currHeight < 0 && Math.Abs(currHeight) > max.HeightDown)
                max.HeightDown = Math.Abs(currHeight);
            else if (currHeight > 0 && currHeight > max.HeightUp)
                max.HeightUp = currHeight;

            if (canGoUp && UpperSucc != null)
                UpperSucc.CountProportionsOfTree(currWidth + 1, currHeight + 1, max, true);
            else if (NodeUnder != null)
                NodeUnder.CountProportionsOfTree(currWidth, currHeight - 2, max, true);
            else if (UpperPred != null)
                UpperPred.CountProportionsOfTree(currWidth - 1, currHeight + 1, max, false);
        }

        public void ForgetYourSuccessors()
        {
            if(UpperSucc != null)
                UpperSucc.LowerPred = null;
            if(LowerSucc != null)
                LowerSucc.UpperPred = null;
            UpperSucc = null;
            LowerSucc = null;
        }
        public void ResetConvertedValues()
        {
            ConvertedInnerValue = 0;
            ConvertedOptionValue = 0;
        }

        /// <summary>
        /// Builds an open-instance getter for a public double property of Node by name, e.g.
        /// "PriceValue"; an unknown name or a non-double property makes creation fail.
        /// </summary>
        public static Func<Node, double> GetDoublePropetyGetterDelegate(String propertyName)
        {
            PropertyInfo propertyInfo = typeof(Node).GetProperty(propertyName);
            return (Func<Node, double>)Delegate.CreateDelegate(typeof(Func<Node, double>), null, propertyInfo.GetGetMethod());
        }
    }
}
