using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using RealOptionsTool.Extensions;
using RealOptionsTool.Model;

namespace RealOptionsTool.ViewModel
{
    /// <summary>
    /// One box of the drawn tree: a node at its period (Column) and level (Row, counted down from
    /// the highest level), in its root's colour, hidden while its tree is collapsed.
    /// </summary>
    class NodeViewModel : INotifyPropertyChanged
    {
        public const double ColumnWidth = 150;
        public const double RowHeight = 50;

        public static int DecimalPlaces { get; set; } = 2;

        public NodeViewModel(Node node, int column, int row)
        {
            Node = node;
            Column = column;
            Row = row;
            ColorSource.ColorRegenerated += (sender, e) => Refresh();
            node.MyRoot.TreeCollapsed += OnTreeCollapsed;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Node Node { get; }
        public int Column { get; }
        public int Row { get; }
        public double Left => Column * ColumnWidth;
        public double Top => Row * RowHeight;
        public bool IsRoot => Utility.IsNodeRoot(Node);
        public Color Color => ColorSource.ColorOfNodes;
        public bool Visible { get; private set; } = true;

        public string Text
        {
            get
            {
                string[] labels = { "S", "Inner", "Option", "Cloud/Hw inner", "Cloud/Hw option" };
                double[] values = { Node.PriceValue, Node.InnerValue, Node.RealOptionValue, Node.ConvertedInnerValue, Node.ConvertedOptionValue };
                return string.Join(Environment.NewLine, labels.Zip(values, (label, value) => label + ": " + value.ToString("F" + DecimalPlaces)));
            }
        }

        RootNode ColorSource => Node as RootNode ?? Node.MyRoot;

        public void Refresh()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        void OnTreeCollapsed(object sender, EventArgs e)
        {
            // The main root is its own MyRoot; a root never hides on its own event.
            if (sender == Node)
                return;
            Visible = !((CollapsingEventArgs)e).Collapsed;
            Refresh();
        }
    }
}
