using System.Linq;
using RealOptionsTool.Model;
using RealOptionsTool.ViewModel;

// Tests share the static residual annuities and decimal places settings, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RealOptionsTool.Tests
{
    /// <summary>
    /// Starts the main window's view model and makes a tree through its "New tree..." command, with
    /// the parameters window answered by OK on the given values.
    /// </summary>
    static class Trees
    {
        public static MainWindowViewModel New(double S, double X, double T, int n, double r, double o2, OptionTypes type = OptionTypes.Call)
        {
            var window = new MainWindowViewModel();
            window.AskParameters = parameters =>
            {
                parameters.StartPriceS = S;
                parameters.InvestmentPriceX = X;
                parameters.LifetimeT = T;
                parameters.NumberOfPeriodsN = n;
                parameters.RiskFreeRateR = r;
                parameters.SquareVolatilityO2 = o2;
                parameters.OptionType = type;
                return true;
            };
            window.NewTreeCommand.Execute(null);
            return window;
        }

        /// <summary>
        /// A two-period tree with sub-trees from the two top nodes of its last period: the trees
        /// overlap, so the first is collapsed when the second is made.
        /// </summary>
        public static MainWindowViewModel WithOverlappingSubTrees()
        {
            var window = New(S: 100, X: 100, T: 2, n: 2, r: 0.05, o2: 0.04);
            window.AskParameters = parameters => true;
            foreach (Node node in new[] { window.Project.Root.UpperSucc.UpperSucc, window.Project.Root.UpperSucc.LowerSucc })
                window.NewSubTreeCommand.Execute(window.Nodes.Single(box => box.Node == node));
            return window;
        }
    }
}
