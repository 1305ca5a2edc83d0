using System.Configuration;

namespace PccViewerServices
{
    /// <summary>
    /// The application's appSettings. ImagingService is prefixed to every request path, so it has
    /// no trailing slash.
    /// </summary>
    public class ApplicationConfig
    {
        public ApplicationConfig()
        {
            ImagingService = ConfigurationManager.AppSettings["ImagingService"] ?? "http://localhost:18680";
            DocumentFolder = ConfigurationManager.AppSettings["DocumentFolder"];
            TempFolder = ConfigurationManager.AppSettings["TempFolder"];

            bool webUpLoadSourceFile;
            bool.TryParse(ConfigurationManager.AppSettings["WebUpLoadSourceFile"], out webUpLoadSourceFile);
            WebUpLoadSourceFile = webUpLoadSourceFile;
        }

        public string ImagingService { get; set; }

        public string DocumentFolder { get; set; }

        public string TempFolder { get; set; }

        public bool WebUpLoadSourceFile { get; set; }
    }
}
