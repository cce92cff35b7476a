/*
 * Stamps a user-typed text diagonally across every page of the single PDF the user picks and
 * writes the result to the path stored in the WaterMarkDestinationPath setting.
 * WaterMarkPDFbtn_Click checks the list and the destination on the UI thread, copies the text and
 * the chosen colour name into fields, disables the inputs and starts a BackgroundWorker.
 * worker_DoWork opens the source with PdfStamper, draws the text under each page's content and
 * reports page percentages. worker_ProgressChanged shows those percentages with the shared
 * ProgressMessage, and RunWorkerCompleted re-enables the inputs. The destination is always read
 * from the setting, which btnChangeDestinationPath_Click updates along with the text box.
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
    using System.Windows.Documents;
    using Microsoft.Win32;
    using iTextSharp.text;
    using iTextSharp.text.pdf;

    /// <summary>
    /// Interaction logic for WaterMarkPDF.xaml
    /// </summary>
    public partial class WaterMarkPDF : Window
    {
        
        /// <summary>
        /// WaterMark PDF Constructor
        /// </summary>
        public WaterMarkPDF()
        {
            InitializeComponent();
            // Only a display of the saved path; the click handler and worker read the setting
            // again each time.
            txtdestinationPath.Text = ConfigurationSettings.AppSettings.Get("WaterMarkDestinationPath");
		}
		
        /// <summary>
        /// Written by worker_DoWork and read by worker_ProgressChanged, so each report shows
        /// whatever message was last set before it ran.
        /// </summary>
        protected string ProgressMessage = "";
        /// <summary>
        /// The stamp text, captured at click time because the worker reads this field and not the
        /// text box.
        /// </summary>
        protected string WaterMark = "";
        /// <summary>
        /// The colour name in upper case, matched by worker_DoWork against a fixed list of names.
        /// </summary>
        protected string WaterMarkColor = "";
        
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
                    // Multiselect is off, so the chosen path replaces the listed one.
                    lbxPDF.Items.Clear();
                    lbxPDF.Items.Add(Path.GetFullPath(fileName));
                }
            // This runs even when the dialog is cancelled, so the caption changes after any Browse
            // click.
            BrowsePDF.Content = "Change PDF File";
        }
		
        /// <summary>
        /// WaterMark Given PDF file
        /// </summary>
        private void WaterMarkPDFbtn_Click(object sender, RoutedEventArgs e)
        {
		    // Becomes true only after overwrite confirmation or passing path checks; every other
		    // branch starts no work.
		    bool IsReadyForWaterMarked = false;
		    
		    WaterMark = this.txtWaterMark.Text;
		    // Upper-casing makes matching case-insensitive, e.g. 'Dark Gray' becomes 'DARK GRAY',
		    // which the colour chain recognises.
		    WaterMarkColor = this.cbTextColor.Text.ToUpper();

            //If condition to check whether Select PDF is selected or not 
            if (lbxPDF.Items.Count > 0)
            {
                //if destination path file already exists
                if (File.Exists(ConfigurationSettings.AppSettings.Get("WaterMarkDestinationPath")))
                {
                    // An existing destination needs confirmation; choosing No starts nothing and
                    // moves focus to the Change button.
                    MessageBoxResult boxresult = MessageBox.Show("PDF file '" + System.Configuration.ConfigurationSettings.AppSettings.Get("WaterMarkDestinationPath") + "' already exists. Are you sure want to repalce?", "PDF file exists", System.Windows.MessageBoxButton.YesNo);
                    if (boxresult == System.Windows.MessageBoxResult.Yes)
                    {
                		IsReadyForWaterMarked = true;
                    }
                    else
                    {
                        //setting focus to the Change button
                        btnChangeDestinationPath.Focus();
                    }
                }
                //if directory is not valid
                else if (!Directory.Exists(Path.GetPathRoot(System.Configuration.ConfigurationSettings.AppSettings.Get("WaterMarkDestinationPath"))))
                {

                    // Reached when the root of the configured path does not exist, e.g.
                    // 'Q:\out\a.pdf' with no Q: drive, or when the setting is missing, since
                    // GetPathRoot of null gives null.
                    MessageBox.Show("Please select valid Destination Folder and file", "Select Destination Folder", MessageBoxButton.OK);
                    // Restores the inputs and focuses Change so a different destination can be
                    // chosen.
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
                    if (!Directory.Exists(Path.GetDirectoryName(System.Configuration.ConfigurationSettings.AppSettings.Get("WaterMarkDestinationPath"))))
                    {
                        // The root exists but a folder level is missing, e.g. 'D:\out\new\a.pdf'
                        // when only 'D:\out' exists; CreateDirectory creates every missing level.
                        Directory.CreateDirectory(Path.GetDirectoryName(System.Configuration.ConfigurationSettings.AppSettings.Get("WaterMarkDestinationPath")));
                    }
                    //start watermarking
                    IsReadyForWaterMarked = true;
                }

                if (IsReadyForWaterMarked)
                {
                    // The inputs are disabled before the worker starts so the list, text, colour
                    // and destination stay fixed; the completed handler re-enables them, including
                    // after a failure caught inside worker_DoWork.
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
                MessageBox.Show("Please select PDF file to WaterMark", "Select PDF files", MessageBoxButton.OK);
                BrowsePDF.Focus();
            }
        }

        /// <summary>
        /// Handle DoWork event of BackgroundWorker
        /// do work of watermarking Given PDF file
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // progresscount counts stamped pages and starts at 1 so the first report is above
            // zero; progressdeno first counts PDF entries and later holds the page count.
            int progress = 0, progresscount = 1;
            int progressdeno = 0, nonpdfcount = 0;
            string pdfDest = ConfigurationSettings.AppSettings.Get("WaterMarkDestinationPath");
            // The destination folder is checked again on the worker; on failure it returns before
            // any progress, and RunWorkerCompleted still fires.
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

            ProgressMessage = "WaterMark process started...";
            try
            {
                foreach (string filename in lbxPDF.Items)
                {
                    // The last three characters decide whether an entry is a PDF,
                    // case-insensitively. Any one non-PDF entry stops the check and the whole run
                    // is skipped with a message.
                    if (filename.Substring(filename.Length - 3, 3).ToLower() != "pdf")
                    {
                        // An entry shorter than three characters makes Substring throw before this
                        // point, and the catch below reports it.
                        nonpdfcount++;
                        break;
                    }
                    else
                    {
                        progressdeno++;
                    }
                }

                // Stamping runs only when no entry failed the check and at least one passed.
                if(nonpdfcount==0 && progressdeno>0)
                {
	                foreach (string filename in lbxPDF.Items)
	                {
			            // A source that cannot be opened or parsed throws here and is reported by
			            // the catch.
			            PdfReader reader = new PdfReader(filename);
			            
			            // Browse keeps a single file in the list, so pdfDest is written once.
			            PdfStamper stamper = new PdfStamper(reader,new FileStream(pdfDest, FileMode.Create));
			            
			            // Percentages now follow the pages of this file rather than the number of
			            // files.
			            progressdeno = reader.NumberOfPages;
			            for (int i = 1; i <= reader.NumberOfPages; i++)
			            {
			                // E.g. for 5 pages the reports are 1*100/5=20, then 40, 60, 80 and
			                // 100, each sent before its page is stamped; a 3-page file gives 33,
			                // 66 and 100 through integer division.
			                progress = progresscount * 100 / progressdeno;
			                (sender as BackgroundWorker).ReportProgress(progress);
			                // This adds 50 ms per page, so a 40-page file takes at least two more
			                // seconds.
			                Thread.Sleep(50);
			                
			                //WaterMarking Text
			                iTextSharp.text.Rectangle rect = reader.GetPageSizeWithRotation(i);
			
			                // Under-content is drawn beneath the page's existing content, so the
			                // stamp sits behind the page's own text and images.
			                PdfContentByte under = stamper.GetUnderContent(i);
			                // Bold Helvetica in the Cp1252 encoding, not embedded, at 40 points.
			                under.SetFontAndSize(BaseFont.CreateFont("Helvetica-Bold","Cp1252",false), 40);
			                
			                PdfGState gs = new PdfGState();
			                // A fill opacity of 0.4 makes the text partly see-through, letting the
			                // page show through it.
			                gs.FillOpacity = 0.4f;
			                under.SetGState(gs);
			                
			                // An empty name or BLACK gives black; a name outside this list sets no
			                // fill colour at all.
			                if(WaterMarkColor=="" || WaterMarkColor=="BLACK")
			                {
			                	under.SetColorFill(BaseColor.Black);
			                }
			                else if(WaterMarkColor=="BLUE")
			                {
			                	under.SetColorFill(BaseColor.Blue);
			                }
			                else if(WaterMarkColor=="CYAN")
			                {
			                	under.SetColorFill(BaseColor.Cyan);
			                }
			                else if(WaterMarkColor=="DARK GRAY")
			                {
			                	under.SetColorFill(BaseColor.DarkGray);
			                }	
			                else if(WaterMarkColor=="GRAY")
			                {
			                	under.SetColorFill(BaseColor.Gray);
			                }	
			                else if(WaterMarkColor=="GREEN")
			                {
			                	under.SetColorFill(BaseColor.Green);
			                }	
			                else if(WaterMarkColor=="LIGHT GRAY")
			                {
			                	under.SetColorFill(BaseColor.LightGray);
			                }	
			                else if(WaterMarkColor=="ORANGE")
			                {
			                	under.SetColorFill(BaseColor.Orange);
			                }
			                else if(WaterMarkColor=="PINK")
			                {
			                	under.SetColorFill(BaseColor.Pink);
			                }	
			                else if(WaterMarkColor=="RED")
			                {
			                	under.SetColorFill(BaseColor.Red);
			                }	
			                else if(WaterMarkColor=="WHITE")
			                {
			                	under.SetColorFill(BaseColor.White);
			                }	
			                else if(WaterMarkColor=="YELLOW")
			                {
			                	under.SetColorFill(BaseColor.Yellow);
			                }	
			                
			                
			                under.BeginText();
			                // The text is centred on the page's midpoint and turned 45 degrees,
			                // e.g. a 612 x 792 page puts the centre at (306, 396).
			                under.ShowTextAligned(Element.ALIGN_CENTER, WaterMark, rect.Width / 2, rect.Height / 2, 45);
			                under.EndText();			                
			                // progresscount is not reset between entries, but the single-entry
			                // list keeps it within this file's pages.
			                progresscount++;
			            }			            
			            // Closing the stamper writes the stamped copy to the destination stream.
			            stamper.Close();
	                }
	                // Set before the final report so the label shows this message together with
	                // 100%.
	                ProgressMessage = "WaterMark process completed successfully. You can find WaterMarked pdf on path: " + System.Configuration.ConfigurationSettings.AppSettings.Get("WaterMarkDestinationPath");
			        (sender as BackgroundWorker).ReportProgress(100);
			        Thread.Sleep(50);
                }
                else
                    MessageBox.Show("Please select PDF file to WaterMark", "Select PDF files", MessageBoxButton.OK);
            }
            catch (Exception ex) { MessageBox.Show("WaterMark process failed: " + ex.Message, "WaterMark PDF", MessageBoxButton.OK); }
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
            WaterMarkPDFbtn.IsEnabled = false;
            txtWaterMark.IsEnabled = false;
            cbTextColor.IsEnabled = false;
        }
		
        /// <summary>
        /// Enable Controls
        /// </summary>
        private void EnableControl()
        {
            btnChangeDestinationPath.IsEnabled = true;
            BrowsePDF.IsEnabled = true;
            txtdestinationPath.IsEnabled = true;
            WaterMarkPDFbtn.IsEnabled = true;
            txtWaterMark.IsEnabled = true;
            cbTextColor.IsEnabled = true;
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
            // The dialog starts at the current destination only when its folder exists; otherwise
            // it opens at its default location.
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
                    // Both the text box and the setting are updated because the click handler and
                    // worker_DoWork read the setting, not the box.
                    System.Configuration.ConfigurationSettings.AppSettings.Set("WaterMarkDestinationPath", Path.GetFullPath(fileName));

                }
        }
    }
}
