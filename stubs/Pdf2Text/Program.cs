// Stand-in for the PDF text helper that the PdfBox converter of inPoint.Fulltext starts (originally a Java program,
// Pdf2Text.jar, over PDFBox). Same contract: command line "<workdir> <port> [/resolution n]"; it prints
// "Server running OK" once it listens on http://localhost:<port>/; "GET /Pdf2Text?<url-encoded file path>"
// answers the file's text as UTF-16 (little endian), page by page. A PDF that needs a password answers 500
// with "Cannot decrypt PDF, the password is incorrect"; other failures answer 500 with the error. When the
// port is taken it writes "java.net.BindException: Address already in use" (the text the converter looks
// for to try the next port) and ends. The text comes from PdfPig; rendering pages to images
// (X-NorneniaFullTextType: PathToImages) is not offered.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Exceptions;

namespace Pdf2Text
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[1], out int port))
            {
                Console.Error.WriteLine("usage: Pdf2Text <workdir> <port> [/resolution n]");
                return 2;
            }
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}/");
            try
            {
                listener.Start();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("java.net.BindException: Address already in use (port " + port + "): " + ex.Message);
                return 1;
            }
            Console.WriteLine("Server running OK");
            Console.Out.Flush();
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                System.Threading.ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            string text;
            try
            {
                string query = ctx.Request.Url.Query.TrimStart('?');
                string path = HttpUtility.UrlDecode(query);
                text = Extract(path);
            }
            catch (PdfDocumentEncryptedException ex)
            {
                status = 500;
                text = "Cannot decrypt PDF, the password is incorrect: " + ex.Message;
            }
            catch (Exception ex)
            {
                status = 500;
                text = ex.GetType().Name + ": " + ex.Message;
            }
            try
            {
                byte[] bytes = Encoding.Unicode.GetBytes(text);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "text/plain; charset=utf-16le";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.OutputStream.Close();
            }
            catch (Exception)
            {
            }
        }

        static string Extract(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("The file '" + path + "' does not exist.");
            var sb = new StringBuilder();
            using (PdfDocument doc = PdfDocument.Open(path))
            {
                foreach (Page page in doc.GetPages())
                {
                    sb.AppendLine(string.Join(" ", page.GetWords()));
                }
            }
            return sb.ToString();
        }
    }
}
