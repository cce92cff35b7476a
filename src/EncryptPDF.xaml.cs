/*
 * Copies the single PDF the user picks into a new, password-protected PDF at the path stored in
 * the EncryptDestinationPath application setting. EncryptPDFbtn_Click checks the list and the
 * destination on the UI thread, copies the password into a field, disables the inputs and starts a
 * BackgroundWorker. worker_DoWork then rebuilds the file page by page and reports percentages,
 * which worker_ProgressChanged shows next to the shared ProgressMessage text. RunWorkerCompleted
 * turns the inputs back on however the run ends. Both the click handler and the worker read the
 * destination from the setting, not from the text box, so btnChangeDestinationPath_Click updates
 * both.
 */
namespace SellaNex
{
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Win32;
    using iTextSharp.text;
    using iTextSharp.text.pdf;

    /// <summary>
    /// Interaction logic for EncryptPDF.xaml
    /// </summary>
    public partial class EncryptPDF : Window
    {
        
        /// <summary>
        /// Encrypt PDF Constructor
        /// </summary>
        public EncryptPDF()
        {
            InitializeComponent();
            // The box only displays the saved path; every later check and the worker read the
            // setting again.
            txtdestinationPath.Text = ConfigurationSettings.AppSettings.Get("EncryptDestinationPath");
		}
		
        /// <summary>
        /// Written by worker_DoWork and read by worker_ProgressChanged, so each progress report
        /// shows whatever text was set last before it ran.
        /// </summary>
        protected string ProgressMessage = "";
        /// <summary>
        /// Refilled from the password box on every Encrypt click, because the worker reads this
        /// field rather than the control.
        /// </summary>
        protected string Password = "";
        
        /// <summary>
        /// User can Browse pdf file
        /// </summary>
        private void BrowsePDF_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openPdfFileDialog = new OpenFileDialog();
            openPdfFileDialog.Multiselect = false;
            openPdfFileDialog.Filter = "pdf files (*.pdf)|*.pdf|All files (*.*)|*.*";
            bool? boolResult = openPdfFileDialog.ShowDialog();            
            if (boolResult.HasValue && boolResult.Value)
                foreach (String fileName in openPdfFileDialog.FileNames)
                {
                    // Clearing first means a new choice replaces the earlier entry instead of
                    // adding to it.
                    lbxPDF.Items.Clear();
                    lbxPDF.Items.Add(Path.GetFullPath(fileName));
                }
            // This runs even when the dialog is cancelled, so the caption changes after the first
            // Browse click whatever the result.
            BrowsePDF.Content = "Change PDF File";
        }
		
        /// <summary>
        /// Encrypt Given PDF file
        /// </summary>
        private void EncryptPDFbtn_Click(object sender, RoutedEventArgs e)
        {
		    // Only the overwrite confirmation or the passing path checks set this, so every other
		    // branch starts no work.
		    bool IsReadyForEncrypted = false;
		    
		    // Copied here because the password must be captured on the UI thread before the worker
		    // starts.
		    Password = this.txtPassword.Password;

            //If condition to check whether Select PDF is selected or not 
            if (lbxPDF.Items.Count > 0)
            {
                //if destination path file already exists
                if (File.Exists(ConfigurationSettings.AppSettings.Get("EncryptDestinationPath")))
                {
                    // An existing destination needs confirmation; answering No starts nothing and
                    // moves focus to the Change button.
                    MessageBoxResult boxresult = MessageBox.Show("PDF file '" + System.Configuration.ConfigurationSettings.AppSettings.Get("EncryptDestinationPath") + "' already exists. Are you sure want to repalce?", "PDF file exists", System.Windows.MessageBoxButton.YesNo);
                    if (boxresult == System.Windows.MessageBoxResult.Yes)
                    {
                		IsReadyForEncrypted = true;
                    }
                    else
                    {
                        //setting focus to the Change button
                        btnChangeDestinationPath.Focus();
                    }
                }
                //if directory is not valid
                else if (!Directory.Exists(Path.GetPathRoot(System.Configuration.ConfigurationSettings.AppSettings.Get("EncryptDestinationPath"))))
                {

                    // Reached when the root of the configured path does not exist, e.g.
                    // 'Q:\out\a.pdf' with no Q: drive, or when the setting is missing, since
                    // GetPathRoot of null gives null.
                    MessageBox.Show("Please select valid Destination Folder and file", "Select Destination Folder", MessageBoxButton.OK);
                    // Restores the inputs and puts focus on Change so the user can choose another
                    // destination.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        //enable controls if error occured
                        this.EnableControl();
                        btnChangeDestinationPath.Focus();
                    });
                    
                }
                else
                {
                    //if directory not exists
                    if (!Directory.Exists(Path.GetDirectoryName(System.Configuration.ConfigurationSettings.AppSettings.Get("EncryptDestinationPath"))))
                    {
                        // The root exists but the folder does not, e.g. 'D:\out\new\a.pdf' when
                        // only 'D:\out' exists; CreateDirectory builds every missing level.
                        Directory.CreateDirectory(Path.GetDirectoryName(System.Configuration.ConfigurationSettings.AppSettings.Get("EncryptDestinationPath")));
                    }
                    //start encryption
                    IsReadyForEncrypted = true;
                }

