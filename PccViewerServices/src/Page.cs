using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Globalization;

namespace PccViewerServices
{
    /// <summary>
    /// Contains the pages in a document
    /// </summary>
    public class Page
    {
        private ServiceLocator serviceLocator;
        
        public Document Document { get; private set; }

        /// <summary>
        /// 0 for first page, 1 for second, etc
        /// </summary>
        public int ZeroBasedPageNumber { get; private set; }

        public bool VectorOutputDesired { get; set; }

        object mutex = new object();

        /// <summary>
        /// Each Page builds its own Document from the ID and tag, so two Page objects for the same
        /// document share nothing in memory, only the result cache.
        /// </summary>
        public Page(ServiceLocator serviceLocator, string documentID, int zeroBasedPageNumber, string uniqueIdentifier = null, bool vectorOutputDesired = false)
        {
            this.serviceLocator = serviceLocator;

            Document = new Document(serviceLocator, documentID, uniqueIdentifier);
            this.ZeroBasedPageNumber = zeroBasedPageNumber;
            VectorOutputDesired = vectorOutputDesired;
        }

        public string GetAttributes()
        {
            string attributes;

            string extension = "png";
            // SVG is used only when the document has vector content and the caller asked for it;
            // otherwise attributes are taken from the PNG intermediate page.
            if (Document.CheckDocumentforVectorContent() && VectorOutputDesired)
            {
                extension = "svg";
            }

            // Only a request for the first page starts background conversion, so viewers that open
            // later pages first get no look-ahead.
            if (ZeroBasedPageNumber == 0)
            {
                // This will start a background thread that makes available as many
                // intermediate pages as it can as quickly as possible
                Document.BeginMakingIntermediatePagesAvailable(extension);
            }

            // The attributes file name depends on the extension, so PNG and SVG attributes are
            // cached separately.
            string requestedFileName = serviceLocator.ResultCache.GetPageAttributesFileName(this, extension);
            using (Stream fileStream = serviceLocator.ResultCache.OpenFileIfAvailable(requestedFileName))
            {
                if (fileStream != null)
                {
                    using (TextReader textReader = new StreamReader(fileStream))
                    {
                        attributes = textReader.ReadToEnd();
                    }

                    return attributes;
                }
            }

            // If we don't have the cached attribute file, then we
            // have to make it available
            string intermediatePageFileName = MakeIntermediatePageAvailable(extension);
            string escapedIntermediatePageFileName = HttpUtility.UrlEncode(intermediatePageFileName);
            // The "u" prefix is placed directly before the escaped local path of the intermediate
            // page when it is passed to the imaging service.
            string requestUriString = "/Page/q/0/Attributes?DocumentID=u" + escapedIntermediatePageFileName + Document.ImagingServiceParameters;
            attributes = serviceLocator.PccProxyServer.IssueRequest(requestUriString);

            // Save the attributes in a file in the cache folder so that we can
            // reuse them later without making another trip to the imaging service
            // or having to make the intermediate page again.
            try
            {
                // OpenOrCreate does not truncate, so if a longer file already exists its trailing
                // bytes remain after the new text.
                using (Stream fileStream = new FileStream(requestedFileName, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    using (TextWriter textWriter = new StreamWriter(fileStream))
                    {
                        textWriter.Write(attributes);
                    }
                }
            }
            catch
            {
            }

            return attributes;
        }

        private string MakeIntermediatePageAvailable(string extension)
        {
            string requestUriString = String.Empty;
            string filePath;
            string alternateFilePath = String.Empty;

            // If we don't have the intermediate page (output of the convertor),
            // then we have to make it available. In some cases it is going to
            // take a while, so the caller is going to have to ask for it more than
            //  once before it is available.

            filePath = serviceLocator.ResultCache.GetIntermediatePageFileName(this, extension);
            if (serviceLocator.ResultCache.FileIsAvailable(filePath))
            {
                return filePath;
            }

            bool intermediatePageIsComing = false;
            // Looks at this page and up to five earlier pages; if any of their intermediate files
            // exist, or the search reaches before page 0, conversion is taken to be under way and
            // worth waiting for.
            for (int pagesIterator = 0; pagesIterator <= 5; pagesIterator++)
            {
                int earlierZeroBasedPageNumber = this.ZeroBasedPageNumber - pagesIterator;
                if (earlierZeroBasedPageNumber < 0)
                {
                    intermediatePageIsComing = true;
                    break;
                }

                Page newPage = new Page(serviceLocator, Document.DocumentID, earlierZeroBasedPageNumber, Document.UniqueIdentifierTag);
                string iPageFilePath = serviceLocator.ResultCache.GetIntermediatePageFileName(newPage, extension);

                if (File.Exists(iPageFilePath))
                {
                    intermediatePageIsComing = true;
                    break;
                }
            }

            alternateFilePath = serviceLocator.ResultCache.GetAlternateIntermediatePageFileName(this, extension);

            if (intermediatePageIsComing)
            {
                // Each pass sleeps 100 ms, so the wait is about 1.5 seconds, or about 3 seconds
                // for the first page.
                int count = 15;
                if (ZeroBasedPageNumber == 0)
                {
                    // If it's the first page, use a higher count because
                    // the first one may take a while.
                    count = 30;
                }

                for (int i = 0; i < count; i++)
                {
                    if (serviceLocator.ResultCache.FileIsAvailable(filePath))
                    {
                        // Maybe some other thread created the file that we're wanting.
                        return filePath;
                    }
                    // The alternate name is the target this method gives the converter, so a file
                    // there may come from another request for the same page.
                    if (serviceLocator.ResultCache.FileIsAvailable(alternateFilePath))
                    {
                        return alternateFilePath;
                    }
                    Thread.Sleep(100);
                    // We'll wait a little bit and hope for the intermediate page to come into existance
                }
            }

            // An existing PNG page is served in place of a missing SVG one rather than starting a
            // new vector conversion.
            if (extension.Equals("svg"))
            {
                string iPageFilePath = serviceLocator.ResultCache.GetIntermediatePageFileName(this, "png");
                if (serviceLocator.ResultCache.FileIsAvailable(iPageFilePath))
                {
                    return iPageFilePath;
                }
            }

            // Either this is the first time for this document/page, or the cache has expired.
            // We have to make it.
            string sourceDocumentUriString = Document.MakeSourceDocumentAvailable();

            requestUriString = "/convert2swf?source=" + HttpUtility.UrlEncode(sourceDocumentUriString) +
                "&target=" + HttpUtility.UrlEncode(alternateFilePath) +
                "&pages=" + (ZeroBasedPageNumber + 1).ToString();

            if (extension.Equals("svg"))
            {
                requestUriString += this.Document.ImagingServiceParameters;
            }

            // Failures of the conversion request are swallowed; whether the result file exists
            // decides what happens next.
            try
            {
                serviceLocator.PccProxyServer.IssueRequest(requestUriString);
            }
            catch
            {
            }

            if (serviceLocator.ResultCache.FileIsAvailable(alternateFilePath))
            {
                return alternateFilePath;
            }
            else
            {
                // A failed SVG conversion falls back to PNG once; a failed PNG conversion ends in
                // the exception below.
                if (extension.Equals("svg"))
                {
                    return this.MakeIntermediatePageAvailable("png");
                }
            }

            throw new ArgumentException("File cannot be created: " + alternateFilePath);
        }

        public Stream GetPage(string requestedFileType)
        {
            if ("svg" != requestedFileType && "swf" != requestedFileType)
            {
                throw new ArgumentException("Unacceptable value", "requestedFileType");
            }
            if ("svg" == requestedFileType && false == this.Document.CheckDocumentforVectorContent())
            {
                throw new ArgumentException("Document does not support", "requestedFileType");
            }

            if (ZeroBasedPageNumber == 0)
            {
                // Both branches start background conversion with the requested type, "swf" or
                // "svg".
                if ("svg" != requestedFileType)
                {
                    // This will start a background thread that makes available as many
                    // intermediate pages as it can as quickly as possible
                    Document.BeginMakingIntermediatePagesAvailable(requestedFileType);
                }
                else
                {
                    Document.BeginMakingIntermediatePagesAvailable("svg");
                }
            }

            string fileName = MakeIntermediatePageAvailable(requestedFileType);

            // The caller owns the returned stream and must dispose it.
            Stream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            return fileStream;
        }

        public Stream GetScaledPage(double scale, string requestedFileType)
        {
            if ("jpeg" != requestedFileType && "png" != requestedFileType)
            {
                throw new ArgumentException("Unacceptable value", "requestedFileType");
            }

            if (ZeroBasedPageNumber == 0)
            {
                // This will start a background thread that makes available as many
                // intermediate pages as it can as quickly as possible
                Document.BeginMakingIntermediatePagesAvailable("png");
            }

            string filePath = serviceLocator.ResultCache.GetScaledPageFileName(this, scale, requestedFileType);
            Stream fileStream = serviceLocator.ResultCache.OpenFileIfAvailable(filePath);
            if (fileStream != null)
            {
                return fileStream;
            }

            // We have to scale-image
            string intermediatePageFileName = MakeIntermediatePageAvailable("png");
            string escapedIntermediatePageFileName = HttpUtility.UrlEncode(intermediatePageFileName);
            string escapedScaledImageFileName = HttpUtility.UrlEncode(filePath);
            // The intermediate page holds a single page, so "pages" is always 1; the scale goes
            // over in percent, e.g. 0.5 becomes 50.
            string format = "/convert2swf?source={0}&target={1}&pages={2}&scale={3}";

            // The invariant culture keeps a decimal scale such as 12.5 written with a dot on any
            // server locale.
            string requestUriString = string.Format(
                CultureInfo.InvariantCulture,
                format,
                escapedIntermediatePageFileName,
                escapedScaledImageFileName,
                1,
                scale * 100);

            // No result check follows: if the service does not produce the file, opening it throws
            // FileNotFoundException.
            serviceLocator.PccProxyServer.IssueRequest(requestUriString);

            fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

            return fileStream;
        }

        public Stream GetTile(double scale, int x, int y, int width, int height, string requestedFileType)
        {
            if ("jpeg" != requestedFileType && "png" != requestedFileType)
            {
                throw new ArgumentException("Unacceptable value", "requestedFileType");
            }
            
            if (ZeroBasedPageNumber == 0)
            {
                // This will start a background thread that makes available as many
                // intermediate pages as it can as quickly as possible
                Document.BeginMakingIntermediatePagesAvailable("png");
            }

            string filePath = serviceLocator.ResultCache.GetTileFileName(this, scale, x, y, width, height, requestedFileType);
            Stream stream = serviceLocator.ResultCache.OpenFileIfAvailable(filePath);
            if (stream != null)
            {
                return stream;
            }

            // We have to make-tile
            string intermediatePageFileName = MakeIntermediatePageAvailable("png");
            string escapedIntermediatePageFileName = HttpUtility.UrlEncode(intermediatePageFileName);
            string escapedTileFileName = HttpUtility.UrlEncode(filePath);
            // The tile spec is scale in percent, then x, y, width and height, e.g. scale 2 at 0,0
            // of 256x256 gives "200,0,0,256,256".
            string requestUriString = "/convert2swf?source=" + escapedIntermediatePageFileName +
                "&target=" + escapedTileFileName +
                "&pages=" + 1 +
                "&maketile=" + (scale * 100).ToString(CultureInfo.InvariantCulture) + "," +
                                 x.ToString() + "," +
                                 y.ToString() + "," +
                                 width.ToString() + "," +
                                 height.ToString();

            serviceLocator.PccProxyServer.IssueRequest(requestUriString);
            stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

            return stream;
        }
    }
}
