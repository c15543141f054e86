// Replacement for the sharpPDF library: pages holding JPEG images, written as a PDF by PDFsharp.
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace sharpPDF
{
    public class pdfDocument
    {
        readonly PdfDocument doc = new PdfDocument();

        public pdfDocument(string title, string author) { doc.Info.Title = title; doc.Info.Author = author; }

        // Sizes are in PDF points.
        public pdfPage addPage(int width, int height)
        {
            PdfPage page = doc.AddPage();
            page.Width = XUnit.FromPoint(width);
            page.Height = XUnit.FromPoint(height);
            return new pdfPage(page, width, height);
        }

        public void createPDF(string path) => doc.Save(path);
    }

    public class pdfPage
    {
        readonly PdfPage page;
        public int width { get; }
        public int height { get; }

        internal pdfPage(PdfPage page, int width, int height) { this.page = page; this.width = width; this.height = height; }

        // Draws JPEG bytes with their lower-left corner at (x, y), PDF coordinates.
        public void addImage(byte[] jpeg, int x, int y, int height, int width)
        {
            using (XGraphics g = XGraphics.FromPdfPage(page))
                g.DrawImage(XImage.FromStream(new MemoryStream(jpeg)), x, this.height - y - height, width, height);
        }
    }
}
