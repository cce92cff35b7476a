/*
 * Copies chosen pages from one selected PDF into an output file whose path is kept under the
 * SplitDestinationPath app setting. The browse handler keeps a single file in the list. The split
 * button stores the page text and checks the destination, then starts a BackgroundWorker whose
 * DoWork parses that text and writes the pages with PdfCopy. The worker sets the shared
 * ProgressMessage, ProgressChanged shows it with the percentage, and RunWorkerCompleted enables
 * again the controls disabled before the run. The destination button changes the setting that both
 * the check and the worker read.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Collections;
using System.ComponentModel;
namespace SellaNex
{
    public partial class SplitPDF : Window
    {
        /// <summary>
        /// Status text set by worker_DoWork before ReportProgress and shown by
        /// worker_ProgressChanged at the next report.
        /// </summary>
        protected string ProgressMessage = "";
        /// <summary>
        /// Page selection copied from the text box on the UI thread when Split is clicked, so the
        /// worker parses this string and does not read the control.
        /// </summary>
        protected string SelectedPage = "";

        public SplitPDF()
        {

            InitializeComponent();
            // The text box starts from the setting, but the split check and the worker read the
            // setting, not the text box.
            txtdestinationPath.Text = System.Configuration.ConfigurationSettings.AppSettings["SplitDestinationPath"];
        }

        private void BrowsePDF_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = false;
            dlg.Filter = "pdf files (*.pdf)|*.pdf|All files (*.*)|*.*";

            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                foreach (String file in dlg.FileNames)
                {
                    // Clearing before each add keeps at most one file in the list, so choosing
                    // again replaces the earlier file.
                    lbxPDF.Items.Clear();
                    lbxPDF.Items.Add(System.IO.Path.GetFullPath(file));
                }
            }
            // The button text changes even if the dialog is cancelled.
            BrowsePDF.Content = "Change PDF File";
        }

        private void SplitPDFbtn_Click(object sender, RoutedEventArgs e)
        {
            bool IsExecute = false;
            // Read before any check, so the stored text matches the box at the moment of the
            // click.
            SelectedPage = txtSelectedPage.Text;
            // One listed file is enough. An empty list shows a message and moves focus to the
            // browse button.
            if (lbxPDF.Items.Count > 0)
            {
                // Destination checks apply the first match only. An existing file needs Yes to be
                // replaced, a missing drive root stops with a message, a missing folder is
                // created, and otherwise the split runs.
                if (File.Exists(System.Configuration.ConfigurationSettings.AppSettings["SplitDestinationPath"]))
                {
                    MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show("PDF file '" + System.Configuration.ConfigurationSettings.AppSettings["SplitDestinationPath"] + "' already exists. Are you sure want to repalce?", "PDF file exists", System.Windows.MessageBoxButton.YesNo);
                    if (messageBoxResult == System.Windows.MessageBoxResult.Yes)
                    {
                        IsExecute = true;
                    }
                    else
                    {
                        // No leaves IsExecute false, so the split does not start.
                        btnChangeDestinationPath.Focus();
                    }
                }
                else if (!Directory.Exists(Path.GetPathRoot(System.Configuration.ConfigurationSettings.AppSettings["SplitDestinationPath"])))
                {
                    System.Windows.MessageBox.Show("Please select valid Destination Folder and file", "Select Destination Folder", System.Windows.MessageBoxButton.OK);
                    // The controls are still enabled on this path. This call leaves them enabled
                    // and focuses the destination button.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        EnableControl();
                        btnChangeDestinationPath.Focus();
                    }));
                }
                else if (!Directory.Exists(Path.GetDirectoryName(System.Configuration.ConfigurationSettings.AppSettings["SplitDestinationPath"])))
                {
                    // CreateDirectory makes every missing folder along the path below the existing
                    // root.
                    Directory.CreateDirectory(Path.GetDirectoryName(System.Configuration.ConfigurationSettings.AppSettings["SplitDestinationPath"]));
                    IsExecute = true;
                }
                else
                    IsExecute = true;


                if (IsExecute == true)
                {
                    // Controls stay disabled for the whole run so the page text and the file list
                    // cannot change while the worker reads them. RunWorkerCompleted enables them
                    // again when the run ends.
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
                System.Windows.MessageBox.Show("Please select PDF file to Split", "Select PDF files", System.Windows.MessageBoxButton.OK);
                BrowsePDF.Focus();
            }
        }
        /// <summary>
        /// Runs on the worker thread. It parses the page selection, then copies those pages from
        /// each listed PDF into the single output path. Any exception inside the try block ends the
        /// run with a message.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            int progress = 0, i = 1, nonpdfcount = 0, pdfcount = 0;
            string strpath = System.Configuration.ConfigurationSettings.AppSettings["SplitDestinationPath"];

            // The folder is checked again on the worker thread, and a missing one ends the run
            // before the page text is parsed.
            if (!Directory.Exists(Path.GetDirectoryName(strpath)))
            {
                System.Windows.MessageBox.Show("Please select valid Destination Folder and file", "Select Destination Folder", System.Windows.MessageBoxButton.OK);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    EnableControl();
                    btnChangeDestinationPath.Focus();
                }));
                return;
            }

            ProgressMessage = "Split process started...";
            try
            {
                foreach (var varpdfpath in lbxPDF.Items)
                {
                    // Only the last three characters are compared, case-insensitively. For
                    // example, "a.PDF" passes and "a.txt" fails. The loop stops at the first
                    // failure, and a nonzero nonpdfcount skips all copying.
                    if (varpdfpath.ToString().Substring(varpdfpath.ToString().Length - 3, 3).ToLower() != "pdf")
                    {
                        nonpdfcount += 1;
                        break;
                    }
                    pdfcount += 1;
                }
                // Parsing and copying happen only if every item ended in pdf and at least one item
                // was counted.
                if (nonpdfcount == 0 && pdfcount > 0)
                {
                    PdfReader reader = null;
                    Document sourceDocument = null;
                    PdfCopy pdfCopyProvider = null;
                    PdfImportedPage importedPage = null;
                    ArrayList arrayPage = new ArrayList();
                    // Traced forms: "1,3-5" splits on commas into "1" and "3-5", giving 1, 3, 4,
                    // 5. "2-4" alone gives 2, 3, 4, and "7" gives just 7. Pages stay strings and
                    // are converted to int where they are used.
                    if (SelectedPage.Contains(','))
                    {
                        string[] strselectedpage = SelectedPage.Split(',');
                        foreach (var varstrselectedpage in strselectedpage)
                        {
                            if (varstrselectedpage.Contains('-'))
                            {
                                // A range uses only the parts before and after the first hyphen. A
                                // range whose start is above its end, such as "5-3", adds nothing.
                                for (int j = Convert.ToInt32(varstrselectedpage.Split('-')[0]); j <= Convert.ToInt32(varstrselectedpage.Split('-')[1]); j++)
                                {
                                    arrayPage.Add(j.ToString());
                                }
                            }
                            else
                            {
                                // Single numbers are added as typed, in the order given.
                                arrayPage.Add(varstrselectedpage);
                            }
                        }
                    }
                    else if (SelectedPage.Contains('-'))
                    {
                        for (int j = Convert.ToInt32(SelectedPage.Split('-')[0]); j <= Convert.ToInt32(SelectedPage.Split('-')[1]); j++)
                        {
                            arrayPage.Add(j.ToString());
                        }
                    }
                    else
                    {
                        // With no comma or hyphen, the whole text is one page entry. Empty text
                        // makes the Convert.ToInt32 call below throw, and the catch block reports
                        // it.
                        arrayPage.Add(SelectedPage);
                    }

                    foreach (string filename in lbxPDF.Items)
                    {
                        reader = new PdfReader(filename);
                        // The first selected page, with its rotation, sets the output document's
                        // initial page size.
                        sourceDocument = new Document(reader.GetPageSizeWithRotation(Convert.ToInt32(arrayPage[0])));
                        // FileMode.Create replaces any earlier output; Browse keeps a single file
                        // in the list.
                        pdfCopyProvider = new PdfCopy(sourceDocument, new System.IO.FileStream(strpath, System.IO.FileMode.Create));
                        sourceDocument.Open();
                        // pdfcount now holds the number of selected pages and drives the
                        // percentage. For example, 4 pages report 25, 50, 75, then 100.
                        pdfcount = arrayPage.Count;
                        // Pages are copied in the order they appear in arrayPage, so "3,1" writes
                        // page 3 first and then page 1.
                        foreach (string varArraypage in arrayPage)
                        {
                            progress = (i) * 100 / pdfcount;
                            (sender as BackgroundWorker).ReportProgress(progress);
                            System.Threading.Thread.Sleep(50);
                            importedPage = pdfCopyProvider.GetImportedPage(reader, Convert.ToInt32(varArraypage));
                            pdfCopyProvider.AddPage(importedPage);
                            i = i + 1;
                        }
                        // Closing the document finishes the output file. The reader is closed
                        // after it because its pages have been copied.
                        sourceDocument.Close();
                        reader.Close();
                    }
                    // Set before the last report so the label shows it together with the bar at
                    // 100.
                    ProgressMessage = "Split process completed successfully. You can find Splitd pdf on path: " + System.Configuration.ConfigurationSettings.AppSettings["SplitDestinationPath"];
                    (sender as BackgroundWorker).ReportProgress(100);
                    System.Threading.Thread.Sleep(50);
                }
                else
                    System.Windows.MessageBox.Show("Please select PDF file to Split", "Select PDF files", System.Windows.MessageBoxButton.OK);
            }
            catch (Exception ex)
            {
                // Errors from parsing the page text, opening the source or writing the output end
                // up here. DoWork then returns and RunWorkerCompleted enables the controls again.
                System.Windows.MessageBox.Show("Split process failed: " + ex.Message, "Split PDF", System.Windows.MessageBoxButton.OK);
            }
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread for each report, updating the bar and showing the latest
            // ProgressMessage.
            ProgressBarForProgress.Value = e.ProgressPercentage;
            lblSuccessMessage.Content = ProgressMessage;
        }

        /// <summary>
        /// Covers five controls, including the page text box. EnableControl turns the same five
        /// back on.
        /// </summary>
        private void DisableControl()
        {
            btnChangeDestinationPath.IsEnabled = false;
            BrowsePDF.IsEnabled = false;
            txtdestinationPath.IsEnabled = false;
            SplitPDFbtn.IsEnabled = false;
            txtSelectedPage.IsEnabled = false;
        }
        private void EnableControl()
        {
            btnChangeDestinationPath.IsEnabled = true;
            BrowsePDF.IsEnabled = true;
            txtdestinationPath.IsEnabled = true;
            SplitPDFbtn.IsEnabled = true;
            txtSelectedPage.IsEnabled = true;
        }

        private void btnChangeDestinationPath_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = false;
            // CheckFileExists is false so that a new file name can be entered as the output.
            dlg.CheckFileExists = false;
            dlg.Filter = "pdf files (*.pdf)|*.pdf|All files (*.*)|*.*";

            // Opens in the folder of the current destination with its file name filled in, when
            // that folder exists.
            if (!string.IsNullOrEmpty(txtdestinationPath.Text) && Directory.Exists(Path.GetDirectoryName(txtdestinationPath.Text)))
            {
                dlg.InitialDirectory = Path.GetDirectoryName(txtdestinationPath.Text);
                dlg.FileName = Path.GetFileName(txtdestinationPath.Text);
            }

            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                // With Multiselect off this runs once. It writes the full path to the text box and
                // to the SplitDestinationPath key that the split button and worker read.
                foreach (String file in dlg.FileNames)
                {
                    txtdestinationPath.Text = System.IO.Path.GetFullPath(file);
                    System.Configuration.ConfigurationSettings.AppSettings["SplitDestinationPath"] = System.IO.Path.GetFullPath(file);

                }
            }
        }
    }
}
