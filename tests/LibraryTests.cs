using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using PccViewerServices;
using Xunit;

namespace Tests
{
    public class ImagingServiceFixture : IDisposable
    {
        private readonly Process process = Host.StartImagingService();

        public void Dispose()
        {
            Host.Stop(process);
        }
    }

    /// <summary>
    /// Each test has its own ServiceLocator, with its document and temp folders in a new folder: a.pdf
    /// has 3 pages of 200 x 300 and a page tree that claims 4, b.txt is a raster document. Setting
    /// the service to an unreachable address shows that an answer comes from the cache.
    /// </summary>
    public class LibraryTests : IClassFixture<ImagingServiceFixture>, IDisposable
    {
        private const string Unreachable = "http://localhost:1";
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly ServiceLocator serviceLocator = new ServiceLocator();

        public LibraryTests()
        {
            serviceLocator.ApplicationConfig.DocumentFolder = Path.Combine(folder, "Documents");
            serviceLocator.ApplicationConfig.TempFolder = Path.Combine(folder, "Temp");
            Directory.CreateDirectory(serviceLocator.ApplicationConfig.TempFolder);
            Host.WritePdf(Path.Combine(folder, "Documents", "a.pdf"), 3, 4);
            File.WriteAllText(Path.Combine(folder, "Documents", "b.txt"), "text");
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        }

