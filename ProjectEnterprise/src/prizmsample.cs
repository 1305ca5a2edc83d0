/*
 * Holds the sample's settings, read from an XML file on each page request, along with the helpers
 * the pages share. These resolve the requested document inside the document folder, forward
 * queries to the imaging web service and hash file contents for cache names. loadConfig parses the
 * file, expands %NAME% environment variables in path settings and fills in defaults for the
 * service address; the other methods read those fields. getServiceResponse both returns the
 * service's text and sets the caller's status and content type.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;
using System.Net;

using System.Security.Cryptography;
    
namespace ProjectEnterprise
{
    public class PrizmSample
    {
        public string documentPath;
        public string tempPath;
        public string webServiceHost;
        public string webServicePort;
        public string webServiceScheme;
        public string markupsPath;

        /// <summary>
        /// Replaces each %NAME% (letters only) with that environment variable's value, with
        /// backslashes turned into slashes; unset variables stay as written. Match indexes refer to
        /// the original string, so offset tracks how far earlier replacements have shifted it:
        /// %TEMP%/x with TEMP=C:\T becomes C:/T/x, and offset drops by 2.
        /// </summary>
        public static string inlineEnvVariables(string str)
        {
            Regex envPattern = new Regex(@"\%([A-Za-z]*)\%");
            string result = str;
            int offset = 0;

            foreach (Match m in envPattern.Matches(str))
            {
                string envvar = m.Groups[1].Value;
                string envval = System.Environment.GetEnvironmentVariable(envvar);
                if (envval != null)
                {
                    envval = envval.Replace("\\", "/");
                    result = result.Substring(0, m.Index + offset) + envval + result.Substring(m.Index + offset + m.Length);
                    offset += envval.Length - m.Length;
                }
            }

            return result;
        }

        // urlStart
        public string getUrlStart()
        {
            return webServiceScheme + "://" + webServiceHost + ":" + webServicePort;
        }

        // Helper methods.
        string getNode(XmlDocument doc, string name)
        {
            XmlNodeList list = doc.GetElementsByTagName(name);
            if (list != null && list.Count > 0)
            {
                // Only the first element with that tag counts; null marks a missing setting so
                // that loadConfig can fill in a default.
                return list[0].InnerText;
            }
            else
                return null;
        }

        // Helper methods for getting paths.
        string getPathNode(XmlDocument doc, string name, string curPath)
        {
            string path = getNode(doc, name);
            if (path == null) return null;
            path = inlineEnvVariables(path);
            path = path.Replace("\\", "/");
            // A ./ prefix is taken relative to the application folder, so ./docs becomes curPath
            // plus docs/. Every returned path ends in a slash so that file names can be appended
            // directly.
            if (path.StartsWith("./"))
                path = curPath + path.Substring(2);
            if (!path.EndsWith("/"))
                path = path + "/";
            return path;
        }

        // loadConfig
        public static PrizmSample loadConfig(string configPath, HttpRequest req)
        {
            XmlDocument doc = new XmlDocument();
            string curPath = req.PhysicalApplicationPath.Replace("\\", "/");

            if (!Path.IsPathRooted(configPath))
            {
                configPath = curPath + configPath;
            }
            // Relative config paths are resolved against the application folder; a missing or
            // malformed file makes Load throw.
            doc.Load(configPath);
            PrizmSample pConf = new PrizmSample();
            pConf.documentPath = pConf.getPathNode(doc, "DocumentPath", curPath);
            pConf.tempPath = pConf.getPathNode(doc, "TempcachePath", curPath);
            pConf.webServiceHost = pConf.getNode(doc, "WebServiceHost");
            pConf.webServicePort = pConf.getNode(doc, "WebServicePort");
            pConf.webServiceScheme = pConf.getNode(doc, "WebServiceScheme");
            pConf.markupsPath = pConf.getPathNode(doc, "MarkupsPath", curPath);

            // Set defaults if needed.
            if (pConf.webServiceHost == null)
                pConf.webServiceHost = "localhost";
            if (pConf.webServicePort == null)
                pConf.webServicePort = "18680";
            if (pConf.webServiceScheme == null)
                pConf.webServiceScheme = "http";

            return pConf;
        }

        // getDocumentFileName: the file that the request's "document" parameter names in the
        // document folder; a missing name or file answers 404 and ends the response.
        public string getDocumentFileName(HttpRequest req, HttpResponse resp)
        {
            string name = req.QueryString["document"];
            // Path.GetFileName drops any directory part of the name, so only files directly in the
            // document folder are found.
            if (name != null && File.Exists(documentPath + Path.GetFileName(name)))
                return documentPath + Path.GetFileName(name);
            resp.StatusCode = 404;
            resp.Write("Document not found");
            resp.End();
            return null;
        }

        // getServiceResponse: sends a request to the imaging service, gives its status to resp as
        // plain text and returns its text.
        public string getServiceResponse(string query, HttpResponse resp)
        {
            HttpWebResponse answer;
            try
            {
                answer = (HttpWebResponse)WebRequest.Create(getUrlStart() + query).GetResponse();
            }
            catch (WebException ex)
            {
                // Error statuses arrive as a WebException. When it carries a response, that status
                // and body are passed on; only failures with no response, such as an unreachable
                // host, are rethrown.
                answer = ex.Response as HttpWebResponse;
                if (answer == null)
                    throw;
            }
            resp.StatusCode = (int)answer.StatusCode;
            resp.ContentType = "text/plain";
            using (StreamReader reader = new StreamReader(answer.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        // getFileHash
        public static string getFileHash(string filename)
        {
            HashAlgorithm sha1 = new SHA1Managed();
            byte[] hash;
            using (Stream file = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                hash = sha1.ComputeHash(file);  // now we have our hash value
            }
            // Returns the 20-byte SHA-1 digest as hyphen-separated hex pairs, so files with equal
            // content share cache names.
            return BitConverter.ToString(hash);
        }
    }
}
