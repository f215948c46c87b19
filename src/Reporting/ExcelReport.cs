/*
 * Writes a project's node trees to an Excel workbook, with one group of worksheets per chosen
 * value view, then saves the file and opens it through the shell. GenerateAndSave sets the shared
 * number format and picks the views. AddViewToExcel lays the trees out column by column and keeps
 * a set of printed roots; it uses GetRootSuccessorsPrintStatus and
 * AddRootPredecesorsIfAlreadyPrinted to decide when to follow a root into the next column and when
 * another worksheet is needed. PrintNodeToCell and GetCommentForNode style each cell and attach a
 * fixed-width comment that lists all of the node's values and parameters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Media;
using ClosedXML.Excel;
using RealOptionsTool.Model;
using RealOptionsTool.ViewModel;

namespace RealOptionsTool.Reporting
{
    class ExcelReport
    {
        /// <summary>
        /// Result of scanning onward from a root for other roots: an unprinted one was met, none
        /// was met, or some were met and all were printed.
        /// </summary>
        enum ExcelPrintStatus { NoRootSuccessorsFound, NotAllRootSuccessorsPrinted, AllSuccessorsPrinted };

        string _Filename;
        RealOptionProject _SourceProject;

        /// <summary>
        /// Puts the label left-aligned in 26 characters and the value right-aligned in 30; the
        /// comment font is monospaced so these columns line up.
        /// </summary>
        const string COMMENT_FORMAT = "{0,-26}{1,30}";
        const string COMMENT_FORMAT_PARAMS = "u = {0,-15:F10} d = {1,-15:F10} p = {2,-15:F10}";
        const string COMMENT_FONT = "Courier New";

        const int MIN_COL_WIDTH = 10;

        const string DEFAULT_FORMAT = "### ### ### ##0";
        /// <summary>
        /// Set in GenerateAndSave before any cell is written; with 2 decimal places it becomes ###
        /// ### ### ##0.00.
        /// </summary>
        string _CellFormat;

        TypeOfReport _ReportType;

        public ExcelReport(string filename, RealOptionProject rop, TypeOfReport reportType)
        {
            _Filename = filename;
            _SourceProject = rop;
            _ReportType = reportType;
        }

        public void GenerateAndSave()
        {
            if (_SourceProject == null)
                return;

            //create the excel file in memory, later save it to disk in the selected filename
            var excelWB = new XLWorkbook();

            if (NodeViewModel.DecimalPlaces > 0)
                _CellFormat = DEFAULT_FORMAT + "." + new string('0', NodeViewModel.DecimalPlaces);
            else _CellFormat = DEFAULT_FORMAT;


            Stopwatch sw = new Stopwatch();
            sw.Start();
            switch (_ReportType)
            {
                case TypeOfReport.CurrentPriceOnly:
                    AddViewToExcel(excelWB, "Current Price", Node.GetDoublePropetyGetterDelegate("PriceValue"));
                    break;
                case TypeOfReport.InnerValueOnly:
                    AddViewToExcel(excelWB, "Inner Value", Node.GetDoublePropetyGetterDelegate("InnerValue"));
                    break;
                case TypeOfReport.RealOptionValueOnly:
                    AddViewToExcel(excelWB, "Real Option Value", Node.GetDoublePropetyGetterDelegate("RealOptionValue"));
                    break;
                case TypeOfReport.ConvertedInnerValueOnly:
                    AddViewToExcel(excelWB, "IT Investment Inner Value", Node.GetDoublePropetyGetterDelegate("ConvertedInnerValue"));
                    break;
                case TypeOfReport.ConvertedOptionValueOnly:
                    AddViewToExcel(excelWB, "IT Investment Option Value", Node.GetDoublePropetyGetterDelegate("ConvertedOptionValue"));
                    break;
                case TypeOfReport.CompleteReport:
                    AddViewToExcel(excelWB, "Current Price", Node.GetDoublePropetyGetterDelegate("PriceValue"));
                    AddViewToExcel(excelWB, "Inner Value", Node.GetDoublePropetyGetterDelegate("InnerValue"));
                    AddViewToExcel(excelWB, "Real Option Value", Node.GetDoublePropetyGetterDelegate("RealOptionValue"));
                    AddViewToExcel(excelWB, "IT Investment Inner Value", Node.GetDoublePropetyGetterDelegate("ConvertedInnerValue"));
                    AddViewToExcel(excelWB, "IT Investment Option Value", Node.GetDoublePropetyGetterDelegate("ConvertedOptionValue"));
                    break;
                // An unknown report type returns before saving, so no file is created.
                default:
                    return;
            }
            sw.Stop();

            excelWB.SaveAs(_Filename);

            // Opens the saved file with the application associated with its extension.
            Process.Start(_Filename);
        }

        /// <summary>
        /// Each pass of the outer loop adds a numbered sheet such as Current Price 1 and starts
        /// again from the project root. printedTrees lives across passes, so roots settled on one
        /// sheet are not reconsidered on the next. Within a sheet, each column is one walk down
        /// NodeUnder that writes every node two rows apart, and the first node in the column that
        /// picks a start decides where the next column begins.
        /// </summary>
        void AddViewToExcel(XLWorkbook wb, string sheetName, Func<Node, double> NodeValue)
        {
            int SheetCount = 1;
            bool notAllTreesPrinted = true;
            bool retryForTrees = false;

            HashSet<RootNode> printedTrees = new HashSet<RootNode>();

            while (notAllTreesPrinted)
            {
                notAllTreesPrinted = false; //assume all trees are printed.
                var wsheet = wb.Worksheets.Add(sheetName + " " + (SheetCount++).ToString()); //add new worksheet, index it.

                // Leaves HeightUp rows of room above the root for later columns, each of which
                // starts one row higher.
                int row = 1 + _SourceProject.Proportions.HeightUp + 1;
                int col = 1;
                int carriageReturn = row;

                Node currentNode = _SourceProject.Root;
                while (currentNode != null)
                {
                    retryForTrees = false;

                    Node tempNode = currentNode;
                    // Cleared so that only the first node in this column that picks a start sets
                    // the next column.
                    currentNode = null;

                    while (tempNode != null)
                    {
                        if (Utility.IsNodeRoot(tempNode))
                        {
                            var troot = tempNode as RootNode;

                            // Once a root has been followed in this column, any other unprinted
                            // root further down makes the sheet loop run once more; that node is
                            // still written below.
                            if (!printedTrees.Contains(troot) && retryForTrees)
                                notAllTreesPrinted = true; //move and retry to print all unprinted trees but dont create a new sheet; stop iterationg in this row without moving further
                            else if (!printedTrees.Contains(troot) && !retryForTrees && currentNode == null) //if this is a root that hasn't been printed - otherwise do nothing
                            {
                                // Scans onward from this root's upper successor for other roots.
                                var result = GetRootSuccessorsPrintStatus(troot.UpperSucc, printedTrees, troot);

                                if (result == ExcelPrintStatus.AllSuccessorsPrinted) //if yes, add it - otherwise, move on
                                {
                                    printedTrees.Add(troot); //add it
                                    AddRootPredecesorsIfAlreadyPrinted(troot.MyRoot, printedTrees); //Add all roots having only (or beeing one of) printed Successors
                                }
                                else if (result == ExcelPrintStatus.NotAllRootSuccessorsPrinted) //but has unprinted Successors
                                {
                                    //move to upper succ and retry printing
                                    currentNode = tempNode.UpperSucc;
                                    // At this point row is still this root's row, so the next
                                    // column starts one row above it, beside its upper successor.
                                    carriageReturn = row; //move to the start 
                                    retryForTrees = true;
                                }
                                else if (result == ExcelPrintStatus.NoRootSuccessorsFound)
                                {
                                    //move to upper succ and retry
                                    currentNode = tempNode.UpperSucc;
                                    // A root that meets no other roots is marked printed at once
                                    // and the MyRoot chain above it is rechecked, while the next
                                    // column still follows its upper successor.
                                    carriageReturn = row;
                                    //add it
                                    printedTrees.Add(troot);
                                    AddRootPredecesorsIfAlreadyPrinted(troot.MyRoot, printedTrees);
                                    retryForTrees = true;
                                }
                            }
                        }
                        else if (currentNode == null)
                            currentNode = tempNode.UpperSucc;

                        PrintNodeToCell(tempNode, wsheet.Cell(row, col), NodeValue);
                        // Two rows per node leave the row in between for the next column's node,
                        // since that column starts one row higher.
                        row += 2;
                        tempNode = tempNode.NodeUnder;
                    }

                    // The next column starts one row above this column's start, or one row above
                    // the chosen root. With HeightUp 3 the first column starts at row 5 and the
                    // next at row 4.
                    row = carriageReturn - 1;
                    carriageReturn = row;
                    col++;
                }

                wsheet.Columns().AdjustToContents();
                // After the loop col is one past the last written column, so this visits every
                // filled column.
                for (int autowidth = 1; autowidth < col; autowidth++) //ClosedXML autoadjust is buggy; at minimum we have to fix the width to be 10
                    if (wsheet.Column(autowidth).Width < MIN_COL_WIDTH)
                        wsheet.Column(autowidth).Width = MIN_COL_WIDTH;
            }
        }

        /// <summary>
        /// Marks root printed when no unprinted root is met from its upper successor, then moves to
        /// its MyRoot and repeats. The climb stops at the first root that still meets an unprinted
        /// root, or at a root that is its own MyRoot.
        /// </summary>
        void AddRootPredecesorsIfAlreadyPrinted(RootNode root, HashSet<RootNode> printedTrees)
        {
            var result = GetRootSuccessorsPrintStatus(root.UpperSucc, printedTrees, root);

            if (result == ExcelPrintStatus.AllSuccessorsPrinted || result == ExcelPrintStatus.NoRootSuccessorsFound)
            {
                printedTrees.Add(root);
                if (root != root.MyRoot) //only roots have themself as MyRoot
                    AddRootPredecesorsIfAlreadyPrinted(root.MyRoot, printedTrees);
            }
        }


        /// <summary>
        /// Walks from node through UpperSucc while allowed, otherwise down through NodeUnder,
        /// otherwise back through UpperPred; after an UpperPred step the next node may not go up.
        /// Meeting an unprinted root, or a node with none of the three links, returns
        /// NotAllRootSuccessorsPrinted. Coming back to originalRoot returns AllSuccessorsPrinted if
        /// a printed root was passed, else NoRootSuccessorsFound. Each step is a recursive call, so
        /// stack depth grows with the number of nodes visited.
        /// </summary>
        ExcelPrintStatus GetRootSuccessorsPrintStatus(Node node, HashSet<RootNode> printedNodes, RootNode originalRoot, bool canGoUp = true, bool hasRootSuccessor = false)
        {
            if (Utility.IsNodeRoot(node))
            {
                var troot = node as RootNode;
                if (troot == originalRoot)
                { //if we got back to the original root, then we found all succ nodes
                    return hasRootSuccessor ? ExcelPrintStatus.AllSuccessorsPrinted : ExcelPrintStatus.NoRootSuccessorsFound;
                }
                else if (printedNodes.Contains(troot))
                    hasRootSuccessor = true;
                else return ExcelPrintStatus.NotAllRootSuccessorsPrinted; //if we find unprinted node, do not call further
            }

            if (canGoUp && node.UpperSucc != null)
                return GetRootSuccessorsPrintStatus(node.UpperSucc, printedNodes, originalRoot, true, hasRootSuccessor);
            else if (node.NodeUnder != null)
                return GetRootSuccessorsPrintStatus(node.NodeUnder, printedNodes, originalRoot, true, hasRootSuccessor);
            else if (node.UpperPred != null)
                return GetRootSuccessorsPrintStatus(node.UpperPred, printedNodes, originalRoot, false, hasRootSuccessor);
            else
                return ExcelPrintStatus.NotAllRootSuccessorsPrinted;
        }


        /// <summary>
        /// Roots get bold text and their own color, while other nodes take the color of their
        /// MyRoot; the WPF ARGB color is converted to a ClosedXML color.
        /// </summary>
        void PrintNodeToCell(Node node, IXLCell cell, Func<Node, double> NodeValue)
        {
            cell.Value = NodeValue(node);

            Color nodeColor;

            if (Utility.IsNodeRoot(node))
            {
                nodeColor = (node as RootNode).ColorOfNodes;
                cell.Style.Font.Bold = true;
            }
            else nodeColor = node.MyRoot.ColorOfNodes;

            cell.Style.Fill.BackgroundColor = XLColor.FromArgb(nodeColor.A, nodeColor.R, nodeColor.G, nodeColor.B);
            cell.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
            cell.Style.NumberFormat.Format = _CellFormat;
            cell.Comment.AddText(GetCommentForNode(node));
            cell.Comment.FontName = COMMENT_FONT;
            cell.Comment.Style.Alignment.SetAutomaticSize();
        }

        /// <summary>
        /// Values are rounded to the display's decimal places, while parameters are written
        /// unrounded.
        /// </summary>
        string GetCommentForNode(Node node)
        {
            StringBuilder comment = new StringBuilder();
            comment.AppendLine(String.Format(COMMENT_FORMAT, " ", "Value:"));
            comment.AppendLine(String.Format(COMMENT_FORMAT, "Current Price", Math.Round(node.PriceValue, NodeViewModel.DecimalPlaces)));
            comment.AppendLine(String.Format(COMMENT_FORMAT, "Inner Value", Math.Round(node.InnerValue, NodeViewModel.DecimalPlaces)));
            comment.AppendLine(String.Format(COMMENT_FORMAT, "Real Option Value", Math.Round(node.RealOptionValue, NodeViewModel.DecimalPlaces)));
            comment.AppendLine(String.Format(COMMENT_FORMAT, "Cloud/Hw Inner Value", Math.Round(node.ConvertedInnerValue, NodeViewModel.DecimalPlaces)));
            comment.AppendLine(String.Format(COMMENT_FORMAT, "Cloud/Hw Option Value", Math.Round(node.ConvertedOptionValue, NodeViewModel.DecimalPlaces)));
            comment.AppendLine();
            comment.AppendLine("Parameters used for calculation:");
            comment.AppendLine(String.Format(COMMENT_FORMAT, "Current Price (S)", node.Parameters.StartPriceS));
            comment.AppendLine(String.Format(COMMENT_FORMAT, "Investment Price (X)", node.Parameters.InvestmentPriceX));
            comment.AppendLine(String.Format(COMMENT_FORMAT, "Lifetime (T)", node.Parameters.LifetimeT));
            comment.AppendLine(String.Format(COMMENT_FORMAT, "Number of Periods (n)", node.Parameters.NumberOfPeriodsN));
            comment.AppendLine(String.Format(COMMENT_FORMAT, "Risk Free Rate (r)", node.Parameters.RiskFreeRateR));
            comment.AppendLine(String.Format(COMMENT_FORMAT, "Volatility (σ^2)", node.Parameters.SquareVolatilityO2));
            comment.AppendLine(String.Format(COMMENT_FORMAT, "Option Type", Enum.GetName(typeof(OptionTypes), node.Parameters.OptionType)));

            // Once RecountValues has run with a nonzero N, u is at least 1, so 0 means the derived
            // values were never computed and the line is left out.
            if(node != null && node.Parameters != null && node.Parameters.UpperMultipU != 0)
                comment.AppendLine(String.Format(COMMENT_FORMAT_PARAMS, node.Parameters.UpperMultipU, node.Parameters.LowerMultipD, node.Parameters.ProbabilityP));
            return comment.ToString();
        }
    }
}
