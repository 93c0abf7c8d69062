/*
 * Converts archived document contents into derived files by sending their bytes to remote
 * conversion services and writing the results back to the archive. PDF conversion goes through a
 * net.tcp WCF conversion service and can carry a watermark, header and footer payload built from
 * content metadata. The PDF results either replace the contents in one ChangeDoc call or are
 * attached as PDF extensions. OCR and TIF extensions each open their own net.tcp channel per
 * content, while thumbnails use a web-service proxy set up once in the static constructor. Entry
 * points taking an EID and user name open that user's archive, retrieve the document and hand each
 * content to the per-content overloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.ServiceModel;
using Nornenia.Conversion.Service.Contract;
using Nornenia.OCR.Converter;
using Nornenia.Thumbnail.Converter;
using Nornenia.TIF.WCF;
using Nornenia.Utils;
using log4net;

namespace Nornenia.Archive.Common
{
    /// <summary>
    /// Holds only static members, so its proxies and helpers are shared by every caller in the
    /// process.
    /// </summary>
    public class Conversion
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set up once in the static constructor and shared by all callers, so its URL and
        /// credentials are the same for every call.
        /// </summary>
        public static Nornenia.OCR.Converter.WebService OCRWSProxy;
        /// <summary>
        /// Used by CreateThumbnailExtension for both the convertibility check and the conversion
        /// itself; like OCRWSProxy it is configured once and shared.
        /// </summary>
        public static Nornenia.Thumbnail.Converter.WebService ThumbnailWSProxy;

        /// <summary>
        /// Runs once, before the class is first used, so the proxy URLs are read from configuration
        /// only at that moment. A later change to those settings does not reach the proxies, unlike
        /// GetConversionService, which reads its address on every call. UseDefaultCredentials makes
        /// the proxies authenticate with the credentials of the running process.
        /// </summary>
        static Conversion()
        {
            OCRWSProxy = new Nornenia.OCR.Converter.WebService();
            OCRWSProxy.Url = ConfigurationFileManagerBase.NorneniaOCRConverterWS;
            OCRWSProxy.UseDefaultCredentials = true;

            ThumbnailWSProxy = new Nornenia.Thumbnail.Converter.WebService();
            ThumbnailWSProxy.Url = ConfigurationFileManagerBase.NorneniaThumbnailConverterWS;
            ThumbnailWSProxy.UseDefaultCredentials = true;
        }

        public static IServiceContract GetConversionService()
        {
            // Streamed transfer, an unlimited send timeout and buffer and message limits raised to
            // int.MaxValue (2147483647) keep large files from being rejected by the default
            // binding quotas.
            NetTcpBinding netTcpBinding = new NetTcpBinding() { TransferMode = TransferMode.Streamed, SendTimeout = TimeSpan.MaxValue, MaxBufferSize = int.MaxValue, MaxReceivedMessageSize = 2147483647 };
            // File contents travel as byte arrays, so the array-length reader quota has to be
            // raised as well as the message size.
            netTcpBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            // Each call builds a new channel factory and channel to the configured conversion
            // endpoint, so a change to that address applies to the next call. The caller closes
            // the channel, and the factory is released with it.
            EndpointAddress remoteAddress = new EndpointAddress(new Uri(ConfigurationFileManagerBase.NorneniaConversionServiceWS));
            ChannelFactory<IServiceContract> channel = new ChannelFactory<IServiceContract>(netTcpBinding, remoteAddress);
            IServiceContract service = channel.CreateChannel();
            ((ICommunicationObject)service).Closed += delegate { channel.Abort(); };
            return service;
        }

        /// <summary>
        /// Reads the whole stream of a FileOut into a new array sized by the stream's Length, and
        /// disposes that stream afterwards.
        /// </summary>
        public static byte[] GetFileContent(FileOut fo)
        {
            // The using block disposes fo.File, so the same FileOut cannot be read a second time
            // after this call.
            using (var stream = fo.File)
            {
                // An array is indexed by int, so a stream longer than int.MaxValue bytes is
                // rejected before any allocation is attempted.
                if (stream.Length > int.MaxValue)
                {
                    throw new Exception(string.Format("Contenttyp kann nicht umgewandelt werden. Die Datei ist zu groß ({0}).", stream.Length));
                }
                var contentData = new byte[stream.Length];
                // If the stream ends before Length bytes arrive, ReadFully stops early and the
                // rest of the array keeps its zero bytes.
                ReadFully(stream, contentData);
                return contentData;
            }
        }

        /// <summary>
        /// Produces the PDF form of one content. It reads the content's file from the archive,
        /// sends the bytes through ConvertToPDF and wraps the result in a read-only MemoryStream
        /// that the caller must close. newContName is the original name with its extension swapped,
        /// for example "scan.tif" becomes "scan.pdf".
        /// </summary>
        public static MemoryStream GetPDFFile(INorneniaArchive archive, IContent cont, byte[] annotation, out string newContName)
        {
            IServiceContract conversionService = GetConversionService();
            // Asks a separate channel which source formats the service lists under "PDF", and
            // closes that channel before the conversion opens its own.
            List<string> supportedFormats = new List<string>(conversionService.SupportedConversions()["PDF"]);
            ((ICommunicationObject)conversionService).Close();

            string contName = cont.File.Name;
            newContName = Path.ChangeExtension(contName, "pdf");

            using (FileOut file = archive.GetFile(cont.File.Id))
            {
                var fileContent = GetFileContent(file);
                return new MemoryStream(ConvertToPDF(contName, fileContent, annotation), false);
            }
        }

        /// <summary>
        /// Sends raw bytes to the conversion service and returns the PDF bytes. The source format
        /// is the file extension without its dot, for example "report.docx" gives "docx". The
        /// annotation is passed through unchanged, and an empty array carries no watermark, header
        /// or footer.
        /// </summary>
        public static byte[] ConvertToPDF(string contentFilename, byte[] sourceContent, byte[] annotation)
        {
            string ext = Path.GetExtension(contentFilename).TrimStart(new char[] { '.' });
            IServiceContract conversionService = GetConversionService();
            // The channel is closed right after this call, so the result's data must already be
            // fully received when it returns.
            var pdfResult = conversionService.ConvertRawFile(ext, "PDF", sourceContent, annotation);
            ((ICommunicationObject)conversionService).Close();
            // Any status other than Success becomes an exception that carries the extension,
            // status and detail; the channel has already been closed at that point.
            if (pdfResult.Status != ConversionStatus.Success)
            {
                throw new Exception(string.Format("Konvertierung von {0} nach PDF ist fehlgeschlagen! Status: {1} Detail: {2}",
                                                ext, pdfResult.Status, pdfResult.StatusDetail));
            }
            return pdfResult.Data;
        }

        /// <summary>
        /// Looks up the user by name and opens that user's archive; a null connection is passed on
        /// unchanged.
        /// </summary>
        private static INorneniaArchive GetArchive(string userName, string connection = null)
        {
            return NorneniaArchiveConnect.GetNorneniaArchive(NorneniaArchiveConnect.GetUserByName(userName), connection);
        }

        /// <summary>
        /// Replaces each content of the document that is not a workflow report with its PDF
        /// conversion, without watermark, header or footer, in a single ChangeDoc call.
        /// </summary>
        public static void ConvertFilesToPdf(string eid, string userName)
        {
            // The PDF streams have to stay open until ChangeDoc has consumed them, so they are
            // collected here and closed only in the finally block.
            List<Stream> strList = new List<Stream>();
            var archive = GetArchive(userName, null);
            EID _eid = new EID(eid);
            try
            {
                var doc = archive.Retrieve(_eid);
                List<ContentChange> conChList = new List<ContentChange>();
                foreach (IContent cont in doc.Contents)
                {
                    if (ContentHelper.IsWorkflowReport(cont))
                    {
                        continue;
                    }
                    string contName = "";
                    // An empty annotation array tells the conversion service to add no PDF
                    // properties.
                    var cc = GetPDFFile(archive, cont, new byte[] { }, out contName);
                    strList.Add(cc);
                    ContentSimple csNewPDF = new ContentSimple();
                    csNewPDF.ContentFile = new NorneniaFileInfoSimple(cc, contName);
                    ContentChange ccNewPDF = ContentChange.Modify(cont.ConId, csNewPDF);
                    conChList.Add(ccNewPDF);
                }
                // All modifications are submitted together after the loop, so if any conversion
                // throws, the document is left unchanged.
                archive.ChangeDoc(_eid, null, conChList.ToArray());
            }
            finally
            {
                foreach (Stream str in strList)
                {
                    str.Close();
                }
            }

        }

        /// <summary>
        /// Works like ConvertFilesToPdf, except that each content's PDF carries the watermark,
        /// header and footer read from that content's metadata.
        /// </summary>
        public static void ConvertFilesToPdfWithMetadata(string eid, string userName)
        {
            IServiceContract _conversionService = GetConversionService();
            var archive = GetArchive(userName, null);
            EID _eid = new EID(eid);
            List<Stream> strList = new List<Stream>();
            try
            {
                var doc = archive.Retrieve(_eid);
                List<ContentChange> conChList = new List<ContentChange>();
                
                foreach (IContent cont in doc.Contents)
                {
                    if (ContentHelper.IsWorkflowReport(cont))
                    {
                        continue;
                    }

                    // This overload opens the archive again by user name, once for each content.
                    var metaData = GetMetaData(_eid, cont.ConId, userName);
                        string contName = "";
                        var cc = GetPDFFile(archive, cont, metaData, out contName);
                        strList.Add(cc);
                        ContentSimple csNewPDF = new ContentSimple();
                        csNewPDF.ContentFile = new NorneniaFileInfoSimple(cc, contName);
                        ContentChange ccNewPDF = ContentChange.Modify(cont.ConId, csNewPDF);
                        conChList.Add(ccNewPDF);                    
                }
                archive.ChangeDoc(_eid, null, conChList.ToArray());
            }
            finally
            {
                foreach (Stream str in strList)
                {
                    str.Close();
                }
                ((ICommunicationObject)_conversionService).Close();
            }
        }

        /// <summary>
        /// Converts one content to PDF with its metadata payload and stores the result as an ExtPDF
        /// extension of that content. The content itself stays unchanged.
        /// </summary>
        public static void CreatePDFExtension(INorneniaArchive archive, IDocument doc, IContent cont)
        {
            string name = "";
            var metadata = GetMetaData(archive, doc.Eid, cont.ConId);
            var ms = GetPDFFile(archive, cont, metadata, out name);
            IExtension pdfExt = archive.ExtTemplate();
            pdfExt.ExType = ExtensionType.ExtPDF;
            // The extension receives the stream, its name, its length and an MD5 checksum computed
            // over that stream.
            pdfExt.File.SetClientFile(ms, name, ms.Length, Helper.CreateMD5(ms));
            // The extension is addressed by the archive and archive unit from the document's EID,
            // together with the content id.
            archive.SetExtension(doc.Eid.Archive, doc.Eid.ArchiveUnit, cont.ConId, pdfExt);
        }

        /// <summary>
        /// Opens the user's archive and creates a PDF extension for every content of the document.
        /// </summary>
        public static void CreatePDFExtension(EID eid, string userName)
        {            
            var archive = GetArchive(userName, null);
            var doc = archive.Retrieve(eid);            
            CreatePDFExtension(archive, doc);
        }

        /// <summary>
        /// Unlike ConvertFilesToPdf, this loop does not skip workflow reports. An exception on one
        /// content stops the loop, and extensions already stored for earlier contents remain.
        /// </summary>
        public static void CreatePDFExtension(INorneniaArchive archive, IDocument doc)
        {
            foreach (var cont in doc.Contents)
            {                
                CreatePDFExtension(archive, doc, cont);
            }
        }

        /// <summary>
        /// Same as the per-document entry point, but limited to the content with the given id.
        /// </summary>
        public static void CreatePDFExtension(EID eid, string conid, string userName)
        {
            var archive = GetArchive(userName, null);
            var doc = archive.Retrieve(eid);
            var cont = doc.GetContentByID(conid);
            CreatePDFExtension(archive, doc, cont);
        }

        /// <summary>
        /// Creates the OCR extension of one content through a per-call channel to the OCR converter
        /// endpoint. The service first checks that it can handle the content's extension, then
        /// converts the file bytes. The result is stored as an ExtTrs extension named after the
        /// content, for example "scan.pdf" becomes "scan.trs".
        /// </summary>
        public static void CreateOCRExtension(INorneniaArchive archive, IDocument doc, IContent cont)
        {
            string name = "";
            NetTcpBinding binding = new System.ServiceModel.NetTcpBinding() { TransferMode = TransferMode.Streamed, SendTimeout = TimeSpan.MaxValue, MaxBufferSize = int.MaxValue, MaxReceivedMessageSize = 2147483647 };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            EndpointAddress remoteAddress = new EndpointAddress(new Uri(ConfigurationFileManagerBase.NorneniaOCRConverterWS));
            ChannelFactory<Nornenia.OCR.WCF.IOCRConverterService> channel = new ChannelFactory<Nornenia.OCR.WCF.IOCRConverterService>(binding, remoteAddress);
            var instance = channel.CreateChannel();

            // Path.GetExtension keeps the leading dot, so the service receives ".pdf" rather than
            // "pdf". The check runs before the file is read, so an unsupported type fails without
            // downloading the content.
            if (!instance.IsExtensionConvertible(Path.GetExtension(cont.File.Name)))
            {
                channel.Close();
                throw new Exception(string.Format("Konvertierung für Datei {0} ist nicht verfügbar!", Path.GetExtension(cont.File.Name)));
            }
            // The buffer is sized from the content's recorded File.Size rather than from the
            // stream length.
            byte[] data = new byte[cont.File.Size];
            using (FileOut file = archive.GetFile(cont.File.Id))
            {
                int size = ReadFully(file.File, data);
            }
            MemoryStream ms = new MemoryStream(instance.Convert(cont.File.Name, data));
            channel.Close();
            name = Path.ChangeExtension(cont.File.Name, "trs");
            IExtension ocrExt = archive.ExtTemplate();
            ocrExt.ExType = ExtensionType.ExtTrs;
            ocrExt.File.SetClientFile(ms, name, ms.Length, Helper.CreateMD5(ms));
            archive.SetExtension(doc.Eid.Archive, doc.Eid.ArchiveUnit, cont.ConId, ocrExt);
        }

        /// <summary>
        /// Goes through every content, including workflow reports; the first failure ends the loop.
        /// </summary>
        public static void CreateOCRExtension(INorneniaArchive archive, IDocument doc)
        {
            foreach (var cont in doc.Contents)
            {
                CreateOCRExtension(archive, doc, cont);
            }
        }

        public static void CreateOCRExtension(EID eid, string userName)
        {
            var archive = GetArchive(userName, null);
            var doc = archive.Retrieve(eid);
            CreateOCRExtension(archive, doc);
        }

        public static void CreateOCRExtension(EID eid, string conid, string userName)
        {
            var archive = GetArchive(userName, null);
            var doc = archive.Retrieve(eid);
            var cont = doc.GetContentByID(conid);
            CreateOCRExtension(archive, doc, cont);
        }

        /// <summary>
        /// Creates the TIF extension of one content in the same steps as CreateOCRExtension, but
        /// against the TIFF converter endpoint. The result is stored as an ExtTif extension whose
        /// name ends in ".tif".
        /// </summary>
        public static void CreateTIFExtension(INorneniaArchive archive, IDocument doc, IContent cont)
        {
            string name = "";
            NetTcpBinding binding = new System.ServiceModel.NetTcpBinding() { TransferMode = TransferMode.Streamed, SendTimeout = TimeSpan.MaxValue, MaxBufferSize = int.MaxValue, MaxReceivedMessageSize = 2147483647 };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            EndpointAddress remoteAddress = new EndpointAddress(new Uri(ConfigurationFileManagerBase.NorneniaTIFFConverterWS));
            ChannelFactory<ITIFConverterService> channel = new ChannelFactory<ITIFConverterService>(binding, remoteAddress);
            var instance = channel.CreateChannel();

            if (!instance.IsExtensionConvertible(Path.GetExtension(cont.File.Name)))
            {
                channel.Close();
                throw new Exception(string.Format("Konvertierung für Datei {0} ist nicht verfügbar!", Path.GetExtension(cont.File.Name)));
            }
            byte[] data = new byte[cont.File.Size];
            using (FileOut file = archive.GetFile(cont.File.Id))
            {
                ReadFully(file.File, data);
            }
            MemoryStream ms = new MemoryStream(instance.Convert(cont.File.Name, data));
            channel.Close();
            name = Path.ChangeExtension(cont.File.Name, "tif");
            IExtension tifExt = archive.ExtTemplate();
            tifExt.ExType = ExtensionType.ExtTif;
            tifExt.File.SetClientFile(ms, name, ms.Length, Helper.CreateMD5(ms));
            archive.SetExtension(doc.Eid.Archive, doc.Eid.ArchiveUnit, cont.ConId, tifExt);
        }

        /// <summary>
        /// Goes through every content, including workflow reports; the first failure ends the loop.
        /// </summary>
        public static void CreateTIFExtension(INorneniaArchive archive, IDocument doc)
        {
            foreach (var cont in doc.Contents)
            {
                CreateTIFExtension(archive, doc, cont);
            }
        }

        public static void CreateTIFExtension(EID eid, string userName)
        {
            var archive = GetArchive(userName, null);
            var doc = archive.Retrieve(eid);
            CreateTIFExtension(archive, doc);
        }

        public static void CreateTIFExtension(EID eid, string conid, string userName)
        {
            var archive = GetArchive(userName, null);
            var doc = archive.Retrieve(eid);
            var cont = doc.GetContentByID(conid);
            CreateTIFExtension(archive, doc, cont);
        }

        /// <summary>
        /// Creates the thumbnail extension through the shared ThumbnailWSProxy instead of a
        /// per-call channel, so there is no channel to open or close. The result is stored as an
        /// ExtThumbnail extension whose name ends in ".es3".
        /// </summary>
        public static void CreateThumbnailExtension(INorneniaArchive archive, IDocument doc, IContent cont)
        {
            if (!ThumbnailWSProxy.IsExtensionConvertible(Path.GetExtension(cont.File.Name)))
            {
                throw new Exception(string.Format("Konvertierung für Datei {0} ist nicht verfügbar!", Path.GetExtension(cont.File.Name)));
            }
            byte[] data = new byte[cont.File.Size];
            using (FileOut file = archive.GetFile(cont.File.Id))
            {
                int size = ReadFully(file.File, data);
            }
            MemoryStream ms = new MemoryStream(ThumbnailWSProxy.Convert(cont.File.Name, data));
            string name = Path.ChangeExtension(cont.File.Name, "es3");
            IExtension thumbExt = archive.ExtTemplate();
            thumbExt.ExType = ExtensionType.ExtThumbnail;
            thumbExt.File.SetClientFile(ms, name, ms.Length, Helper.CreateMD5(ms));
            archive.SetExtension(doc.Eid.Archive, doc.Eid.ArchiveUnit, cont.ConId, thumbExt);
        }

        /// <summary>
        /// Goes through every content, including workflow reports; the first failure ends the loop.
        /// </summary>
        public static void CreateThumbnailExtension(INorneniaArchive archive, IDocument doc)
        {
            foreach (var cont in doc.Contents)
            {
                CreateThumbnailExtension(archive, doc, cont);
            }
        }

        public static void CreateThumbnailExtension(EID eid, string userName)
        {
            var archive = GetArchive(userName, null);
            var doc = archive.Retrieve(eid);
            CreateThumbnailExtension(archive, doc);
        }

        public static void CreateThumbnailExtension(EID eid, string conid, string userName)
        {
            var archive = GetArchive(userName, null);
            var doc = archive.Retrieve(eid);
            var cont = doc.GetContentByID(conid);
            CreateThumbnailExtension(archive, doc, cont);
        }

        /// <summary>
        /// Reads the content's metadata and builds the PDF properties payload from it. Each of the
        /// three entries contributes its ToString value only when its key is present and its value
        /// is not null; otherwise that field stays "". When all three fields stay "", the result is
        /// an empty array.
        /// </summary>
        public static byte[] GetMetaData(INorneniaArchive archive, EID eid, string conid)
        {
            string watermark = "";
            string header = "";
            string footer = "";
            var meta = archive.RetrieveMetaData(eid, conid);
            if (meta.ContainsKey(MD_Names.PdfWatermarkMetaData))
            {
                if (meta[MD_Names.PdfWatermarkMetaData] != null)
                {
                    watermark = meta[MD_Names.PdfWatermarkMetaData].ToString();
                }
            }
            if (meta.ContainsKey(MD_Names.PdfHeaderMetaData))
            {
                if (meta[MD_Names.PdfHeaderMetaData] != null)
                {
                    header = meta[MD_Names.PdfHeaderMetaData].ToString();
                }
            }
            if (meta.ContainsKey(MD_Names.PdfFooterMetaData))
            {
                if (meta[MD_Names.PdfFooterMetaData] != null)
                {
                    footer = meta[MD_Names.PdfFooterMetaData].ToString();
                }
            }
            return GetMetaData(watermark, header, footer);
        }

        /// <summary>
        /// Opens the user's archive for each call, so calling this in a loop reconnects every time.
        /// </summary>
        public static byte[] GetMetaData(EID eid, string conid, string userName)
        {            
            return GetMetaData(GetArchive(userName, null), eid, conid);
        }

        /// <summary>
        /// Turns the header and footer lines into single strings with ArrayToString before building
        /// the payload. An empty watermark together with two empty arrays yields an empty payload.
        /// </summary>
        public static byte[] GetMetaData(string watermark, string[] header, string[] footer)
        {
            if (watermark == "" && header.Length == 0 && footer.Length == 0)
            {
                return new byte[] { };
            }

            var headerStr = ArrayToString(header);
            var footerStr = ArrayToString(footer);

            return GetMetaData(watermark, headerStr, footerStr);
        }

        public static byte[] GetMetaData(string watermark, string header, string footer)
        {
            // An empty array is the signal for no watermark, header or footer, and ConvertToPDF
            // passes it on unchanged.
            if (watermark == "" && header == "" && footer == "")
            {
                return new byte[] { };
            }

            // The watermark, header and footer are joined in that fixed order behind a
            // "NORNENIAPdfProps:" prefix, each followed by ";*", so an empty field still keeps its
            // place. For example "W", "H" and "" give "NORNENIAPdfProps:W;*H;*;*".
            return Encoding.UTF8.GetBytes("NORNENIAPdfProps:" + watermark + ";*" + header + ";*" + footer + ";*");
        }

        /// <summary>
        /// Appends "|$" after every item, so {"A", "B"} gives "A|$B|$", and an empty array gives
        /// "".
        /// </summary>
        private static String ArrayToString(string[] arrayStr)
        {
            var destStr = "";
            foreach (var item in arrayStr)
            {
                destStr = destStr + item + "|$";
            }
            return destStr;
        }

        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than requested. The loop stops when the
        /// buffer is full or when Read returns 0 at the end of the stream, and the return value is
        /// the number of bytes actually placed in the buffer.
        /// </summary>
        private static int ReadFully(Stream stream, byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                int read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read <= 0)
                {
                    break;
                }
                offset += read;
            }
            return offset;
        }
    }
}
