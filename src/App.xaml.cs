using System.Windows;

namespace RealOptionsTool
{
    public partial class App : Application
    {
    }
}
