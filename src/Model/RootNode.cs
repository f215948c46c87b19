/*
 * A lattice node that starts a tree or a sub-tree and owns its per-tree state: the charges
 * converter, a random light colour for drawing its nodes, and a collapsed flag. One constructor
 * creates a fresh root, and the other splices the root into an existing node's place. The tree is
 * then grown with GenerateNewTree or GenerateNewSubTree, and only after that can InitConverter and
 * CountProportions measure it.
 */
using RealOptionsTool.Extensions;
using System;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace RealOptionsTool.Model
{
    [DataContract]
    internal class RootNode : Node
    {
        /// <summary>
        /// One generator is shared by all roots.
        /// </summary>
        static Random _random = new Random();
        private bool _Collapsed;

        public event EventHandler ColorRegenerated;
        public event EventHandler TreeCollapsed;
        [DataMember]
        public PriceToChargesConverter Converter { get; set; }
        [DataMember]
        public bool Collapsed
        {
            get { return _Collapsed; }
            // Raises TreeCollapsed on every assignment, even when the value is unchanged.
            set
            {
                _Collapsed = value;
                NotifyAboutCollapseState(value);
            }
        }
        public void NotifyAboutCollapseState(bool value)
        {
            TreeCollapsed?.Invoke(this, new CollapsingEventArgs(value));
        }
        [DataMember]
        public Color ColorOfNodes { get; private set; }

        public RootNode(double value, RealOptionParameters rop, RootNode root) : base(value, rop, root)
        {
            Collapsed = false;
            GenerateColorToRender();
            if (root == null)
                this.MyRoot = this;
            Converter = null;
        }

        public RootNode(double value, RealOptionParameters rop, RootNode root, Node originalNode) : base(value, rop, root)
        {
            // Each link of the original node is copied, and the node on the other side is pointed
            // back at this root, so the original node drops out of the lattice.
            NodeAbove = originalNode.NodeAbove;
            if(NodeAbove != null) NodeAbove.NodeUnder = this;
            NodeUnder = originalNode.NodeUnder;
            if(NodeUnder != null) NodeUnder.NodeAbove = this;
            UpperPred = originalNode.UpperPred;
            if(UpperPred != null) UpperPred.LowerSucc = this;
            LowerPred = originalNode.LowerPred;
            if(LowerPred != null) LowerPred.UpperSucc = this;
            Collapsed = false;
            GenerateColorToRender();
            Converter = null;
        }

        public void InitConverter()
        {
            int PeriodsPath = 0;
            Node topNode = GetTopNodeFromLastPeriodAndFillPathLen(ref PeriodsPath);
            // One converter slot for each reachable level from -n to n, so a top edge of 3 steps
            // gives 7 slots.
            Converter = new PriceToChargesConverter(2 * PeriodsPath + 1, topNode);
        }

        public void GenerateColorToRender()
        {
            Color appropriateColor = new Color();
            appropriateColor.A = 255;
            // Next(128) yields 0 to 127, so each channel ends between 127 and 254, keeping the
            // colours light.
            appropriateColor.R = (byte)(_random.Next(128) + 127);
            appropriateColor.B = (byte)(_random.Next(128) + 127);
            appropriateColor.G = (byte)(_random.Next(128) + 127);
            ColorOfNodes = appropriateColor;
            ColorRegenerated?.Invoke(this, new EventArgs());
        }

        public void GenerateNewTree()
        {
            GenerateYourSuccessors(0);
        }

        public void GenerateNewSubTree()
        {
            // The first successors are created new and have no outside neighbours, so the sub-tree
            // does not share nodes with the enclosing tree; growth then continues from period 1.
            UpperSucc = new Node(PriceValue * Parameters.UpperMultipU, Parameters, this);
            UpperSucc.LowerPred = this;
            LowerSucc = new Node(PriceValue * Parameters.LowerMultipD, Parameters, this);
            LowerSucc.UpperPred = this;
            UpperSucc.NodeUnder = LowerSucc;
            LowerSucc.NodeAbove = UpperSucc;
            UpperSucc.GenerateYourSuccessors(1);
            LowerSucc.GenerateYourSuccessors(1);
        }

        public TreeProportions CountProportions()
        {
            TreeProportions proportions = new TreeProportions();
            int currWidth = 1; //START VALUE - the farthest to right
            proportions.Width = 1; //MIN VALUE - the farthest widthly reachable
            proportions.HeightDown = 0;
            proportions.HeightUp = 0;
            int currHeight = 0;
            CountProportionsOfTree(currWidth, currHeight, proportions, true);
            return proportions;
        }

        private Node GetTopNodeFromLastPeriodAndFillPathLen(ref int length)
        {
            Node current = this;
            length = 0;
            // Counts steps along the top edge until a node has no successor or its next one is a
            // sub-tree root.
            while (current.UpperSucc != null && !Utility.IsNodeRoot(current.UpperSucc))
            {
                length++;
                current = current.UpperSucc;
            }
            return current;
        }
    }
}
