/*
 * Builds the cache and temp file paths used for documents and their pages, and opens cached files
 * for reading. Most names sit in the configured temp folder and begin with the document's
 * UniqueIdentifierTag and DocumentID, followed by a fixed suffix; page-level names add the
 * one-based page number. Because the names are deterministic, separate Document instances with the
 * same tag and ID share one set of cache and marker files. The two availability checks cope with
 * files that other threads are still creating or writing.
 */
using System.IO;
using System.Threading;

namespace PccViewerServices
{
    // files are read through a stream opened by
    // the ResultCache facility. 
    public class ResultCache
    {
        private ServiceLocator serviceLocator;
        public ResultCache(ServiceLocator serviceLocator)
        {
            this.serviceLocator = serviceLocator;
        }

        /// <summary>
        /// Returns an open, non-empty read stream that the caller must dispose, or null. A missing
        /// file returns null at once. An empty file or a failed open is retried up to three times
        /// with 100 ms pauses, so a file still being written can be picked up shortly afterwards.
        /// Opening with FileShare.Read fails while another handle holds the file for writing, which
        /// counts as a failed open.
        /// </summary>
        public Stream OpenFileIfAvailable(string fileName)
        {
            int retries = 3;

            if (!File.Exists(fileName))
            {
                return null;
            }

            // Three tries, each followed by a 100 ms sleep, make about 300 ms in the worst case
            // before null is returned.
            for (; retries > 0; --retries)
            {
                try
                {
                    FileStream stream
                        = new FileStream(
                                fileName,
                                FileMode.Open,
                                FileAccess.Read,
                                FileShare.Read);

                    if (stream.Length > 0)
                    {
                        // return the successfully opened stream to the caller.
                        return stream;
                    }

                    // retry if zero bytes. It can not be a valid stream.
                    stream.Close();
                    Thread.Sleep(100);
                    continue;
                }
                catch
                {
                    // supress exception, file may be created after catch by another
                    // thread and can then be successfully opened.
                }

                Thread.Sleep(100);
            }

            return null;
        }

        /// <summary>
        /// True only when the file exists and can be opened for reading right now; unlike
        /// OpenFileIfAvailable there is no retry, and an empty file counts as available.
        /// </summary>
        public bool FileIsAvailable(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return false;
            }

