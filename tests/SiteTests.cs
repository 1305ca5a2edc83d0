using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using ProjectEnterprise;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The stand-in, the site in fastcgi-mono-server4 and nginx, as the README's start command runs
    /// them, with a 3-page PDF (whose page tree claims 4) in the site's document folder.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        public const string Address = "http://127.0.0.1:8080/";
        public readonly string SiteRoot = Path.Combine(Host.RepositoryRoot, "ProjectEnterprise", "src");
        public readonly string DocumentFileName;
        private readonly Process[] processes;

        public SiteFixture()
        {
            DocumentFileName = Path.Combine(SiteRoot, "Documents", "site-test.pdf");
            Host.WritePdf(DocumentFileName, 3, 4);
            Directory.CreateDirectory(Path.Combine(SiteRoot, "Temp"));

            string site = Path.GetDirectoryName(SiteRoot);
            processes = new[]
            {
                Host.StartImagingService(),
                Host.Start("fastcgi-mono-server4", "/applications=/:" + SiteRoot + " /socket=tcp:127.0.0.1:9000"),
                Host.Start("nginx", "-p " + site + "/ -c " + site + "/nginx.conf -g \"daemon off;\""),
            };
            // The first request compiles the pages.
            Host.WaitUntil(() => Host.Get(Address).Status == HttpStatusCode.OK, 120);
        }

        public void Dispose()
        {
            foreach (Process process in processes)
            {
                Host.Stop(process);
            }
            foreach (string file in Directory.GetFiles(Path.Combine(SiteRoot, "Temp"), PrizmSample.getFileHash(DocumentFileName) + "_*"))
            {
                File.Delete(file);
            }
            File.Delete(DocumentFileName);
        }
    }

    public class SiteTests : IClassFixture<SiteFixture>
    {
        private readonly SiteFixture site;

        public SiteTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void DefaultListsTheDocumentsWithLinksToTheirFirstPageAndPageCounts()
        {
            string list = Host.Get(SiteFixture.Address).Text;

            Assert.Contains("convert.aspx?document=site-test.pdf", list);
            Assert.Contains("getfastpagecount.aspx?document=site-test.pdf", list);
            Assert.Contains("gettotalpagecount.aspx?document=site-test.pdf", list);
        }

        [Fact]
        public void GetFastPageCountAnswersTheEstimate()
        {
            var answer = Host.Get(SiteFixture.Address + "getfastpagecount.aspx?document=site-test.pdf");

            Assert.Equal("text/plain", answer.ContentType);
            Assert.Equal("4", answer.Text);
        }

        [Fact]
        public void GetTotalPageCountAnswersTheExactCount()
        {
            Assert.Equal("3", Host.Get(SiteFixture.Address + "gettotalpagecount.aspx?document=site-test.pdf").Text);
        }

        [Fact]
        public void ConvertSendsPageOneAsSwfAndThenFromTheTempCache()
        {
            var answer = Host.Get(SiteFixture.Address + "convert.aspx?document=site-test.pdf");

            Assert.Equal("application/x-shockwave-flash", answer.ContentType);
            Assert.StartsWith("FWS", answer.Text);

            string cached = Path.Combine(site.SiteRoot, "Temp", PrizmSample.getFileHash(site.DocumentFileName) + "_1.swf");
            File.WriteAllText(cached, "cached page");
            Assert.Equal("cached page", Host.Get(SiteFixture.Address + "convert.aspx?document=site-test.pdf&page=1").Text);
        }

        [Fact]
        public void LicensePassesOnTheServicesRefusal()
        {
            var answer = Host.Get(SiteFixture.Address + "License.aspx?v=1.0&iv=0a-1b-2c-3d&p=1");

            Assert.Equal(HttpStatusCode.Forbidden, answer.Status);
            Assert.Equal("This stand-in grants no licence.", answer.Text);
        }

        [Fact]
        public void PagesAnswer404ForAMissingOrUnknownDocument()
        {
            Assert.Equal(HttpStatusCode.NotFound, Host.Get(SiteFixture.Address + "gettotalpagecount.aspx").Status);
            Assert.Equal(HttpStatusCode.NotFound, Host.Get(SiteFixture.Address + "convert.aspx?document=unknown.pdf").Status);
        }
    }
}
