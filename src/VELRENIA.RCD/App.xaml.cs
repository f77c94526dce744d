/*
 * On startup, copies settings from a previous install once and takes a serial number from the
 * command line into DisplayAddress. It then initialises HopeToDevice from the executable folder,
 * the dictionaries folder and an XML file name, and shows the main window as a modal dialog.
 * Settings are saved on exit.
 */
using VELRENIA.Model;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using VELRENIA.RCD.Properties;

namespace VELRENIA.RCD
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private const string SerialNumberArg = "sn";
        private const char ArgValueSeparator = '=';

        protected override void OnStartup(StartupEventArgs e)
        {
            // A fresh settings file has Upgraded set to false, so Upgrade runs only on the first
            // start after that.
            if (!Settings.Default.Upgraded)
            {
                Settings.Default.Upgrade();
                Settings.Default.Upgraded = true;
            }

            base.OnStartup(e);
            ParseCommandLine(e.Args);

            // A null directory becomes "", which leaves a path relative to the working directory.
            HopeToDevice.Init(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ""
                , Settings.Default.DictionariesFolder
                , Settings.Default.HopeToDeviceCodeXml
                ));

            var mainWindow = new MainWindow
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            // ShowDialog blocks OnStartup until the main window closes.
            mainWindow.ShowDialog();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Settings.Default.Save();
            base.OnExit(e);
        }

        private void ParseCommandLine(String[] args)
        {
            foreach (var itm in args)
            {
                // The test matches "sn" anywhere in an argument, and a later match overwrites an
                // earlier one.
                if (!itm.Contains(SerialNumberArg))
                    continue;

                ProcessSerialNumberArg(itm);
            }
        }

        private void ProcessSerialNumberArg(string arg)
        {
            // Only the text after the first separator up to the next one is used, so "sn=123=4"
            // gives 123 and "sn=abc" changes nothing.
            var args = arg.Split(ArgValueSeparator);
            if (args.Length < 2)
                return;

            long sn;
            if (!long.TryParse(args[1], out sn))
                return;

            Settings.Default.DisplayAddress = sn.ToString();
        }
    }
}
