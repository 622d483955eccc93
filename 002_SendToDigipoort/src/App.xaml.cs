/*
 * Startup handler that uses the raw command line to decide which file path the main window
 * receives. Environment.GetCommandLineArgs puts the executable path at element 0. With one user
 * argument the length is 2 and the window gets element 1. With two user arguments the length is 3
 * and the window gets the last one, so the first is ignored. No user arguments or more than two
 * show an error box and shut the application down. Any exception thrown while building or showing
 * the window does the same.
 */
using System;
using System.Windows;

namespace SendToDigipoort
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Members
        #endregion Members

        #region Member Functions
        private void App_Start(object sender, StartupEventArgs e)
        {
            try
            {
                string[] oCommandLines = Environment.GetCommandLineArgs();

                // Length 1 means only the executable path was given, with no user argument.
                if (oCommandLines.Length > 1)
                {
                    if (oCommandLines.Length == 2)
                    {
                        SendToDigipoortWindow oSendToDigipoortWindow = new SendToDigipoortWindow(oCommandLines[1]);
                        oSendToDigipoortWindow.Show();
                        // Returning skips the Shutdown call below, so the shown window keeps the
                        // application running.
                        return;
                    }
                    if (oCommandLines.Length == 3)
                    {
                        SendToDigipoortWindow oSendToDigipoortWindow = new SendToDigipoortWindow(oCommandLines[2]);
                        oSendToDigipoortWindow.Show();
                        return;
                    }
                    else
                    {
                        MessageBox.Show("Too many arguments.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    MessageBox.Show("Invalid action.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Reached only after an error box for a wrong argument count.
                Application.Current.Shutdown();
            }
            catch (Exception oException)
            {
                // The caption joins the exception type and the assembly version in square
                // brackets, which helps match an error to the build that raised it.
                MessageBox.Show("Startup Error: " + oException.Message, oException.GetType().ToString() + "  [" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + "]", MessageBoxButton.OK, MessageBoxImage.Warning);

                Application.Current.Shutdown();
            }
        }
        #endregion Member Functions
    }
}
