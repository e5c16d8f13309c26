using System;

namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// Entry point of the setup program: runs the setup wizard.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            new WelmeRelServerSetup().Start();
        }
    }
}
