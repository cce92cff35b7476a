/*
 * Lets the user pick several PDF files and joins their pages into one output file whose path is
 * kept under the MergeDestinationPath app setting. The browse handler fills the list box. The
 * merge button checks the list and the destination, then starts a BackgroundWorker whose DoWork
 * reads the list and writes the file. Progress goes through ProgressChanged, which shows the
 * shared ProgressMessage text that the worker sets. RunWorkerCompleted enables again the controls
 * that were disabled before the run, and the destination button changes the setting that both the
 * check and the worker read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using System.Windows;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Windows.Resources;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Shapes;

namespace SellaNex
{
    public partial class MergePDF : Window
    {
        /// <summary>
        /// Status text shared between threads. worker_DoWork sets it before a ReportProgress call
        /// and worker_ProgressChanged copies it into the label, so a new message only shows at the
        /// next progress report.
        /// </summary>
        protected string ProgressMessage = "";
        public MergePDF()
        {

            InitializeComponent();
            // The text box starts from the app setting. Later steps read the setting itself, not
            // the text box, and only the destination button changes both.
            txtdestinationPath.Text = System.Configuration.ConfigurationSettings.AppSettings["MergeDestinationPath"];
        }

        private void BrowsePDF_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            // Several files can be picked at once and each is appended to the list, so list order
            // is merge order and a file picked twice appears twice.
            dlg.Multiselect = true;
            dlg.Filter = "pdf files (*.pdf)|*.pdf|All files (*.*)|*.*";

            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                foreach (String file in dlg.FileNames)
                {
                    // Full paths are stored because the worker opens each item by its string
                    // value.
                    lbxPDF.Items.Add(System.IO.Path.GetFullPath(file));
                }
            }
            // The button text changes even when the dialog is cancelled.
            BrowsePDF.Content = "Select More PDF File";
        }

        private void MergePDFbtn_Click(object sender, RoutedEventArgs e)
        {
            bool IsExecute = false;
            // At least two items are needed. With zero or one, the else branch asks for more files
            // and focuses the browse button.
            if (lbxPDF.Items.Count > 1)
            {
                // The destination checks run in order and only the first match applies. An
                // existing file needs Yes to be replaced, a missing drive root stops with a
                // message, a missing folder is created, and otherwise the run starts.
                if (File.Exists(System.Configuration.ConfigurationSettings.AppSettings["MergeDestinationPath"]))
                {
                    MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show("PDF file '" + System.Configuration.ConfigurationSettings.AppSettings["MergeDestinationPath"] + "' already exists. Are you sure want to repalce?", "PDF file exists", System.Windows.MessageBoxButton.YesNo);
                    if (messageBoxResult == System.Windows.MessageBoxResult.Yes)
                    {
                        IsExecute = true;
                    }
                    else
                    {
                        // Answering No leaves IsExecute false, so nothing runs and focus moves to
                        // the destination button.
                        btnChangeDestinationPath.Focus();
                    }
                }
                else if (!Directory.Exists(System.IO.Path.GetPathRoot(System.Configuration.ConfigurationSettings.AppSettings["MergeDestinationPath"])))
                {
                    System.Windows.MessageBox.Show("Please select valid Destination Folder and file", "Select Destination Folder", System.Windows.MessageBoxButton.OK);
                    // DisableControl has not run on this path, so the controls are still enabled.
                    // This call leaves them enabled and moves focus to the destination button.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        EnableControl();
                        btnChangeDestinationPath.Focus();
                    }));
                }
                else if (!Directory.Exists(System.IO.Path.GetDirectoryName(System.Configuration.ConfigurationSettings.AppSettings["MergeDestinationPath"])))
                {
                    // CreateDirectory makes every missing folder along the path, so a nested
                    // destination under an existing root is accepted.
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.Configuration.ConfigurationSettings.AppSettings["MergeDestinationPath"]));
                    IsExecute = true;
                }
                else
                    IsExecute = true;


                if (IsExecute == true)
                {
                    // Controls are disabled before the worker starts and enabled again in
                    // RunWorkerCompleted, which also fires when DoWork returns early.
                    DisableControl();
                    BackgroundWorker bgWorker = new BackgroundWorker();
                    bgWorker.WorkerReportsProgress = true;
                    bgWorker.DoWork += new DoWorkEventHandler(worker_DoWork);
                    bgWorker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
                    bgWorker.RunWorkerCompleted += (s, args) => EnableControl();
                    bgWorker.RunWorkerAsync();
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Please select two or more PDF file to merge", "Select PDF files", System.Windows.MessageBoxButton.OK);
                BrowsePDF.Focus();
            }
        }

        /// <summary>
        /// Runs on the worker thread and joins every page of every listed PDF, in list order, into
        /// the output path. Any exception inside the try block ends the run with a message.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // i counts list items from 1 for the percentage. pdfcount and nonpdfcount come from
            // the extension check below.
            int progress = 0, i = 1, nonpdfcount = 0, pdfcount = 0;
            string strpath = System.Configuration.ConfigurationSettings.AppSettings["MergeDestinationPath"];

            // The folder is checked again on the worker thread. If it is missing, the run ends
            // before any output is opened.
            if (!Directory.Exists(System.IO.Path.GetDirectoryName(strpath)))
            {
                System.Windows.MessageBox.Show("Please select valid Destination Folder and file", "Select Destination Folder", System.Windows.MessageBoxButton.OK);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    EnableControl();
                    btnChangeDestinationPath.Focus();
                }));
                return;
            }

            ProgressMessage = "Merge process started...";
            try
            {
                foreach (var varpdfpath in lbxPDF.Items)
                {
                    // For example, "a.Pdf" adds to pdfcount, while "a.docx" sets nonpdfcount to 1
                    // and ends the loop, which makes the check below fail.
                    if (varpdfpath.ToString().Substring(varpdfpath.ToString().Length - 3, 3).ToLower() != "pdf")
                    {
                        nonpdfcount += 1;
                        break;
                    }
                    pdfcount += 1;
                }
                // One non-PDF item, or fewer than two PDFs, shows the same message as the button
                // handler instead of merging.
                if (nonpdfcount == 0 && pdfcount > 1)
                {
                    List<PdfReader> readerList = new List<PdfReader>();

                    foreach (string filename in lbxPDF.Items)
                    {
                        // The percentage comes from the item position with integer division. For
                        // three files that gives 1*100/3=33, then 66, then 100.
                        progress = (i) * 100 / pdfcount;
                        (sender as BackgroundWorker).ReportProgress(progress);
                        System.Threading.Thread.Sleep(50);
                        // An empty entry adds no reader and writes nothing, but i still advances,
                        // so the percentages stay tied to list position.
                        if (filename != "")
                        {
                            // Readers are kept in the list and closed only after the last pass,
                            // because each later pass reads pages from all the earlier readers
                            // again.
                            PdfReader reader = new PdfReader(filename);
                            readerList.Add(reader);
                            // Each pass opens a new A4 document with zero margins and recreates
                            // the output file with FileMode.Create, so what remains is the last
                            // pass's file, which holds every page of every reader in list order.
                            Document document = new Document(PageSize.A4, 0, 0, 0, 0);
                            PdfWriter writer = PdfWriter.GetInstance(document, new System.IO.FileStream(strpath, System.IO.FileMode.Create));

                            document.Open();
                            foreach (PdfReader collectedReader in readerList)
                            {
                                for (int page = 1; page <= collectedReader.NumberOfPages; page++)
                                {
                                    // Each source page is imported into this pass's writer and
                                    // added to the document as an Image element, one after
                                    // another.
                                    PdfImportedPage importedPage = writer.GetImportedPage(collectedReader, page);
                                    document.Add(iTextSharp.text.Image.GetInstance(importedPage));
                                }
                            }
                            // Closing the document finishes this pass's file, while the readers
                            // stay open for the next pass.
                            document.Close();
                        }
                        i = i + 1;
                    }
                    // Readers are closed only after the last pass has written the file.
                    foreach (PdfReader reader in readerList)
                        reader.Close();
                    // The completion text is set before the final report so the label shows it
                    // together with the bar at 100.
                    ProgressMessage = "Merge process completed successfully. You can find merged pdf on path: " + System.Configuration.ConfigurationSettings.AppSettings["MergeDestinationPath"];
                    (sender as BackgroundWorker).ReportProgress(100);
                    System.Threading.Thread.Sleep(50);
                }
                else
                    System.Windows.MessageBox.Show("Please select two or more PDF file to merge", "Select PDF files", System.Windows.MessageBoxButton.OK);
            }
            catch (Exception ex)
            {
                // Errors from opening, reading or writing any file end up here. The message is
                // shown and DoWork returns normally, so RunWorkerCompleted still enables the
                // controls again.
                System.Windows.MessageBox.Show("Merge process failed: " + ex.Message, "Merge PDF", System.Windows.MessageBoxButton.OK);
            }
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread for each ReportProgress call. The bar takes the percentage and
            // the label takes the current ProgressMessage.
            ProgressBarForProgress.Value = e.ProgressPercentage;
            lblSuccessMessage.Content = ProgressMessage;
        }

        /// <summary>
        /// Disables the destination, browse, path and merge controls for the length of a run.
        /// EnableControl reverses exactly these four.
        /// </summary>
        private void DisableControl()
        {
            btnChangeDestinationPath.IsEnabled = false;
            BrowsePDF.IsEnabled = false;
            txtdestinationPath.IsEnabled = false;
            MergePDFbtn.IsEnabled = false;
        }
        private void EnableControl()
        {
            btnChangeDestinationPath.IsEnabled = true;
            BrowsePDF.IsEnabled = true;
            txtdestinationPath.IsEnabled = true;
            MergePDFbtn.IsEnabled = true;
        }

        private void btnChangeDestinationPath_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = false;
            // CheckFileExists is false so that a new, not yet existing file name can be typed as
            // the destination.
            dlg.CheckFileExists = false;
            dlg.Filter = "pdf files (*.pdf)|*.pdf|All files (*.*)|*.*";

            // When the folder of the current path exists, the dialog opens there with that file
            // name filled in.
            if (!string.IsNullOrEmpty(txtdestinationPath.Text) && Directory.Exists(System.IO.Path.GetDirectoryName(txtdestinationPath.Text)))
            {
                dlg.InitialDirectory = System.IO.Path.GetDirectoryName(txtdestinationPath.Text);
                dlg.FileName = System.IO.Path.GetFileName(txtdestinationPath.Text);
            }

            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                // Multiselect is off, so this loop runs once. The full path goes to both the text
                // box and the MergeDestinationPath key that the merge button and worker read.
                foreach (String file in dlg.FileNames)
                {
                    txtdestinationPath.Text = System.IO.Path.GetFullPath(file);
                    System.Configuration.ConfigurationSettings.AppSettings["MergeDestinationPath"] = System.IO.Path.GetFullPath(file);

                }
            }
        }
    }
}
