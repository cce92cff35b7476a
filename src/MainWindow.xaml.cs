/*
 * Serves as a launcher: each click handler builds a fresh tool window and calls Show, which
 * returns at once, so several tool windows can stay open side by side.
 */
using System.Windows;

namespace SellaNex
{
    /// <summary>
    /// Opens a new tool window at each click.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Loads the window's XAML content, which must happen before any element it defines is
            // used.
            InitializeComponent();
        }

        private void MergePDF_Click(object sender, RoutedEventArgs e)
        {
            new MergePDF().Show();
        }

        private void SplitPDF_Click(object sender, RoutedEventArgs e)
        {
            new SplitPDF().Show();
        }

        private void EncryptPDF_Click(object sender, RoutedEventArgs e)
        {
            new EncryptPDF().Show();
        }

        private void WaterMarkPDF_Click(object sender, RoutedEventArgs e)
        {
            new WaterMarkPDF().Show();
        }
    }
}
