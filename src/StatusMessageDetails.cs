/*
 * A window that shows the fields of one log record (ID, severity, log name, time and message) and
 * lets the user step to the previous or next row. UpdateData copies the fields out of a RecordLog,
 * keeps that RecordLog for later navigation and sets the Previous/Next button states. showData
 * pushes the copied fields into the text blocks. It runs when the window loads and again after
 * each navigation click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime;

namespace NORLEVEL
{
    /// <summary>
    /// Interaction logic for StatusMessageDetails.xaml
    /// </summary>
    public partial class StatusMessageDetails : System.Windows.Window
    {
        string logID = null;
        string time = null;
        string severity = null;
        string logName = null;
        string descr = null;       
        int rowno;
        RecordLog rl = null;

        public StatusMessageDetails()
        {
            InitializeComponent();
        }

        public StatusMessageDetails(RecordLog recordlog)
        {
            InitializeComponent();
            // The fields are copied before the window is shown, and Window_Loaded displays them.
            UpdateData(recordlog);

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            showData();
        }

        public void UpdateData(RecordLog recordlog)
        {
                rl = recordlog;

                logID = rl.logID;
                time = rl.time;
                severity = rl.severity;
                logName = rl.logName;
                descr = rl.desc;
                rowno = rl.rowNo;
               
            
            EnableDisableNavigationButtons();
        }

        private void showData()
        {
            TextBlockSL.Text = logID;
            TextBlockSEV.Text = severity;
            TextBlockLN.Text = logName;
            TextBlockTS.Text = time;
            TextBlockMSG.Text = descr;


        }

        private void EnableDisableNavigationButtons()
        {
            // Row 0 is the first row, so there is nothing before it.
            if (rowno == 0)
            {
                Previous_Button.IsEnabled = false;
            }
            else
            {
                Previous_Button.IsEnabled = true;
            }

            // maxRowCount - 1 is the last index; with maxRowCount 5, rowno 4 disables Next.
            if (rowno == rl.maxRowCount - 1)
            {
                Next_Button.IsEnabled = false;
            }
            else
            {
                Next_Button.IsEnabled = true;
            }
        }

        private void btnNxt_Click(object sender, EventArgs e)
        {
            EnableDisableNavigationButtons();
            rl.firstTym = false;
            // Asks the RecordLog for the following row; showData then displays whatever fields are
            // cached at that point.
            rl.SendDataToChildForm(rowno + 1);
            showData();
            

        }


        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnPrevious_Click(object sender, EventArgs e)
        {

            EnableDisableNavigationButtons();
            rl.firstTym = false;
            rl.SendDataToChildForm(rowno - 1);
            showData();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
            }

            else if (e.Key == Key.Return)
            {
                // Return closes the window only while the close button is enabled.
                if (close.IsEnabled)
                {
                    Close();
                }
            }
        }

        private void StatusMessageDetails_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking keeps the window on top, and the Deactivated handler clears that again.
            this.Topmost = true;
        }

        private void StatusMessageDetails_Deactivated(object sender, EventArgs e)
        {
            this.Topmost = false;
        }

        private void StatusMessageDetails_Closed(object sender, EventArgs e)
        {
        }

        
    }
    
}
