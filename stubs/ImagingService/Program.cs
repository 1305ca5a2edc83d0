// A stand-in for the imaging service (a document renderer that can't be had here). It answers the
// requests that both parts send, computing each answer from the files it is given, but it renders
// no page content: every page file it writes is a blank placeholder of the page's size. Its licence
// request always refuses.
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace ImagingService
{
    public class Program
    {
        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://localhost:18680/");
            listener.Start();
            Console.WriteLine("Imaging service stand-in listening on " + string.Join(" ", listener.Prefixes));

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(state => Answer(context));
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            string text;
            try
            {
                text = Handle(context.Request.Url.AbsolutePath, HttpUtility.ParseQueryString(context.Request.Url.Query));
            }
            catch (HttpException e)
            {
                context.Response.StatusCode = e.GetHttpCode();
                text = e.Message;
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 500;
                text = e.Message;
            }

            byte[] body = Encoding.UTF8.GetBytes(text);
            context.Response.ContentType = text.StartsWith("{") ? "application/json" : "text/plain";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static string Handle(string path, NameValueCollection query)
        {
            switch (path)
            {
                case "/convert2swf":
                    return Convert(query);

                case "/Document/q/Attributes/DocumentContentType":
                    return Attributes(SourceFileName(query), -1);

                case "/Document/q/Attributes/PageCount_DocumentContentType":
                    return Attributes(SourceFileName(query), int.Parse(query["desiredPageCountConfidence"]));

                case "/Page/q/0/Attributes":
                    Size size = PageFileSize(SourceFileName(query));
                    return "{\"width\":" + size.Width + ",\"height\":" + size.Height + "}";

                case "/License/ClientViewer":
                    throw new HttpException(403, "This stand-in grants no licence.");
            }

            throw new HttpException(404, "Unknown request: " + path);
        }

        private static string Convert(NameValueCollection query)
        {
            string source = query["source"];
            string target = query["target"];
            string flags = "," + query[null] + ",";

            if (flags.Contains(",fastpgcnt,"))
            {
                return new SourceDocument(source).EstimatedPageCount.ToString();
            }

            if (flags.Contains(",totalpages,"))
            {
                return new SourceDocument(source).PageCount.ToString();
            }

            if (query["scale"] != null || query["maketile"] != null)
            {
                using (Image image = Image.FromFile(Existing(source)))
                {
                    string[] tile = (query["maketile"] ?? query["scale"]).Split(',');
                    double percent = double.Parse(tile[0], CultureInfo.InvariantCulture);
                    int width = Percent(image.Width, percent);
                    int height = Percent(image.Height, percent);
                    if (tile.Length == 1)
                    {
                        Save(target, Encode(new Bitmap(image, width, height), target));
                        return "1";
                    }

                    // The scaled page is drawn shifted by x,y onto a tile of the asked size.
                    Bitmap bitmap = Blank(int.Parse(tile[3]), int.Parse(tile[4]));
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.DrawImage(image, -int.Parse(tile[1]), -int.Parse(tile[2]), width, height);
                    }
                    Save(target, Encode(bitmap, target));
                    return "1";
                }
            }

            SourceDocument document = new SourceDocument(source);
            if (query["enterprise"] != null)
            {
                // The target is a template: page N goes to its name with "_N" before the extension.
                string extension = Path.GetExtension(target);
                byte[] blankPage = document.BlankPage(target);
                for (int page = 1; page <= document.PageCount; page++)
                {
                    Save(target.Substring(0, target.Length - extension.Length) + "_" + page + extension, blankPage);
                }
                return document.PageCount.ToString();
            }

            int pageNumber = int.Parse(query["pages"]);
            if (pageNumber < 1 || pageNumber > document.PageCount)
            {
                throw new HttpException(400, "The document has no page " + pageNumber);
            }
            Save(target, document.BlankPage(target));
            return "1";
        }

        private static string Attributes(string fileName, int desiredPageCountConfidence)
        {
            SourceDocument document = new SourceDocument(fileName);
            string type = "\"DocumentContentType\":\"" + document.ContentType + "\",\"DocumentFormat\":\"" + document.Format + "\"";
            if (desiredPageCountConfidence < 0)
            {
                return "{" + type + "}";
            }

            bool exact = desiredPageCountConfidence > 50;
            return "{\"AttributeVersion\":1"
                + ",\"PageCount\":" + (exact ? document.PageCount : document.EstimatedPageCount)
                + ",\"PageCountConfidence\":" + (exact ? 100 : 50)
                + "," + type + "}";
        }

        private static Size PageFileSize(string fileName)
        {
            if (Path.GetExtension(fileName) == ".svg")
            {
                string svg = File.ReadAllText(Existing(fileName));
                return new Size(
                    int.Parse(Regex.Match(svg, "width=\"(\\d+)\"").Groups[1].Value),
                    int.Parse(Regex.Match(svg, "height=\"(\\d+)\"").Groups[1].Value));
            }

            using (Image image = Image.FromFile(Existing(fileName)))
            {
                return image.Size;
            }
        }

        /// <summary>
        /// DocumentID is "u" followed by a local path.
        /// </summary>
        private static string SourceFileName(NameValueCollection query)
        {
            string documentID = query["DocumentID"] ?? string.Empty;
            if (!documentID.StartsWith("u"))
            {
                throw new HttpException(400, "DocumentID must be u followed by a path.");
            }
            return documentID.Substring(1);
        }

        private static string Existing(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new HttpException(404, "No such file: " + fileName);
            }
            return fileName;
        }

        private static int Percent(int size, double percent)
        {
            return Math.Max(1, (int)Math.Round(size * percent / 100));
        }

        private static Bitmap Blank(int width, int height)
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
            }
            return bitmap;
        }

        private static byte[] Encode(Bitmap bitmap, string target)
        {
            using (bitmap)
            using (MemoryStream stream = new MemoryStream())
            {
                switch (Path.GetExtension(target))
                {
                    case ".png":
                        bitmap.Save(stream, ImageFormat.Png);
                        break;
                    case ".jpeg":
                    case ".jpg":
                        bitmap.Save(stream, ImageFormat.Jpeg);
                        break;
                    default:
                        throw new HttpException(400, "Unsupported target: " + target);
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Written under another name and then moved, so a reader never opens a part-written page.
        /// </summary>
        private static void Save(string target, byte[] data)
        {
            string part = target + "." + Guid.NewGuid().ToString("N");
            File.WriteAllBytes(part, data);
            File.Delete(target);
            File.Move(part, target);
        }

        /// <summary>
        /// What the stand-in reads from a source: a PDF's page objects, its page tree's count and its
        /// first media box; any other file is one raster page of 612 x 792.
        /// </summary>
        private class SourceDocument
        {
            public int PageCount = 1;
            public int EstimatedPageCount = 1;
            public int Width = 612;
            public int Height = 792;
            public string ContentType = "raster";
            public string Format;

            public SourceDocument(string fileName)
            {
                // Latin-1 keeps one character a byte, so binary streams don't disturb the matching.
                string text = Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(Existing(fileName)));
                Format = Path.GetExtension(fileName).TrimStart('.');
                if (!text.StartsWith("%PDF"))
                {
                    return;
                }

                ContentType = "svg";
                PageCount = Regex.Matches(text, @"/Type\s*/Page(?![A-Za-z])").Count;
                // The page tree's root holds the largest count.
                EstimatedPageCount = 0;
                foreach (Match count in Regex.Matches(text, @"/Count\s+(\d+)"))
                {
                    EstimatedPageCount = Math.Max(EstimatedPageCount, int.Parse(count.Groups[1].Value));
                }
                if (EstimatedPageCount == 0)
                {
                    EstimatedPageCount = PageCount;
                }

                Match box = Regex.Match(text, @"/MediaBox\s*\[\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s*\]");
                if (box.Success)
                {
                    Width = (int)Math.Round(Number(box, 3) - Number(box, 1));
                    Height = (int)Math.Round(Number(box, 4) - Number(box, 2));
                }
            }

            private static double Number(Match match, int group)
            {
                return double.Parse(match.Groups[group].Value, CultureInfo.InvariantCulture);
            }

            public byte[] BlankPage(string target)
            {
                switch (Path.GetExtension(target))
                {
                    case ".svg":
                        return Encoding.UTF8.GetBytes("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"" + Width + "\" height=\"" + Height + "\"></svg>");
                    case ".swf":
                        return Swf();
                    default:
                        return Encode(Blank(Width, Height), target);
                }
            }

            /// <summary>
            /// An uncompressed SWF of one empty frame: its header's frame rectangle is the page in
            /// twips (a 5-bit field size of 31, then four 31-bit fields), then ShowFrame and End.
            /// </summary>
            private byte[] Swf()
            {
                byte[] rectangle = new byte[17];
                int bit = 0;
                foreach (long field in new long[] { 31, 0, Width * 20L, 0, Height * 20L })
                {
                    for (int i = bit == 0 ? 4 : 30; i >= 0; i--, bit++)
                    {
                        if (((field >> i) & 1) != 0)
                        {
                            rectangle[bit / 8] |= (byte)(0x80 >> (bit % 8));
                        }
                    }
                }

                using (MemoryStream stream = new MemoryStream())
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(Encoding.ASCII.GetBytes("FWS"));
                    writer.Write((byte)10);
                    writer.Write(8 + rectangle.Length + 8);
                    writer.Write(rectangle);
                    writer.Write((ushort)(12 << 8));
                    writer.Write((ushort)1);
                    writer.Write((ushort)(1 << 6));
                    writer.Write((ushort)0);
                    return stream.ToArray();
                }
            }
        }
    }
}
