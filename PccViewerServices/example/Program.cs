// An example caller of the library. It does the part of the web tier that uses it: prepares the
// document named by its argument for viewing, prints its page count, its attributes and page 1's
// attributes, and writes page 1 to a file in the current folder.
using System;
using System.IO;
using PccViewerServices;

namespace Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            ServiceLocator serviceLocator = ServiceLocator.Singleton;
            Document document = new Document(serviceLocator, args[0]);

            document.PrepareForViewing(Document.ViewerType.Html5, true);
            Console.WriteLine("Page count: " + document.GetAttributes_PageCount(100));
            Console.WriteLine("Attributes: " + document.GetAttributes_PageCountDocumentContentType(100));

            Page page = new Page(serviceLocator, args[0], 0, null, true);
            Console.WriteLine("Page 1 attributes: " + page.GetAttributes());

            string fileName = "page1." + (document.CheckDocumentforVectorContent() ? "svg" : "swf");
            using (Stream stream = page.GetPage(Path.GetExtension(fileName).Substring(1)))
            using (Stream file = File.Create(fileName))
            {
                stream.CopyTo(file);
            }
            Console.WriteLine("Page 1 written to " + fileName);
        }
    }
}
