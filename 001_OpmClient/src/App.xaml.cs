/*
 * Prepares the process before any window opens. The UI culture comes from the saved language code,
 * and log4net reads its settings from a file beside the executable when that file exists. Then the
 * normal application startup runs.
 */
using System;
using System.Threading;
using System.Windows;
using LorviVia.aspects;

namespace OpmClient
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    [LoggingAspect]
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {

            //use Culture, we have saved
            string languageCode = OpmClient.Properties.Settings.Default.languageCode;
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(languageCode);

            System.IO.FileInfo fileInfo = new System.IO.FileInfo(AppDomain.CurrentDomain.BaseDirectory + "log4net.config");
            if (fileInfo.Exists == true) log4net.Config.XmlConfigurator.Configure(fileInfo);

            base.OnStartup(e);
        }
    }
}