        private static string Read(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        private static Size ImageSize(Stream stream)
        {
            using (stream)
            using (Image image = Image.FromStream(stream))
            {
                return image.Size;
            }
        }

        [Theory]
        [InlineData("a.pdf", Document.ViewerType.Html5, true, "svg", 3)]
        [InlineData("a.pdf", Document.ViewerType.Flash, false, "swf", 3)]
        [InlineData("b.txt", Document.ViewerType.Html5, true, "png", 1)]
        public void PrepareForViewingConvertsEveryPageThenCachesTheAttributes(string documentID, Document.ViewerType viewerType, bool supportsVector, string extension, int pageCount)
        {
            Document document = new Document(serviceLocator, documentID);

            document.PrepareForViewing(viewerType, supportsVector);

            Host.WaitUntil(() => File.Exists(serviceLocator.ResultCache.GetDocumentPageCountContentType(document)));
            Assert.True(File.Exists(serviceLocator.ResultCache.GetIntermediatePageGenerationMarkerFileName(document, extension)));
            for (int page = 0; page < pageCount; page++)
            {
                Assert.True(File.Exists(serviceLocator.ResultCache.GetIntermediatePageFileName(new Page(serviceLocator, documentID, page), extension)));
            }
        }

        [Fact]
        public void PrepareForViewingStartsAFailedConversionAgain()
        {
            Document document = new Document(serviceLocator, "a.pdf");
            serviceLocator.ApplicationConfig.ImagingService = Unreachable;

            document.PrepareForViewing(Document.ViewerType.Flash);
            Host.WaitUntil(() => !File.Exists(serviceLocator.ResultCache.GetIntermediatePageGenerationMarkerFileName(document, "swf")));

            serviceLocator.ApplicationConfig.ImagingService = "http://localhost:18680";
            document.PrepareForViewing(Document.ViewerType.Flash);
            Host.WaitUntil(() => File.Exists(serviceLocator.ResultCache.GetIntermediatePageFileName(new Page(serviceLocator, "a.pdf", 2), "swf")));
        }

        [Fact]
        public void GetAttributesPageCountGivesTheEstimateUpTo50AndTheExactCountAboveEachCached()
        {
            Document document = new Document(serviceLocator, "a.pdf");
            string estimate = "{\"pageCount\":4,\"pageCountConfidence\":50}";
            string exact = "{\"pageCount\":3,\"pageCountConfidence\":100}";

            Assert.Equal(estimate, document.GetAttributes_PageCount(50));
            serviceLocator.ApplicationConfig.ImagingService = Unreachable;
            Assert.Equal(estimate, document.GetAttributes_PageCount(0));

            serviceLocator.ApplicationConfig.ImagingService = "http://localhost:18680";
            Assert.Equal(exact, document.GetAttributes_PageCount(51));
            serviceLocator.ApplicationConfig.ImagingService = Unreachable;
            Assert.Equal(exact, document.GetAttributes_PageCount(100));
        }

        [Fact]
        public void GetAttributesPageCountRefusesAConfidenceOutside0To100()
        {
            Document document = new Document(serviceLocator, "a.pdf");

            Assert.Throws<ArgumentException>(() => document.GetAttributes_PageCount(-1));
            Assert.Throws<ArgumentException>(() => document.GetAttributes_PageCount(101));
        }

        [Fact]
        public void AnUploadedSourceIsStoredOnceAndReadByTheOtherJobs()
        {
            serviceLocator.ApplicationConfig.WebUpLoadSourceFile = true;
            Document document = new Document(serviceLocator, "uploaded.pdf");
            byte[] source = File.ReadAllBytes(Path.Combine(folder, "Documents", "a.pdf"));

            MemoryStream brokenUpload = new MemoryStream(source);
            brokenUpload.Dispose();
            Assert.Throws<ObjectDisposedException>(() => document.CreateSourceDocument(brokenUpload));

            document.CreateSourceDocument(new MemoryStream(source));
            document.CreateSourceDocument(new MemoryStream(new byte[] { 1 }));

            Assert.Equal(source, File.ReadAllBytes(serviceLocator.ResultCache.GetTempSourceDocumentFileName(document)));
            Assert.Equal("{\"pageCount\":3,\"pageCountConfidence\":100}", document.GetAttributes_PageCount(100));
        }

        [Fact]
        public void GetAttributesDocumentContentTypeAnswersTheServicesJsonCachedAndSvgMeansVector()
        {
            string json = "{\"DocumentContentType\":\"svg\",\"DocumentFormat\":\"pdf\"}";

            Assert.Equal(json, new Document(serviceLocator, "a.pdf").GetAttributes_DocumentContentType());
            Assert.False(new Document(serviceLocator, "b.txt").CheckDocumentforVectorContent());

            serviceLocator.ApplicationConfig.ImagingService = Unreachable;
            Assert.Equal(json, new Document(serviceLocator, "a.pdf").GetAttributes_DocumentContentType());
            Assert.True(new Document(serviceLocator, "a.pdf").CheckDocumentforVectorContent());
        }

        [Fact]
        public void GetAttributesDocumentContentTypeCachesNoReplyThatIsNotJson()
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:18681/");
            listener.Start();
            listener.BeginGetContext(result => listener.EndGetContext(result).Response.Close(Encoding.UTF8.GetBytes("busy"), true), null);
            serviceLocator.ApplicationConfig.ImagingService = "http://localhost:18681";

            Assert.Throws<ArgumentException>(() => new Document(serviceLocator, "a.pdf").GetAttributes_DocumentContentType());
            listener.Close();

            serviceLocator.ApplicationConfig.ImagingService = "http://localhost:18680";
            Assert.Contains("\"DocumentContentType\":\"svg\"", new Document(serviceLocator, "a.pdf").GetAttributes_DocumentContentType());
        }

        [Fact]
        public void GetAttributesPageCountDocumentContentTypeAsksAgainWhenTheCachedConfidenceIsTooLow()
        {
            Assert.Contains("\"PageCount\":4,\"PageCountConfidence\":50,", new Document(serviceLocator, "a.pdf").GetAttributes_PageCountDocumentContentType(50));
            Assert.Contains("\"PageCount\":3,\"PageCountConfidence\":100,", new Document(serviceLocator, "a.pdf").GetAttributes_PageCountDocumentContentType(100));

            serviceLocator.ApplicationConfig.ImagingService = Unreachable;
            Assert.Contains("\"PageCount\":3,\"PageCountConfidence\":100,", new Document(serviceLocator, "a.pdf").GetAttributes_PageCountDocumentContentType(100));
        }

        [Fact]
        public void PageGetAttributesAnswersThePageSizeCachedPerExtensionAndPageZeroStartsTheConversion()
        {
            string size = "{\"width\":200,\"height\":300}";

            Assert.Equal(size, new Page(serviceLocator, "a.pdf", 0).GetAttributes());
            Assert.Equal(size, new Page(serviceLocator, "a.pdf", 0, null, true).GetAttributes());
            Host.WaitUntil(() => File.Exists(serviceLocator.ResultCache.GetIntermediatePageFileName(new Page(serviceLocator, "a.pdf", 2), "png")));

            serviceLocator.ApplicationConfig.ImagingService = Unreachable;
            Assert.Equal(size, new Page(serviceLocator, "a.pdf", 0).GetAttributes());
            Assert.True(File.Exists(serviceLocator.ResultCache.GetPageAttributesFileName(new Page(serviceLocator, "a.pdf", 0), "svg")));
        }

