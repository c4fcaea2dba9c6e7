using System;
using System.Windows;

namespace talnelor
{
    /// <summary>
    /// The program's start.
    /// </summary>
    public partial class App : Application
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var app = new App();
            app.Run();
        }
    }
}
