/*
 * Sets the app's culture from the OS UI language at startup and installs a last-chance handler for
 * unhandled exceptions. OnStartup runs the base startup, then SetCulture, then registers the
 * handler, so an exception thrown by SetCulture is not seen by that handler. The handler kills
 * every running process named adb and then shows the exception message in a message box.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Threading;
using DesktopAppWPF.Languages;
using System.Threading;
using System.Globalization;

namespace DesktopAppWPF
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string TX201LA = "TX201LA";
        public static string TX201LA2 = "TRIO";

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            SetCulture();
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        /// <summary>
        /// Failures while killing processes are swallowed, and the finally block shows the message
        /// either way. If ExceptionObject is not an Exception, only the fixed prefix is shown.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                System.Diagnostics.Process[] CmdProcesses = System.Diagnostics.Process.GetProcessesByName("adb");
                foreach (System.Diagnostics.Process pc in CmdProcesses)
                {
                    pc.Kill();
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                var messageString = string.Empty;
                 var exceptionObject = e.ExceptionObject as Exception;
                 if (exceptionObject != null)
                     messageString = exceptionObject.Message;
                MessageBox.Show("UnhandledException " + messageString);
            }
        }

        private void SetCulture()
        {
            // The first matching prefix wins and is replaced by one fixed culture. For example,
            // en-GB becomes en-US and sr-Cyrl-RS becomes sr-Latn-RS. A name that matches no
            // prefix, such as ja-JP, is used unchanged.
            string lang = CultureInfo.CurrentUICulture.Name;
            if (lang.Contains("ar-"))
            {
                lang = "ar-EG";
            }
            else if (lang.Contains("en-"))
            {
                lang = "en-US";
            }
            else if (lang.Contains("es-"))
            {
                lang = "es-ES";
            }
            else if (lang.Contains("fr-"))
            {
                lang = "fr-FR";
            }
            else if (lang.Contains("hr-"))
            {
                lang = "hr-HR";
            }
            else if (lang.Contains("it-"))
            {
                lang = "it-IT";
            }
            else if (lang.Contains("nl-"))
            {
                lang = "nl-NL";
            }
            else if (lang.Contains("sr-"))
            {
                lang = "sr-Latn-RS";
            }
            else if (lang.Contains("sv-"))
            {
                lang = "sv-SE";
            }
            else if (lang.Contains("de-"))
            {
                lang = "de-DE";
            }

            // The resource class, the formatting culture and the UI culture all get the chosen
            // name. CreateSpecificCulture turns a neutral name into a specific culture for
            // formatting.
            Languages.Resources.Culture = new CultureInfo(lang);

            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(lang);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);


        }
    }
}