        [Fact]
        public void GetPageStreamsTheSvgOrSwfPage()
        {
            Assert.StartsWith("<svg", Read(new Page(serviceLocator, "a.pdf", 0).GetPage("svg")));
            Assert.StartsWith("FWS", Read(new Page(serviceLocator, "a.pdf", 0).GetPage("swf")));
        }

        [Fact]
        public void GetPageRefusesOtherTypesAndSvgWithoutVectorContent()
        {
            Assert.Throws<ArgumentException>(() => new Page(serviceLocator, "a.pdf", 0).GetPage("png"));
            Assert.Throws<ArgumentException>(() => new Page(serviceLocator, "b.txt", 0).GetPage("svg"));
        }

        [Fact]
        public void GetScaledPageStreamsTheScaledPageAndCachesIt()
        {
            Assert.Equal(new Size(100, 150), ImageSize(new Page(serviceLocator, "a.pdf", 0).GetScaledPage(0.5, "png")));

            serviceLocator.ApplicationConfig.ImagingService = Unreachable;
            Assert.Equal(new Size(100, 150), ImageSize(new Page(serviceLocator, "a.pdf", 0).GetScaledPage(0.5, "png")));
        }

        [Fact]
        public void GetTileStreamsTheTileAndCachesIt()
        {
            Assert.Equal(new Size(64, 32), ImageSize(new Page(serviceLocator, "a.pdf", 0).GetTile(2, 10, 20, 64, 32, "jpeg")));

            serviceLocator.ApplicationConfig.ImagingService = Unreachable;
            Assert.Equal(new Size(64, 32), ImageSize(new Page(serviceLocator, "a.pdf", 0).GetTile(2, 10, 20, 64, 32, "jpeg")));
        }

        [Fact]
        public void GetLicenseThrowsTheServicesRefusal()
        {
            WebException refusal = Assert.Throws<WebException>(() => new PrizmContentConnect(serviceLocator).GetLicense("1.0", "0a-1b-2c-3d", 1));

            Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refusal.Response).StatusCode);
        }

        [Fact]
        public void GetLicenseChecksTheVersionAndVectorFormatsBeforeAsking()
        {
            PrizmContentConnect connect = new PrizmContentConnect(serviceLocator);

            Assert.Equal("version", Assert.Throws<ArgumentException>(() => connect.GetLicense("1", "0a-1b-2c-3d", 1)).ParamName);
            Assert.Equal("initializationVector", Assert.Throws<ArgumentException>(() => connect.GetLicense("1.0", "0a-1b-2c", 1)).ParamName);
        }

        [Fact]
        public void DocumentIDsResolveInsideTheDocumentFolderOnly()
        {
            Host.WritePdf(Path.Combine(folder, "Documents", "sub", "c.pdf"), 2, 2);

            Assert.Equal("{\"pageCount\":2,\"pageCountConfidence\":100}", new Document(serviceLocator, "sub/c.pdf").GetAttributes_PageCount(100));
            Assert.Throws<ArgumentException>(() => new Document(serviceLocator, "../a.pdf"));
            Assert.Throws<ArgumentException>(() => new Document(serviceLocator, "../Documents2/a.pdf"));
        }

        [Fact]
        public void AUniqueIdentifierTagsEveryCacheNameWithOneUnderscore()
        {
            new Document(serviceLocator, "a.pdf", "viewer").GetAttributes_PageCount(100);
            Assert.True(File.Exists(Path.Combine(folder, "Temp", "viewer_a.pdf_ActualPageCount.txt")));

            serviceLocator.ApplicationConfig.ImagingService = Unreachable;
            Assert.Equal("{\"pageCount\":3,\"pageCountConfidence\":100}", new Document(serviceLocator, "a.pdf", "viewer_").GetAttributes_PageCount(100));
        }
    }
}
