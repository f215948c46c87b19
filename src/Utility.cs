/*
 * Tells whether a node is a tree's root, by its RootNode type.
 */
using RealOptionsTool.Model;

namespace RealOptionsTool
{
    static class Utility
    {
        public static bool IsNodeRoot(Node node)
        {
            return node is RootNode;
        }
    }
}
