/*
 * Holds attribute values parsed from the proxy's JSON replies; the default content type "none" and
 * page count 0 are the values Document treats as not yet known.
 */
namespace PccViewerServices
{
    public class DocumentAttributes
    {
        public int AttributeVersion { get; set; }

        public int PageCount { get; set; }

        public int PageCountConfidence { get; set; }

        public string DocumentContentType { get; set; }

        public string DocumentFormat { get; set; }

        public DocumentAttributes()
        {
            PageCount = 0;
            PageCountConfidence = 0;
            DocumentContentType = "none";
            DocumentFormat = "unknown";
            AttributeVersion = 0;
        }
    }
}
