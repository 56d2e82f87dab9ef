// Stand-in for the MoonPdfLib viewer, which no package registry here serves. It holds only the
// members BatteryStudio calls: it checks that a file is a PDF and shows its name at the current
// zoom; it renders no pages.
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace MoonPdfLib
{
    public enum ViewType { SinglePage, Facing }

    public class MoonPdfPanel : ContentControl
    {
        private readonly TextBlock nameBlock = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        private double zoom = 1;

        public MoonPdfPanel()
        {
            Content = nameBlock;
        }

        public ViewType ViewType { get; set; }

        public void OpenFile(string path)
        {
            byte[] head = new byte[4];
            using (FileStream fs = File.OpenRead(path))
            {
                if (fs.Read(head, 0, 4) < 4 || Encoding.ASCII.GetString(head) != "%PDF")
                    throw new InvalidDataException(Path.GetFileName(path) + " is not a PDF file.");
            }
            nameBlock.Text = Path.GetFileName(path);
            Zoom(zoom);
        }

        public void ZoomIn()
        {
            Zoom(zoom * 1.25);
        }

        public void ZoomOut()
        {
            Zoom(zoom / 1.25);
        }

        public void Zoom(double factor)
        {
            zoom = factor;
            nameBlock.FontSize = 12 * zoom;
        }

        public void ZoomToHeight()
        {
            Zoom(Math.Max(ActualHeight / 100, 0.1));
        }
    }
}