                if (IsReadyForEncrypted)
                {
                    // The inputs are disabled before the worker starts so the list, password and
                    // destination stay fixed during the run; the completed handler enables them
                    // again, including after a failure caught inside worker_DoWork.
                    DisableControl();
                    // DoWork runs on a pool thread, while ProgressChanged and RunWorkerCompleted
                    // are raised back on the window's thread.
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.WorkerReportsProgress = true;
                    backgroundWorker.DoWork += worker_DoWork;
                    backgroundWorker.ProgressChanged += worker_ProgressChanged;
                    backgroundWorker.RunWorkerCompleted += (s, args) => EnableControl();
                    backgroundWorker.RunWorkerAsync();
                }
            }
            //if it isn't selected
            else
            {
                // The list is empty, so focus goes to Browse.
                MessageBox.Show("Please select PDF file to Encrypt", "Select PDF files", MessageBoxButton.OK);
                BrowsePDF.Focus();
            }
        }

        /// <summary>
        /// Handle DoWork event of BackgroundWorker
        /// do work of encrypting Given PDF file
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // progresscount counts pages handled across the run and starts at 1, so the first
            // report is already above zero; progressdeno first counts PDF entries and later holds
            // the page count.
            int progress = 0, progresscount = 1;
            int progressdeno = 0, nonpdfcount = 0;
            string pdfDest = ConfigurationSettings.AppSettings.Get("EncryptDestinationPath");
            // The folder is checked again on the worker; on failure it returns before any
            // progress, and RunWorkerCompleted still fires.
            if (!Directory.Exists(Path.GetDirectoryName(pdfDest)))
            {
                MessageBox.Show("Please select valid Destination Folder and file", "Select Destination Folder", MessageBoxButton.OK);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    //enable controls if error occured
                    this.EnableControl();
                    btnChangeDestinationPath.Focus();
                });
                return;
            }

            ProgressMessage = "Encrypt process started...";
            try
            {
                foreach (string filename in lbxPDF.Items)
                {
                    // Entries of fewer than three characters make Substring throw, and that
                    // exception ends up in the catch below.
                    if (filename.Substring(filename.Length - 3, 3).ToLower() != "pdf")
                    {
                        // E.g. 'C:\docs\scan.PDF' ends in 'PDF', lowercases to 'pdf' and counts,
                        // while 'C:\docs\scan.txt' stops the loop here.
                        nonpdfcount++;
                        break;
                    }
                    else
                    {
                        progressdeno++;
                    }
                }

                // Encryption runs only when every listed entry passed the check and at least one
                // did.
                if(nonpdfcount==0 && progressdeno>0)
                {
	                foreach (string filename in lbxPDF.Items)
	                {
			            // A source that cannot be opened or parsed throws here and is reported by
			            // the catch below.
			            PdfReader reader = new PdfReader(filename);
			            
					    Document document = new Document();
					    // Browse keeps a single file in the list, so pdfDest is written once.
					    PdfWriter writer = PdfWriter.GetInstance(document, new FileStream(pdfDest, FileMode.Create));
						// The password opens the file with only copying granted; the library picks a
						// random owner password, and the key is AES 128-bit.
						writer.SetEncryption(PdfWriter.ENCRYPTION_AES_128, Password, null, PdfWriter.ALLOW_COPY);
					    
					    // The document has to be open before any page is added through the writer.
					    document.Open();
					    document.SetPageSize(iTextSharp.text.PageSize.Ledger.Rotate());
					    // Imported pages are drawn onto this direct content layer of the new file.
					    PdfContentByte cb = writer.DirectContent;
					    
					    int n = reader.NumberOfPages;
					    int pageIndex = 0;
			            // From here the divisor is this file's page count, so percentages describe
			            // pages rather than files.
			            progressdeno = n;
					    //add pages to new encrypted file
					    while (pageIndex < n)
					    {
			                // E.g. with 4 pages the reports are 1*100/4=25, then 50, 75 and 100,
			                // each sent before its page is copied; integer division makes a 3-page
			                // file report 33, 66 and 100.
			                progress = progresscount * 100 / progressdeno;
			                (sender as BackgroundWorker).ReportProgress(progress);
			                // This adds 50 ms per page, so a 20-page file takes at least one more
			                // second.
			                Thread.Sleep(50);
			                
					        pageIndex++;
					        // pageIndex is incremented first because PdfReader numbers pages from
					        // 1, and the size is set before NewPage so the new page takes the
					        // source page's rotated size.
					        document.SetPageSize(reader.GetPageSizeWithRotation(pageIndex));
					        document.NewPage();
					        PdfImportedPage page = writer.GetImportedPage(reader, pageIndex);
					        int rotation = reader.GetPageRotation(pageIndex);
					        if(rotation == 90 | rotation == 270)
					        {
					            // The matrix (0,-1,1,0,0,h) sends a point (x,y) to (y, h-x): with
					            // h = 612, (0,0) lands at (0,612) and (612,0) at (0,0), turning
					            // the page a quarter turn and lifting it back into view.
					            cb.AddTemplate(page, 0,-1f,1f, 0, 0, reader.GetPageSizeWithRotation(pageIndex).Height);
					        }
					        else
					        {
					            // Every other rotation, 0 included, copies the page unchanged with
					            // the identity matrix.
					            cb.AddTemplate(page, 1f, 0, 0, 1f, 0, 0);
					        }
					        progresscount++;
					    }
					    // Closing the document writes out the finished encrypted file; the reader
					    // is closed after the last page has been imported.
					    document.Close();
			            reader.Close();
	                }
	                // This is set before the final report so the label shows it together with
	                // 100%.
	                ProgressMessage = "Encrypt process completed successfully. You can find Encrypted pdf on path: " + System.Configuration.ConfigurationSettings.AppSettings.Get("EncryptDestinationPath");
			        (sender as BackgroundWorker).ReportProgress(100);
			        Thread.Sleep(50);
                }
                else
                    MessageBox.Show("Please select PDF file to Encrypt", "Select PDF files", MessageBoxButton.OK);
            }
            catch (Exception ex) { MessageBox.Show("Encrypt process failed: " + ex.Message, "Encrypt PDF", MessageBoxButton.OK); }
        }

        /// <summary>
        /// Handles the ProgressChanged event of the worker control.
        /// Show progress and message on Window
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.ProgressBarForProgress.Value = e.ProgressPercentage;
            this.lblSuccessMessage.Content = ProgressMessage;
        }
        
        /// <summary>
        /// Disable Controls
        /// </summary>
        private void DisableControl()
        {
            btnChangeDestinationPath.IsEnabled = false;
            BrowsePDF.IsEnabled = false;
            txtdestinationPath.IsEnabled = false;
            EncryptPDFbtn.IsEnabled = false;
            txtPassword.IsEnabled = false;
        }
		
        /// <summary>
        /// Enable Controls
        /// </summary>
        private void EnableControl()
        {
            btnChangeDestinationPath.IsEnabled = true;
            BrowsePDF.IsEnabled = true;
            txtdestinationPath.IsEnabled = true;
            EncryptPDFbtn.IsEnabled = true;
            txtPassword.IsEnabled = true;
        }

        /// <summary>
        /// User can Change Destination Path of selected directory
        /// </summary>
        private void btnChangeDestinationPath_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openDestinationFileDialog = new OpenFileDialog();
            openDestinationFileDialog.Multiselect = false;
            // With CheckFileExists off, a new file name can be typed in as the destination.
            openDestinationFileDialog.CheckFileExists = false;
            openDestinationFileDialog.Filter = "pdf files (*.pdf)|*.pdf|All files (*.*)|*.*";
            // The dialog opens at the current destination only when that folder exists; otherwise
            // it uses its own default location.
            if (!string.IsNullOrEmpty(txtdestinationPath.Text) && Directory.Exists(Path.GetDirectoryName(txtdestinationPath.Text)))
            {
                openDestinationFileDialog.InitialDirectory = Path.GetDirectoryName(txtdestinationPath.Text);
                openDestinationFileDialog.FileName = Path.GetFileName(txtdestinationPath.Text);

            }
            bool? boolResult = openDestinationFileDialog.ShowDialog();
            if (boolResult.HasValue && boolResult.Value)
                foreach (String fileName in openDestinationFileDialog.FileNames)
                {
                    txtdestinationPath.Text = Path.GetFullPath(fileName);
                    // The path is stored in the setting as well as the text box because the
                    // Encrypt click and worker_DoWork read the setting.
                    System.Configuration.ConfigurationSettings.AppSettings.Set("EncryptDestinationPath", Path.GetFullPath(fileName));

                }
        }
    }
}
