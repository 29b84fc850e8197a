using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace NORLEVEL
{
    /// <summary>
    /// Interaction logic for FetchURL.xaml.
    /// Lists the image files in the document_root of the AMC service's web server (named in ..\bin\AMC_Service)
    /// and gives the http(s) URL of the chosen one in strURLISO and nameISO.
    /// </summary>
    public partial class FetchURL : UserControl
    {
        #region Declaration

        /// <summary>
        /// URL of the chosen image file; empty while none is chosen.
        /// </summary>
        public static string strURLISO = string.Empty;

        /// <summary>
        /// File name of the chosen image file; empty while none is chosen.
        /// </summary>
        public static string nameISO = string.Empty;

        private Button actionButton;
        private bool actionButtonEnabled;
        private TextBox urlTextBox;
        private string baseURL = string.Empty;

        #endregion Declaration

        #region Constructor

        /// <summary>
        /// BootTextImage and FirmwareUpgrade: the action button (Start, Apply) is enabled while a file is chosen.
        /// The saved URL list (add and save buttons, grid) is left to the window, which disables it while ISO is chosen.
        /// </summary>
        public FetchURL(int targetID, Button actionButton, Button addButton, Button saveButton, DataGrid imageGrid)
        {
            this.actionButton = actionButton;
            InitializeComponent();
            LoadImageFiles();
        }

        /// <summary>
        /// USBRedirection: the URL of the chosen file is written into the URL text box when writeURL is true.
        /// </summary>
        public FetchURL(TextBox urlTextBox, bool writeURL)
        {
            if (writeURL)
                this.urlTextBox = urlTextBox;
            InitializeComponent();
            LoadImageFiles();
        }

        #endregion Constructor

        #region Image files

        /// <summary>
        /// Reads the AMC service configuration file (lines of "key value", as the windows' GetISOPath() read it):
        /// document_root is the folder listed; the first listening_ports entry ("[address:]port", "s" for https)
        /// gives the scheme and port of the URL, the host being that address or else the local host name.
        /// </summary>
        private void LoadImageFiles()
        {
            strURLISO = string.Empty;
            nameISO = string.Empty;

            string exe_path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string fileName = Path.GetFullPath(Path.Combine(exe_path, "..", "bin", "AMC_Service"));
            if (!File.Exists(fileName))
            {
                ShowMessage(string.Format(Global.rmLookup.GetString("FetchURL_ConfigNotFound"), fileName));
                return;
            }

            Dictionary<string, string> dict = new Dictionary<string, string>();
            using (StreamReader sr = new StreamReader(fileName))
            {
                while (!sr.EndOfStream)
                {
                    string[] splits = sr.ReadLine().Split(new char[] { ' ' }, 2);
                    if (splits.Length == 2)
                    {
                        dict[splits[0].Trim()] = splits[1].Trim();
                    }
                }
            }

            string isoFolderPath;
            if (!dict.TryGetValue("document_root", out isoFolderPath) || !Directory.Exists(isoFolderPath))
            {
                ShowMessage(string.Format(Global.rmLookup.GetString("FetchURL_FolderNotFound"), isoFolderPath, fileName));
                return;
            }

            string host = Dns.GetHostName();
            string scheme = "http";
            string port = string.Empty;
            string listeningPorts;
            if (dict.TryGetValue("listening_ports", out listeningPorts))
            {
                string entry = listeningPorts.Split(',')[0].Trim();
                scheme = entry.EndsWith("s") ? "https" : "http";
                entry = entry.TrimEnd('s', 'r');
                int colon = entry.LastIndexOf(':');
                if (colon > 0 && entry.Substring(0, colon) != "0.0.0.0" && entry.Substring(0, colon) != "[::]")
                    host = entry.Substring(0, colon);
                port = ":" + entry.Substring(colon + 1);
            }
            baseURL = scheme + "://" + host + port + "/";

            string[] files = Directory.GetFiles(isoFolderPath);
            Array.Sort(files);
            foreach (string file in files)
            {
                imageFiles_Combobox.Items.Add(Path.GetFileName(file));
            }
            if (files.Length == 0)
                ShowMessage(string.Format(Global.rmLookup.GetString("FetchURL_NoImageFiles"), isoFolderPath));

            Log.Trace("FetchURL: " + files.Length + " image file(s) in '" + isoFolderPath + "', served at " + baseURL);
        }

        private void ShowMessage(string message)
        {
            Log.Trace("FetchURL: " + message);
            statusMessageTextBlock.Text = message;
            statusMessageTextBlock.Visibility = Visibility.Visible;
        }

        private void imageFiles_Combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (imageFiles_Combobox.SelectedIndex >= 0)
            {
                nameISO = imageFiles_Combobox.SelectedItem.ToString();
                strURLISO = baseURL + Uri.EscapeDataString(nameISO);
            }
            else
            {
                nameISO = string.Empty;
                strURLISO = string.Empty;
            }
            imageURL_Textblock.Text = strURLISO;

            if (urlTextBox != null)
                urlTextBox.Text = strURLISO;
            if (actionButton != null)
                actionButton.IsEnabled = imageFiles_Combobox.SelectedIndex >= 0;
        }

        /// <summary>
        /// The window enables the control when ISO is chosen and disables it when the saved URL list is:
        /// the action button then follows the chosen file, and gets back its state when the list is chosen again.
        /// </summary>
        private void FetchURL_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (actionButton == null)
                return;

            if (IsEnabled)
            {
                actionButtonEnabled = actionButton.IsEnabled;
                actionButton.IsEnabled = imageFiles_Combobox.SelectedIndex >= 0;
            }
            else
                actionButton.IsEnabled = actionButtonEnabled;
        }

        #endregion Image files
    }
}