            try
            {
                using (new FileStream(
                        fileName,
                        FileMode.Open,
                        FileAccess.Read,
                        FileShare.Read))
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// DocumentID is only a file name, so the path stays directly in the temp folder; it
        /// carries no UniqueIdentifierTag, so documents with the same ID but different tags share
        /// this upload path.
        /// </summary>
        public string GetTempSourceDocumentFileName(Document document)
        {
            // a temp source document is uploaded through a POST request as a bytestream
            // the bytestream is copied into a file
            string fileName
                = Path.Combine(
                    serviceLocator.ApplicationConfig.TempFolder,
                    document.DocumentID);

            return fileName;
        }

        /// <summary>
        /// Document uses this when it has no DocumentFolder of its own.
        /// </summary>
        public string GetSourceDocumentFileName(Document document)
        {
            string fileName
                = Path.Combine(
                    serviceLocator.ApplicationConfig.DocumentFolder,
                    document.DocumentID);

            return fileName;
        }

        /// <summary>
        /// Written by CreateSourceDocument after the copy completes, and polled by
        /// MakeSourceDocumentAvailable.
        /// </summary>
        public string GetSourceDocumentUploadedMarkerFileName(Document document)
        {
            string fileName
                = Path.Combine(
                    serviceLocator.ApplicationConfig.TempFolder,
                    document.UniqueIdentifierTag + document.DocumentID + "_SourceUploadedMarker.txt");

            return fileName;
        }

        /// <summary>
        /// Plain-text integer written and read by GetAttributes_PageCount at confidence 50.
        /// </summary>
        public string GetEstimatedPageCountFileName(Document document)
        {
            string fileName
                = Path.Combine(
                    serviceLocator.ApplicationConfig.TempFolder,
                    document.UniqueIdentifierTag + document.DocumentID + "_EstimatedPageCount.txt");

            return fileName;
        }

        /// <summary>
        /// Read before the estimate; its value counts as confidence 100.
        /// </summary>
        public string GetActualPageCountFileName(Document document)
        {
            string fileName
                = Path.Combine(
                    serviceLocator.ApplicationConfig.TempFolder,
                    document.UniqueIdentifierTag + document.DocumentID + "_ActualPageCount.txt");

            return fileName;
        }

        /// <summary>
        /// The conversion target given to the proxy; with tag "x_" and ID "a.pdf" it is
        /// x_a.pdf_Intermediate.png, while page names add the page number, as in
        /// x_a.pdf_Intermediate_1.png.
        /// </summary>
        public string GetIntermediatePageFileNameTemplate(Document document, string extension)
        {
            string fileName
                = Path.Combine(
                    serviceLocator.ApplicationConfig.TempFolder,
                    document.UniqueIdentifierTag + document.DocumentID + "_Intermediate." + extension);
            return fileName;
        }

        /// <summary>
        /// Page numbers in names are one-based, so ZeroBasedPageNumber 0 with extension png ends in
        /// _Intermediate_1.png.
        /// </summary>
        public string GetIntermediatePageFileName(Page page, string extension)
        {
            string fileName
                = Path.Combine(
                    serviceLocator.ApplicationConfig.TempFolder,
                    page.Document.UniqueIdentifierTag + page.Document.DocumentID 
                        + "_Intermediate_"
                        + (page.ZeroBasedPageNumber + 1).ToString()
                        + "." + extension);

            return fileName;
        }

        /// <summary>
        /// Same numbering as the intermediate name but with "_Alternate_" in its place, so both
        /// files can exist for one page and extension.
        /// </summary>
        public string GetAlternateIntermediatePageFileName(Page page, string extension)
        {
            string fileName
                = Path.Combine(
                    serviceLocator.ApplicationConfig.TempFolder,
                    page.Document.UniqueIdentifierTag + page.Document.DocumentID
                        + "_Alternate_"
                        + (page.ZeroBasedPageNumber + 1).ToString()
                        + "." + extension);

            return fileName;
        }

        /// <summary>
        /// With tag "x_", ID "a.pdf" and extension "svg" this gives
        /// x_a.pdf_svg_IntermediateGenerationMarker.txt; BeginMakingIntermediatePagesAvailable
        /// creates it and deletes it when conversion fails.
        /// </summary>
        public string GetIntermediatePageGenerationMarkerFileName(Document document, string extension)
        {
            string fileName
                = Path.Combine(
                    serviceLocator.ApplicationConfig.TempFolder,
                    document.UniqueIdentifierTag + document.DocumentID + "_" + extension + "_IntermediateGenerationMarker.txt");

            return fileName;
        }

        /// <summary>
        /// Separate for each extension and page, so ZeroBasedPageNumber 2 with svg ends in
        /// _PageAttributes_svg_3.txt.
        /// </summary>
        public string GetPageAttributesFileName(Page page, string extension)
        {
            string fileName
                = Path.Combine(
                    serviceLocator.ApplicationConfig.TempFolder,
                    page.Document.UniqueIdentifierTag + page.Document.DocumentID
                        + "_PageAttributes_" + extension + "_"
                        + (page.ZeroBasedPageNumber + 1).ToString() + ".txt");

            return fileName;
        }

        /// <summary>
        /// Each scale gets its own file; scale 1.5 on the first page as png ends in
        /// _ScaledPage_1_1.5.png, with the decimal separator following the current culture.
        /// </summary>
        public string GetScaledPageFileName(Page page, double scale, string extension)
        {
            string fileName
                = Path.Combine(
                    serviceLocator.ApplicationConfig.TempFolder,
                    page.Document.UniqueIdentifierTag + page.Document.DocumentID
                    + "_ScaledPage_"
                    + (page.ZeroBasedPageNumber + 1).ToString()
                    + "_" + scale.ToString()
                    + "." + extension);

            return fileName;
        }

        /// <summary>
        /// Every tile parameter is part of the name, so a file matches only an identical page,
        /// scale, rectangle and type; page 0, scale 2, x 0, y 256, 256 by 256, jpg ends in
        /// _Tile_1_2_0_256_256_256.jpg.
        /// </summary>
        public string GetTileFileName(
            Page page,
            double scale,
            int x,
            int y,
            int width,
            int height,
            string requestedFileType)
        {
            string fileName
                = Path.Combine(
                    serviceLocator.ApplicationConfig.TempFolder,
                    page.Document.UniqueIdentifierTag + page.Document.DocumentID
                    + "_Tile_"
                    + (page.ZeroBasedPageNumber + 1).ToString()
                    + "_" + scale.ToString()
                    + "_" + x.ToString()
                    + "_" + y.ToString()
                    + "_" + width.ToString()
                    + "_" + height.ToString()
                    + "." + requestedFileType);

            return fileName;
        }

        /// <summary>
        /// Holds the JSON reply cached by GetAttributes_DocumentContentType.
        /// </summary>
        public string GetDocumentContentType(Document document)
        {
            string fileName
                = Path.Combine(
                    serviceLocator.ApplicationConfig.TempFolder,
                    document.UniqueIdentifierTag + document.DocumentID + "_DocumentContentType.txt");

            return fileName;
        }

        public string GetDocumentPageCount(Document document)
        {
            string fileName
                = Path.Combine(
                    serviceLocator.ApplicationConfig.TempFolder,
                    document.UniqueIdentifierTag + document.DocumentID + "_DocumentPageCount.txt");

            return fileName;
        }

        /// <summary>
        /// Holds the combined page count and content type JSON; both attribute methods in Document
        /// read it, and GetAttributes_PageCountDocumentContentType writes it.
        /// </summary>
        public string GetDocumentPageCountContentType(Document document)
        {
            string fileName
                = Path.Combine(
                    serviceLocator.ApplicationConfig.TempFolder,
                    document.UniqueIdentifierTag + document.DocumentID + "_DocumentPageCount_ContentType.txt");

            return fileName;
        }
    }
}
