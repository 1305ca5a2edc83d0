/*
 * Represents one source document for the viewer services and drives its conversion through the
 * proxy server, keeping results as files whose paths come from ResultCache. PrepareForViewing
 * chooses an output extension and calls BeginMakingIntermediatePagesAvailable. That method writes
 * a per-extension marker file under a lock, then starts a background task that asks the proxy to
 * convert the source and afterwards fetches page count and content type. The attribute methods try
 * the in-memory DocumentAttributes first, then cached text files, then the proxy, and write proxy
 * replies back to the cache. When web upload is enabled, CreateSourceDocument stores the uploaded
 * file plus a marker that MakeSourceDocumentAvailable polls for before any conversion or query can
 * use the source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Script.Serialization;
using Thread = System.Threading.Thread;

namespace PccViewerServices
{
    public class Document
    {
        /// <summary>
        /// Supplies the configuration, the ResultCache path builder and the proxy server; every
        /// cache path and remote call in this class goes through it.
        /// </summary>
        private ServiceLocator serviceLocator;

        /// <summary>
        /// Only the file-name part of the ID passed to the constructor; any directory part goes to
        /// DocumentFolder instead, and cache file names are built from this value.
        /// </summary>
        public string DocumentID { get; private set; }

        /// <summary>
        /// Starts with the DocumentAttributes defaults and is replaced whole each time a JSON
        /// attribute reply is parsed; a content type of "none" is what the other methods test for
        /// as not yet known.
        /// </summary>
        public DocumentAttributes DocumentInformation { get; private set; }

        /// <summary>
        /// When non-empty, the source file is read from here rather than from the configured
        /// document folder; the constructor sets it only to a full path checked to lie inside that
        /// folder.
        /// </summary>
        public string DocumentFolder { get; set; }

        /// <summary>
        /// Prefix for every tagged cache file name, so documents with the same ID but different
        /// identifiers get separate cache files; it is either empty or ends with an underscore.
        /// </summary>
        public string UniqueIdentifierTag { get; private set; }

        /// <summary>
        /// Appended as is to the end of the conversion query string, with no separator or encoding
        /// added; a non-empty value also makes an svg conversion create the png marker.
        /// </summary>
        public string ImagingServiceParameters { get; set; }

        /// <summary>
        /// A mutex for synchronizing operations on this document.
        /// </summary>
        private object mutex = new object();
        /// <summary>
        /// Splits documentID into a file name and an optional folder, so "sub/a.pdf" gives
        /// DocumentID "a.pdf" and a DocumentFolder under the configured document folder. A
        /// uniqueIdentifier of "abc" becomes the tag "abc_", "abc_" is kept unchanged, and null or
        /// empty gives an empty tag.
        /// </summary>
        public Document(ServiceLocator serviceLocator, string documentID, string uniqueIdentifier = null)
        {
            this.serviceLocator = serviceLocator;
            DocumentID = Path.GetFileName(documentID);

            string folderName = Path.GetDirectoryName(documentID);
            if (!string.IsNullOrEmpty(folderName))
            {
                // Set only when documentID has a directory part; otherwise DocumentFolder stays
                // null and MakeSourceDocumentAvailable falls back to the configured folder.
                DocumentFolder = ResolveDocumentFolder(folderName);
            }

            DocumentInformation = new DocumentAttributes();

            if (!string.IsNullOrEmpty(uniqueIdentifier))
            {
                // LastIndexOf equals Length - 1 only when the last character is an underscore, so
                // no second underscore is added.
                if (uniqueIdentifier.LastIndexOf('_') == uniqueIdentifier.Length - 1)
                {
                    UniqueIdentifierTag = uniqueIdentifier;
                }
                else
                {
                    UniqueIdentifierTag = uniqueIdentifier + "_";
                }
            }
            else
            {
                UniqueIdentifierTag = string.Empty;
            }
        }

        /// <summary>
        /// Resolves folderName against the configured document folder, or against the current
        /// directory when none is configured, and throws for any result outside it. Both paths are
        /// made absolute and stripped of trailing separators so they compare alike. With base
        /// C:\docs, "sub" gives C:\docs\sub and passes, while "..\other" gives C:\other and throws
        /// ArgumentException.
        /// </summary>
        private string ResolveDocumentFolder(string folderName)
        {
            char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string configuredFolder = serviceLocator.ApplicationConfig.DocumentFolder;
            string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(configuredFolder) ? "." : configuredFolder).TrimEnd(separators);
            string fullFolder = Path.GetFullPath(Path.Combine(baseFolder, folderName)).TrimEnd(separators);

            // The separator appended before StartsWith stops a sibling such as C:\docs2 from
            // matching the base C:\docs; both comparisons ignore case.
            if (!fullFolder.Equals(baseFolder, StringComparison.OrdinalIgnoreCase)
                && !fullFolder.StartsWith(baseFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new System.ArgumentException("Value must name a location inside the document folder.", "documentID");
            }

            return fullFolder;
        }

        /// <summary>
        /// Sets every property except UniqueIdentifierTag, which stays null in this form, so cache
        /// names built from it begin with the ID alone.
        /// </summary>
        public Document(ServiceLocator serviceLocator)
        {
            this.serviceLocator = serviceLocator;
            DocumentID = Guid.Empty.ToString("D");
            DocumentFolder = string.Empty;
            DocumentInformation = new DocumentAttributes();
            ImagingServiceParameters = string.Empty;
        }

        /// <summary>
        /// Starts converting the source into intermediate pages with the given extension, at most
        /// once while its marker file exists, and returns without waiting for the result.
        /// MakeSourceDocumentAvailable runs first on the calling thread, so with uploads enabled
        /// this call can block for up to 30 seconds, or throw TimeoutException, before any marker
        /// is written.
        /// </summary>
        public void BeginMakingIntermediatePagesAvailable(string extension)
        {
            string sourceDocumentFileName = MakeSourceDocumentAvailable();

            // There is one marker per document tag, ID and extension, so swf, svg and png
            // conversions are tracked separately.
            string markerFileName
                = serviceLocator.ResultCache.GetIntermediatePageGenerationMarkerFileName(this, extension);

            // The lock is held only while checking for the existence of the marker file
            // and if it doesn't exist, creating it.  The lock is then released and
            // whether or not the marker file was created, we return without waiting for the
            // intermediate pages to be created.  This way, the handling of pages is deferred
            // until a later call to TryGetPage, which may wait until the intermediate
            // pages are available before proceeding.
            lock (mutex)
            {
                if (File.Exists(markerFileName))
                {
                    return;
                }

                // The marker is written before the conversion starts. Any later call, in this or
                // another instance, sees it and returns, until a failed conversion below deletes it.
                using (new FileStream(markerFileName, FileMode.OpenOrCreate, FileAccess.Write))
                {
                }

                // For svg with extra imaging parameters, the png marker is created as well, so a
                // later png request for this document returns at once instead of starting its own
                // conversion; the extension comparison is case-sensitive.
                if (!string.IsNullOrEmpty(ImagingServiceParameters) && extension.Equals("svg"))
                {
                    string markerFileName_PngIntermediate
                        = serviceLocator.ResultCache.GetIntermediatePageGenerationMarkerFileName(this, "png");

                    if (!File.Exists(markerFileName_PngIntermediate))
                    {
                        using (new FileStream(markerFileName_PngIntermediate, FileMode.OpenOrCreate, FileAccess.Write))
                        {
                        }
                    }
                }
            }

            // Runs on the thread pool. On failure the marker is deleted, so that a later call
            // starts the conversion again.
            Action makeIntermediatesAction = () =>
            {
                string intermediatePageFileNameTemplate
                    = serviceLocator.ResultCache.GetIntermediatePageFileNameTemplate(this, extension);

                // Source and target paths are URL-encoded because they go into the query string,
                // and ImagingServiceParameters follows them unchanged.
                string requestParameters
                    = "/convert2swf?enterprise=3"
                    + "&source=" + HttpUtility.UrlEncode(sourceDocumentFileName)
                    + "&target=" + HttpUtility.UrlEncode(intermediatePageFileNameTemplate)
                    + ImagingServiceParameters;

                try
                {
                    // IssueRequest blocks this task until the proxy replies, so page count and
                    // content type are fetched only after a conversion request that did not throw.
                    serviceLocator.PccProxyServer.IssueRequest(requestParameters);

                    // Generate the content type file for preview
                    GetAttributes_PageCountDocumentContentType(100);
                }
                catch
                {
                    // Any exception from either the conversion or the attribute fetch removes only
                    // this extension's marker; a png marker created alongside an svg marker is not
                    // deleted here.
                    File.Delete(markerFileName);
                }
            };

            // The task is neither stored nor awaited, so callers learn about progress only through
            // the marker and cache files.
            System.Threading.Tasks.Task intermediatesTask
                = new System.Threading.Tasks.Task(makeIntermediatesAction);

            intermediatesTask.Start();
        }

        /// <summary>
        /// Flash gets swf pages. Html5 gets svg only when the caller supports vector output and the
        /// content type text mentions svg, and png otherwise. The vector check may itself read the
        /// source and call the proxy before any conversion starts.
        /// </summary>
        public void PrepareForViewing(ViewerType viewerType, bool supportsVector = false)
        {
            // ===============================================================
            // This is the main point of entry to begin converting a document.
            // ===============================================================
            switch (viewerType)
            {
                case ViewerType.Flash:
                    BeginMakingIntermediatePagesAvailable("swf");
                    break;

                case ViewerType.Html5:
                    // supportsVector is tested first, so the content-type lookup and its proxy
                    // call happen only for callers that can use vector output.
                    if (supportsVector && CheckDocumentforVectorContent())
                    {
                        BeginMakingIntermediatePagesAvailable("svg");
                    }
                    else
                    {
                        BeginMakingIntermediatePagesAvailable("png");
                    }

                    break;
            }
        }

        /// <summary>
        /// Returns the path the proxy should read. Without web upload this is DocumentFolder plus
        /// DocumentID, or the configured document folder plus DocumentID, returned at once without
        /// checking that the file exists. With web upload it is always the temp-folder path,
        /// returned once CreateSourceDocument's marker appears.
        /// </summary>
        public string MakeSourceDocumentAvailable()
        {
            string fileName = string.Empty;
            if (!string.IsNullOrEmpty(DocumentFolder))
            {
                fileName = Path.Combine(DocumentFolder, DocumentID);
            }
            else
            {
                fileName = serviceLocator.ResultCache.GetSourceDocumentFileName(this);
            }

            // When uploads are enabled, the folder path computed above is discarded.
            if (!serviceLocator.ApplicationConfig.WebUpLoadSourceFile)
            {
                return fileName;  
            }

            fileName = serviceLocator.ResultCache.GetTempSourceDocumentFileName(this);

            // check to see if the source document has already been uploaded
            string markerFileName
                = serviceLocator.ResultCache.GetSourceDocumentUploadedMarkerFileName(this);

            // try for 30 seconds, this configuration should be based on the file size uploaded.
            int timeOutCount = 300;

            // 300 tries with a 100 ms sleep each give the 30-second limit; the marker is checked
            // before sleeping, so an already finished upload returns immediately.
            for (int attempt = 0; attempt < timeOutCount; ++attempt)
            {
                if (File.Exists(markerFileName))
                {
                    return fileName;
                }

                Thread.Sleep(100);
            }

            // Reached only if the marker never appears within the time allowed; nothing is deleted
            // or reset, so a later call waits again.
            throw new System.TimeoutException("The source document is not available.");
        }

        /// <summary>
        /// Returns JSON with pageCount and pageCountConfidence, where 100 means an actual count and
        /// 50 an estimate. A cached actual count is read first. A desired confidence above 50 that
        /// it does not meet triggers a totalpages request. Otherwise a cached estimate is tried,
        /// then a fastpgcnt request. For example, desired 30 with no cache files skips the actual
        /// request, finds no estimate, asks for fastpgcnt and returns confidence 50.
        /// </summary>
        public string GetAttributes_PageCount(int desiredPageCountConfidence)
        {
            if ((desiredPageCountConfidence < 0) || (desiredPageCountConfidence > 100))
            {
                throw new System.ArgumentException("Value must be between 0 and 100, inclusive.", "desiredPageCountConfidence"); 
            }

            // Make a local copy of the source document, since we need to access it directly, similar to both the estimatedPageCount and actualPageCount
            string inputFileName = MakeSourceDocumentAvailable();

            // -1 means no count yet; even a desired confidence of 0 is above -1, so without a
            // cached actual count an estimate is always fetched.
            int pageCount = -1;
            int currentPageCountConfidence = -1;

            // Look for the actual file first
            string actualPageCountFileName = serviceLocator.ResultCache.GetActualPageCountFileName(this);
            using (Stream actualPageCountStream = serviceLocator.ResultCache.OpenFileIfAvailable(actualPageCountFileName))
            {
                if (actualPageCountStream != null)
                {
                    using (TextReader reader = new StreamReader(actualPageCountStream))
                    {
                        string text = reader.ReadLine();

                        // Convert.ToInt32 throws FormatException on non-numeric text and returns 0
                        // for a null line.
                        pageCount = Convert.ToInt32(text);
                        currentPageCountConfidence = 100;
                    }
                }
            }

            // Determine if we need a 100% confidence page count
            if ((currentPageCountConfidence < desiredPageCountConfidence) && (desiredPageCountConfidence > 50))
            {
                // Reached only when desired is 51 to 100 and no actual count was cached; a desired
                // value of exactly 50 goes to the estimate path instead.
                string requestParameters
                    = "/convert2swf?totalpages&source=" + HttpUtility.UrlEncode(inputFileName);

                string pageCountText = serviceLocator.PccProxyServer.IssueRequest(requestParameters);

                pageCount = Convert.ToInt32(pageCountText);
                currentPageCountConfidence = 100;

                // save the actual page count to the cache as a text file so we don't have to make the service request again
                try
                {
                    // Write failures are swallowed; the count is still returned, and a later call
                    // simply asks the proxy again.
                    using (TextWriter writer = new StreamWriter(actualPageCountFileName))
                    {
                        writer.Write(pageCount);
                    }
                }
                catch
                {
                }
            }

            // Determine if we need a 50% confidence page count
            if (currentPageCountConfidence < desiredPageCountConfidence)
            {
                // Reached only when the desired confidence is 50 or less and no actual count was
                // cached, because every other path above leaves the confidence at 100.
                string estimatedPageCountFileName = serviceLocator.ResultCache.GetEstimatedPageCountFileName(this);
                using (Stream estimatedPageCountStream = serviceLocator.ResultCache.OpenFileIfAvailable(estimatedPageCountFileName))
                {
                    if (estimatedPageCountStream != null)
                    {
                        using (TextReader reader = new StreamReader(estimatedPageCountStream))
                        {
                            string text = reader.ReadLine();

                            pageCount = Convert.ToInt32(text);
                            currentPageCountConfidence = 50;
                        }
                    }
                }

                // A usable cached estimate gives 50, which meets every desired value that can get
                // here, so this request runs only when no estimate file could be read.
                if (currentPageCountConfidence < desiredPageCountConfidence)
                {
                    string requestParameters
                        = "/convert2swf?fastpgcnt&source=" + HttpUtility.UrlEncode(inputFileName);

                    string pageCountText = serviceLocator.PccProxyServer.IssueRequest(requestParameters);

                    pageCount = Convert.ToInt32(pageCountText);
                    currentPageCountConfidence = 50;

                    // save the estimated page count to the cache as a text file so we don't have to make the service request again
                    try
                    {
                        using (TextWriter writer = new StreamWriter(estimatedPageCountFileName))
                        {
                            writer.Write(pageCount);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            string returnValue
                = "{"
                + "\"pageCount\":" + pageCount.ToString() + ","
                + "\"pageCountConfidence\":" + currentPageCountConfidence.ToString()
                + "}";

            // Only the two count fields are updated; content type and format keep their previous
            // values.
            DocumentInformation.PageCount = pageCount;
            DocumentInformation.PageCountConfidence = currentPageCountConfidence;

            return returnValue;
        }

        /// <summary>
        /// Stores an uploaded source once. The data file is written completely before the marker,
        /// so the polling in MakeSourceDocumentAvailable never sees the marker for a partial file.
        /// A failed copy deletes the partial file, so that the upload can be tried again. CreateNew
        /// throws IOException while another upload of the same file is being written.
        /// </summary>
        public void CreateSourceDocument(Stream stream)
        {
            string markerFileName = serviceLocator.ResultCache.GetSourceDocumentUploadedMarkerFileName(this);

            // An existing marker means a complete copy is already stored, so the new stream is
            // ignored and left unread.
            if (File.Exists(markerFileName))
            {
                return;
            }

            string tempSourceFileName
                = serviceLocator.ResultCache.GetTempSourceDocumentFileName(this);

            // FileShare.None keeps other readers and writers out until the copy finishes.
            using (Stream fileStream
                = new FileStream(tempSourceFileName, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                try
                {
                    stream.CopyTo(fileStream);
                }
                catch
                {
                    // The handle is closed before the delete so that it no longer holds the file;
                    // the using block disposing it again afterwards has no further effect.
                    fileStream.Dispose();
                    File.Delete(tempSourceFileName);
                    throw;
                }
            }

            // Reached only after the full copy succeeded; CreateNew throws IOException if another
            // call has already written the marker.
            using (new FileStream(markerFileName, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
            }
        }

        /// <summary>
        /// When the content type is already known, this returns just that string, not JSON.
        /// Otherwise it tries the content-type cache file, then the combined page-count and
        /// content-type cache file, then the proxy, replacing DocumentInformation from whichever
        /// JSON it uses and caching a proxy reply. MakeSourceDocumentAvailable runs before any
        /// cache check, so with uploads enabled even a cache hit waits for the upload marker.
        /// </summary>
        public string GetAttributes_DocumentContentType()
        {
            if (DocumentInformation.DocumentContentType != "none")
            {
                return DocumentInformation.DocumentContentType;
            }

            string requestContentType = string.Empty;

            string inputFileName = MakeSourceDocumentAvailable();

            string cachedDocumentContentTypeFileName
                = serviceLocator.ResultCache.GetDocumentContentType(this);

            using (Stream documentContentTypeStream = serviceLocator.ResultCache.OpenFileIfAvailable(cachedDocumentContentTypeFileName))
            {
                if (documentContentTypeStream != null)
                {
                    using (TextReader reader = new StreamReader(documentContentTypeStream))
                    {
                        requestContentType = reader.ReadToEnd();
                        // The cached file holds the full JSON reply, so all of DocumentInformation
                        // is replaced, page count included.
                        DocumentInformation = GetJsonDocumentAttributes(requestContentType);
                        return requestContentType;
                    }
                }
            }

            // A cached combined reply also carries the content type, so it is accepted whatever
            // its page count confidence.
            string cachedDocumentPageCountContentTypeFileName 
                = serviceLocator.ResultCache.GetDocumentPageCountContentType(this);

            using (Stream documentPageCountContentTypeStream = serviceLocator.ResultCache.OpenFileIfAvailable(cachedDocumentPageCountContentTypeFileName))
            {
                if (documentPageCountContentTypeStream != null)
                {
                    using (TextReader reader = new StreamReader(documentPageCountContentTypeStream))
                    {
                        requestContentType = reader.ReadToEnd();

                        DocumentInformation = GetJsonDocumentAttributes(requestContentType);
                        return requestContentType;
                    }
                }
            }

            string requestParameters
                = "/Document/q/Attributes/DocumentContentType"
                + "?DocumentID=u" + HttpUtility.UrlEncode(inputFileName);

            requestContentType = serviceLocator.PccProxyServer.IssueRequest(requestParameters);

            // Parsing happens before caching, so a reply that fails to parse throws here and is
            // never written to the cache file.
            DocumentInformation = GetJsonDocumentAttributes(requestContentType);

            try
            {
                using (TextWriter writer = new StreamWriter(cachedDocumentContentTypeFileName))
                {
                    writer.Write(requestContentType);
                }

            }
            catch
            {
            }

            return requestContentType;
        }

        /// <summary>
        /// Returns the combined attribute JSON, aiming to meet desiredPageCountConfidence.
        /// In-memory attributes are reused only when the content type is known, the page count is
        /// positive and the confidence is high enough; they are then re-serialised, so the text
        /// lists every DocumentAttributes property. For example, PageCount 12 with confidence 50
        /// satisfies a request for 50 but not for 100. Otherwise the cache file is tried, then the
        /// proxy, whose reply is stored.
        /// </summary>
        public string GetAttributes_PageCountDocumentContentType(int desiredPageCountConfidence)
        {
            if ((DocumentInformation.DocumentContentType != "none") 
                && DocumentInformation.PageCount > 0 
                && DocumentInformation.PageCountConfidence >= desiredPageCountConfidence)
            {
                var ser = new JavaScriptSerializer();
                return ser.Serialize(DocumentInformation);
            }

            string requestContentType = string.Empty;

            string cachedDocumentPageCountContentTypeFileName
                = serviceLocator.ResultCache.GetDocumentPageCountContentType(this);

            using (Stream documentPageCountContentTypeStream = serviceLocator.ResultCache.OpenFileIfAvailable(cachedDocumentPageCountContentTypeFileName))
            {
                if (documentPageCountContentTypeStream != null)
                {
                    using (TextReader reader = new StreamReader(documentPageCountContentTypeStream))
                    {
                        requestContentType = reader.ReadToEnd();

                        DocumentInformation = GetJsonDocumentAttributes(requestContentType);

                        // A cached reply below the desired confidence still replaces
                        // DocumentInformation before falling through to the proxy, whose reply
                        // replaces it again.
                        if (DocumentInformation.PageCountConfidence >= desiredPageCountConfidence)
                        {
                            return requestContentType;
                        }
                    }
                }
            }

            // Unlike GetAttributes_DocumentContentType, the source is made available only on a
            // cache miss.
            string inputFileName = MakeSourceDocumentAvailable();

            string requestParameters
                = "/Document/q/Attributes/PageCount_DocumentContentType"
                + "?DocumentID=u" + HttpUtility.UrlEncode(inputFileName) + "&desiredPageCountConfidence=" + desiredPageCountConfidence.ToString();

            requestContentType = serviceLocator.PccProxyServer.IssueRequest(requestParameters);

            DocumentInformation = GetJsonDocumentAttributes(requestContentType);

            try
            {
                using (TextWriter writer = new StreamWriter(cachedDocumentPageCountContentTypeFileName))
                {
                    writer.Write(requestContentType);
                }
            }
            catch
            {
            }
            return requestContentType;
        }

        /// <summary>
        /// True when the content type text contains "svg" anywhere, case-sensitively. When the type
        /// is not yet known, the whole JSON reply from GetAttributes_DocumentContentType is
        /// searched, so "svg" in any field counts; when it is known, only the content type string
        /// is searched.
        /// </summary>
        public bool CheckDocumentforVectorContent()
        {
            string requestContentType = string.Empty;

            if (DocumentInformation.DocumentContentType == "none")
            {
                requestContentType = GetAttributes_DocumentContentType();
            }
            else
            {
                requestContentType = DocumentInformation.DocumentContentType;
            }

            if (!requestContentType.Contains("svg"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a fresh DocumentAttributes from a JSON object. Keys are matched
        /// case-insensitively through ToLower, unknown keys are ignored, and absent keys keep the
        /// constructor defaults. The (int) unboxing needs JavaScriptSerializer to have produced an
        /// int, so a fractional number or one too large for int throws InvalidCastException.
        /// </summary>
        internal DocumentAttributes GetJsonDocumentAttributes(string jsonAttributes)
        {
            var returnValue = new DocumentAttributes();
            var ser = new JavaScriptSerializer();
            // JavaScriptSerializer turns a JSON object into a Dictionary<string, object>, whose
            // entries enumerate as KeyValuePair<string, object>.
            var attributes = ser.DeserializeObject(jsonAttributes) as System.Collections.ICollection;

            foreach (KeyValuePair<string, object> keyValue in attributes)
            {
                switch (keyValue.Key.ToLower())
                {
                    case "attributeversion":
                        returnValue.AttributeVersion = (int)keyValue.Value;
                        break;
                    case "pagecount":
                        returnValue.PageCount = (int)keyValue.Value;
                        break;
                    case "pagecountconfidence":
                        returnValue.PageCountConfidence = (int)keyValue.Value;
                        break;
                    case "documentcontenttype":
                        returnValue.DocumentContentType = keyValue.Value.ToString();
                        break;
                    case "documentformat":
                        returnValue.DocumentFormat = keyValue.Value.ToString();
                        break;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Used by PrepareForViewing: Flash maps to swf, and Html5 maps to svg or png.
        /// </summary>
        public enum ViewerType
        {
            Html5,
            Flash,
        }
    }
}
