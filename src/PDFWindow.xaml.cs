/*
 * Shows a PDF in a MoonPdfLib panel. The path given to the constructor is opened when the window's
 * Loaded event fires, and a file dialog can replace it later. _isLoaded records whether the most
 * recent open succeeded; the zoom-in, zoom-out and normal-size buttons act only when it is true.
 */
using Microsoft.Win32;
using MoonPdfLib;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BatteryStudio
{
    /// <summary>
    /// PDFWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PDFWindow : Window
    {
        /// <summary>
        /// Left unset when the constructor gets a null or empty path, but Window_Loaded passes it
        /// to LoadFile regardless.
        /// </summary>
        public string pdfPath;
        /// <summary>
        /// True only when the last OpenFile call returned without an exception.
        /// </summary>
        bool _isLoaded = false;
        public PDFWindow(string path)
        {
            InitializeComponent();
            if (!string.IsNullOrEmpty(path))
            {
                this.pdfPath = path; 
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The file is opened at Loaded rather than in the constructor.
            LoadFile(pdfPath);
        }

        public void LoadFile(string path)
        {
            
            try
            {
                this.moonPdfPanel.OpenFile(path);
                _isLoaded = true;
            }
            catch (Exception ex)
            {
                // A failed open clears the flag even if an earlier file had loaded, so the guarded
                // zoom buttons stop acting.
                _isLoaded = false; 
                MessageBox.Show(ex.Message, (string)Application.Current.Resources["CSPrompt"], MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void FileButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            // ShowDialog returns a nullable bool; only true means a file was chosen, and
            // cancelling keeps the current document.
            if(ofd.ShowDialog() == true)
            {
                LoadFile(ofd.FileName);
            }
        }

        private void ZoomInButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
                this.moonPdfPanel.ZoomIn();
        }

        private void ZoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
                this.moonPdfPanel.ZoomOut();
        }

        private void NormalButton_Click(object sender, RoutedEventArgs e)
        {
            // A zoom factor of 1 restores the normal size.
            if (_isLoaded)
                this.moonPdfPanel.Zoom(1);
        }

        private void FitToHeightButton_Click(object sender, RoutedEventArgs e)
        {
            // This button and the view-type buttons below act without checking _isLoaded.
            this.moonPdfPanel.ZoomToHeight();
        }

        private void FacingButton_Click(object sender, RoutedEventArgs e)
        {
            this.moonPdfPanel.ViewType = ViewType.Facing;
        }

        private void SinglePageButton_Click(object sender, RoutedEventArgs e)
        {
            this.moonPdfPanel.ViewType = ViewType.SinglePage;
        }
    }
}
