using System.Windows;

namespace RealOptionsTool
{
    public partial class App : Application
    {
        public App()
        {
            // Fields update their numbers as they are typed; without this, a field rewrites "1." to
            // "1" and no decimal point can be typed.
            FrameworkCompatibilityPreferences.KeepTextBoxDisplaySynchronizedWithTextProperty = false;
        }
    }
}
