/*
 * Replaces files in the folder holding the running assembly with every file from
 * LauncherUpdate\ASK-main, then deletes the LauncherUpdate folder and starts ASKLauncher.exe from
 * that same folder. The button handler does the copying and cleanup, and it calls the launch
 * method only after both have succeeded. The launch method shuts the application down once the
 * process has started.
 */
using System.Windows;
using System.IO;
using System.Reflection;
using System;

namespace Script
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void ReplaceFiles_Click(object sender, RoutedEventArgs e)
        {
            // Paths come from the executable's location, not the working directory.
            string currentDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string launcherUpdateDirectoryParent = System.IO.Path.Combine(currentDirectory, "LauncherUpdate");
            string launcherUpdateDirectory = System.IO.Path.Combine(launcherUpdateDirectoryParent, "ASK-main");


            try
            {
                // Only top-level files are copied, so subfolders are ignored; if ASK-main does not
                // exist, GetFiles throws and the catch shows the error.
                foreach (string filePath in System.IO.Directory.GetFiles(launcherUpdateDirectory))
                {
                    string fileName = System.IO.Path.GetFileName(filePath);
                    string destinationPath = System.IO.Path.Combine(currentDirectory, fileName);

                    if (System.IO.File.Exists(destinationPath))
                    {
                        // File.Copy without overwrite throws when the target exists, so the old
                        // file is deleted first.
                        System.IO.File.Delete(destinationPath);
                    }

                    System.IO.File.Copy(filePath, destinationPath);
                }

                MessageBox.Show("Файлы успешно заменены.", "Успех", MessageBoxButton.OK, MessageBoxImage.Information);
                // If this delete throws, the files are already replaced, but the catch reports an
                // error and the launcher is not started.
                System.IO.Directory.Delete(launcherUpdateDirectoryParent, true);
                LaunchASKLauncher();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка при замене файлов: " + ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void LaunchASKLauncher()
        {
            string currentDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string askLauncherPath = System.IO.Path.Combine(currentDirectory, "ASKLauncher.exe");

            try
            {
                System.Diagnostics.Process.Start(askLauncherPath);

                // Reached only if Process.Start did not throw; on failure the window stays open.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка при запуске ASKLauncher.exe: " + ex.Message);
            }
        }
    }
}
