/*
 * Drives the main window: commands build a tree or sub-tree from parameters the user enters,
 * recalculate the project's values and rebuild the list of boxes the canvas draws. Each dialog
 * callback is called without a null check, so it must be set before any command that uses it runs.
 * Draw replaces Nodes wholesale and then raises one PropertyChanged with a null name. Decimal
 * places and the residual-annuity switch are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using RealOptionsTool.Commands;
using RealOptionsTool.Extensions;
using RealOptionsTool.Model;
using RealOptionsTool.Properties;
using RealOptionsTool.Reporting;

namespace RealOptionsTool.ViewModel
{
    /// <summary>
    /// Owns the project and the drawn nodes. The window hands in its dialogs: AskParameters edits
    /// parameters and says whether OK was pressed, ShowConverter shows a converter, AskSaveFile and
    /// AskOpenFile take a file filter and give a file name, or null when cancelled.
    /// </summary>
    class MainWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Filters use the file dialog's format: a display name, a bar, then the pattern.
        /// </summary>
        const string ProjectFilter = "Real options project|*.rop";
        const string ReportFilter = "Excel workbook|*.xlsx";

        // Nodes link to each other in both directions, so object references are preserved.
        static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(RealOptionProject), null, int.MaxValue, false, true, null);

        public MainWindowViewModel()
        {
            NewTreeCommand = new SimpleCommand(NewTree);
            // The main root cannot get a sub-tree; any other node can, a sub-tree root included.
            NewSubTreeCommand = new CommandWithClassParam<NodeViewModel>(NewSubTree, node => node != null && node.Node != Project.Root);
            // Collapse is offered only for an expanded root and Expand only for a collapsed one,
            // so at most one of them is enabled for a box.
            CollapseCommand = new CommandWithClassParam<NodeViewModel>(node => SetCollapsed((RootNode)node.Node, true), node => node != null && node.IsRoot && !((RootNode)node.Node).Collapsed);
            ExpandCommand = new CommandWithClassParam<NodeViewModel>(node => SetCollapsed((RootNode)node.Node, false), node => node != null && node.IsRoot && ((RootNode)node.Node).Collapsed);
            NewColorCommand = new CommandWithClassParam<NodeViewModel>(node => ((RootNode)node.Node).GenerateColorToRender(), node => node != null && node.IsRoot);
            ConverterCommand = new CommandWithClassParam<NodeViewModel>(OpenConverter, node => node != null && node.IsRoot);
            // Each TypeOfReport value gets its own command, which is enabled only once a tree
            // exists.
            ReportCommands = Enum.GetValues(typeof(TypeOfReport)).Cast<TypeOfReport>()
                .ToDictionary(type => type, type => new SimpleCommand(() => Report(type), HasTree));
            SaveCommand = new SimpleCommand(Save, HasTree);
            OpenCommand = new SimpleCommand(Open);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Func<RealOptionParameters, bool> AskParameters { get; set; }
        public Action<ConverterViewModel> ShowConverter { get; set; }
        public Func<string, string> AskSaveFile { get; set; }
        public Func<string, string> AskOpenFile { get; set; }

        public RealOptionProject Project { get; private set; } = new RealOptionProject();
        public List<NodeViewModel> Nodes { get; private set; } = new List<NodeViewModel>();
        public NodeViewModel SelectedNode { get; set; }
        /// <summary>
        /// Rows run from 0 to Height, so there are Height + 1 of them; a height of 4 gives 5 × 50 =
        /// 250.
        /// </summary>
        public double CanvasWidth => Project.Proportions.Width * NodeViewModel.ColumnWidth;
        public double CanvasHeight => (Project.Proportions.Height + 1) * NodeViewModel.RowHeight;

        public SimpleCommand NewTreeCommand { get; }
        public CommandWithClassParam<NodeViewModel> NewSubTreeCommand { get; }
        public CommandWithClassParam<NodeViewModel> CollapseCommand { get; }
        public CommandWithClassParam<NodeViewModel> ExpandCommand { get; }
        public CommandWithClassParam<NodeViewModel> NewColorCommand { get; }
        public CommandWithClassParam<NodeViewModel> ConverterCommand { get; }
        public Dictionary<TypeOfReport, SimpleCommand> ReportCommands { get; }
        public SimpleCommand SaveCommand { get; }
        public SimpleCommand OpenCommand { get; }

        /// <summary>
        /// The setter changes the static place count that every box formats with, then makes each
        /// box re-read its text.
        /// </summary>
        public int DecimalPlaces
        {
            get { return NodeViewModel.DecimalPlaces; }
            set
            {
                NodeViewModel.DecimalPlaces = value;
                Nodes.ForEach(node => node.Refresh());
            }
        }

        /// <summary>
        /// Persists the choice in user settings and recalculates only when a tree exists, since
        /// there is nothing to recalculate otherwise.
        /// </summary>
        public bool ResidualAnnuits
        {
            get { return RealOptionProject.CalculateResidualAnnuits; }
            set
            {
                RealOptionProject.CalculateResidualAnnuits = value;
                Settings.Default.ResidualAnnuits = value;
                Settings.Default.Save();
                if (HasTree())
                    Recalculate();
            }
        }

        bool HasTree()
        {
            return Project.Root != null;
        }

        void NewTree()
        {
            var parameters = new RealOptionParameters();
            if (!AskParameters(parameters))
                return;
            // Values are calculated before Draw, so the boxes it announces read finished numbers.
            Project.BuildTree(parameters);
            Project.CalculateConvertedPriceAndOptionsValues();
            Draw();
        }

        void NewSubTree(NodeViewModel node)
        {
            // The editor starts from the chosen node's price and its tree's parameters.
            var parameters = new RealOptionParameters(node.Node.PriceValue, node.Node.Parameters);
            if (!AskParameters(parameters))
                return;
            Project.CreateNewTreeFromNode(node.Node, parameters);
            Project.CalculateConvertedPriceAndOptionsValues();
            Draw();
        }

        void SetCollapsed(RootNode root, bool collapsed)
        {
            // Trees of the same period overlap, so only one of them is expanded at a time.
            if (!collapsed)
                RealOptionProject.CollapsePeriod(root);
            root.Collapsed = collapsed;
            RealOptionProject.NotifyToCollapseSuccessors(root, root.UpperSucc);
        }

        void OpenConverter(NodeViewModel node)
        {
            // The dialog edits copies of the rows, so the root's converter changes only when
            // Confirm triggers OnConversion.
            var converter = new ConverterViewModel(((RootNode)node.Node).Converter);
            converter.Converted += OnConversion;
            ShowConverter(converter);
        }

        void OnConversion(object sender, ConversionEventArgs e)
        {
            // Writes each edited row back under its level, replacing the stored row, then
            // recalculates everything that depends on the charges.
            foreach (PriceToCharges row in e.Converter.Rows)
                e.Converter.Converter[row.Level] = row;
            Recalculate();
        }

        /// <summary>
        /// Unlike Draw, this keeps the existing boxes and the selection and only asks the boxes to
        /// refresh.
        /// </summary>
        void Recalculate()
        {
            Project.CalculateConvertedPriceAndOptionsValues();
            Nodes.ForEach(node => node.Refresh());
        }

        void Report(TypeOfReport type)
        {
            string fileName = AskSaveFile(ReportFilter);
            if (fileName != null)
                new ExcelReport(fileName, Project, type).GenerateAndSave();
        }

        void Save()
        {
            string fileName = AskSaveFile(ProjectFilter);
            if (fileName == null)
                return;
            using (var stream = File.Create(fileName))
                Serializer.WriteObject(stream, Project);
        }

        void Open()
        {
            string fileName = AskOpenFile(ProjectFilter);
            if (fileName == null)
                return;
            using (var stream = File.OpenRead(fileName))
                Project = (RealOptionProject)Serializer.ReadObject(stream);
            Draw();
        }

        /// <summary>
        /// Makes one box for every node reached through the node links, then brings each box to the
        /// collapse state of its tree.
        /// </summary>
        void Draw()
        {
            // Walks depth-first from the main root on an explicit stack: successors lie one period
            // right and one level up or down, and the nodes above and under lie two levels away in
            // the same period.
            var nodes = new List<NodeViewModel>();
            var reached = new HashSet<Node>();
            var toVisit = new Stack<(Node node, int period, int level)>();
            toVisit.Push((Project.Root, 0, 0));
            while (toVisit.Count > 0)
            {
                var (node, period, level) = toVisit.Pop();
                // Null links end a path; the reached set keeps a node that is reached along more
                // than one link from getting a second box.
                if (node == null || !reached.Add(node))
                    continue;
                // Row counts down from the highest level. With HeightUp 2, the root at level 0
                // lands in row 2 and a node two steps up lands in row 0.
                nodes.Add(new NodeViewModel(node, period, Project.Proportions.HeightUp - level));
                toVisit.Push((node.UpperSucc, period + 1, level + 1));
                toVisit.Push((node.LowerSucc, period + 1, level - 1));
                toVisit.Push((node.NodeAbove, period, level + 2));
                toVisit.Push((node.NodeUnder, period, level - 2));
            }
            Nodes = nodes;
            // The old selection may belong to a discarded box.
            SelectedNode = null;
            // This must come after the loop: each box subscribes to its root's TreeCollapsed in
            // its constructor, so only boxes that already exist hear the notification.
            RealOptionProject.NotifyToCollapseSuccessors(Project.Root, Project.Root.UpperSucc);
            // A null property name makes bindings re-read every property, Nodes and the canvas
            // size included.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }
}
