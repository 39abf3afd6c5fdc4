// Stand-in: iTextSharp.LGPLv2.Core, the served port of iTextSharp, has no PdfCopy.AddDocument(PdfReader).
// This extension hands on to the port: it imports every page of the reader and adds it to the copy, in order.
namespace iTextSharp.text.pdf
{
    public static class PdfCopyExtensions
    {
        public static void AddDocument(this PdfCopy copy, PdfReader reader)
        {
            for (int page = 1; page <= reader.NumberOfPages; page++)
            {
                copy.AddPage(copy.GetImportedPage(reader, page));
            }
        }
    }
}
