using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

// The site's and the library's tests start servers on the same ports, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts and ends the programs the tests run against, asks them over HTTP and writes the PDFs
    /// they read.
    /// </summary>
    public static class Host
    {
        public static readonly string RepositoryRoot
            = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

        public static Process Start(string fileName, string arguments)
        {
            return Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
        }

        public static Process StartImagingService()
        {
            Process process = Start("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImagingService.exe"));
            WaitUntil(() => Get("http://localhost:18680/").Status == HttpStatusCode.NotFound, 30);
            return process;
        }

        /// <summary>
        /// Ends the process by its id with SIGTERM, so that nginx ends its workers too.
        /// </summary>
        public static void Stop(Process process)
        {
            Start("kill", process.Id.ToString()).WaitForExit();
            process.WaitForExit(10000);
        }

        public static void WaitUntil(Func<bool> condition, int seconds = 10)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
            {
                try
                {
                    if (condition())
                    {
                        return;
                    }
                }
                catch (WebException)
                {
                }
            }
            throw new TimeoutException("Waited " + seconds + " s in vain.");
        }

        public static (HttpStatusCode Status, string ContentType, string Text) Get(string url)
        {
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)WebRequest.Create(url).GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(28591)))
            {
                return (response.StatusCode, response.ContentType, reader.ReadToEnd());
            }
        }

        /// <summary>
        /// A PDF of pages page objects of 200 x 300 whose page tree claims treeCount pages, so that
        /// the estimated and the exact page count differ.
        /// </summary>
        public static void WritePdf(string fileName, int pages, int treeCount)
        {
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n");
            pdf.Append("2 0 obj << /Type /Pages /Count " + treeCount + " >> endobj\n");
            for (int page = 0; page < pages; page++)
            {
                pdf.Append(page + 3 + " 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 200 300] >> endobj\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllText(fileName, pdf.Append("%%EOF\n").ToString());
        }
    }
}
