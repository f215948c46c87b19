using System.Collections.Generic;

namespace RealOptionsTool.Model
{
    /// <summary>
    /// Counts paths keyed by the number of annuity levels paid in each path.
    /// </summary>
    class RealOptionMemory
    {
        public RealOptionMemory()
        {
            Paths = new Dictionary<int, int>(); 
        }

        public Dictionary<int, int> Paths { get; private set; }

        /// <summary>
        /// Mowi, ile jest niewymienionych opłat w tej ścieżce. Dzięki temu sumujemyOpłaty Annuity w odpowiednich kontenerach.
        /// </summary>
        /// <param name="levelsPaidInPath"></param>
        public void AddPath(int levelsPaidInPath, int numberOfSuchPaths = 1)
        {
            // Adding to an existing key accumulates its count instead of replacing it.
            if (Paths.ContainsKey(levelsPaidInPath))
                Paths[levelsPaidInPath] = Paths[levelsPaidInPath] + numberOfSuchPaths;
            else Paths[levelsPaidInPath] = numberOfSuchPaths;
        }
    }
}
