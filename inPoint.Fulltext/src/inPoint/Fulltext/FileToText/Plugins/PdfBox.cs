/*
 * Extracts text from PDF files by passing each file path to a separately started helper process
 * that serves HTTP on localhost, and can turn page images reported by that helper into TIFF files.
 * Init reads the settings, creates the work directory and calls StartProcess, which tries ports
 * until the helper prints its ready line and then fixes baseUrl and the command line to that port.
 * Extract sends one GET per file. The helper answers either with text or, when a response header
 * marks it, with image paths one per line, and each of those is re-encoded as an LZW or CCITT
 * Group 4 TIFF. Every failure except a password-protected PDF restarts the helper before the error
 * propagates, and Shutdown kills it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web;
using inPoint.Fulltext.API.FileToText;
using Nornenia.Unify.Common;
using Nornenia.Utils;

namespace inPoint.Fulltext.FileToText.Plugins
{
  public class PdfBox : IFileToText
  {
    /// <summary>
    /// Inclusive port range probed by StartProcess; Init's Port key sets both ends, so only one
    /// port is tried unless MinPort or MaxPort widen it.
    /// </summary>
    private int maxPort = 88;
    private int minPort = 88;
    /// <summary>
    /// Seconds allowed per conversion; Extract uses one second less for both HTTP timeouts, so 300
    /// gives 299000 ms.
    /// </summary>
    private int timeOutSeconds = 300;
    /// <summary>
    /// Page image DPI; 0 means no resolution argument is passed to the helper and the TIFFs are
    /// stamped with 300.
    /// </summary>
    private int pdf2ImageResolution = 0;
    private string commandFile = "java.exe";

    /// <summary>
    /// Template rebuilt into commandLineCurrent on every start attempt by replacing %PORT% and
    /// %WORKDIR%.
    /// </summary>
    private string commandLineConfigured = @"-jar Pdf2Text.jar ""%WORKDIR%"" %PORT%";
    private string commandLineCurrent = "";
    private bool pdf2ImageUseGroup4Tiff = false;
    private string workDirectory = null;

    /// <summary>
    /// Ends in '?', so Extract appends the encoded file path as the whole query string.
    /// </summary>
    private string baseUrl;

    /// <summary>
    /// Serialises Restart, so restarts triggered by concurrent Extract calls run one after another.
    /// </summary>
    private object lockObj = new object();
    private bool keepConvertedImages = false;
    /// <summary>
    /// True while a start attempt waits for the ready line; only then are output lines buffered,
    /// otherwise they are just traced.
    /// </summary>
    private bool threadStartup;

    private Process convertProcess;
    /// <summary>
    /// Guards sbStdErr and sbStdOut, which the output callbacks write on other threads while the
    /// startup loop reads them.
    /// </summary>
    private object lockObjOutput = new object();
    private StringBuilder sbStdErr = new StringBuilder();
    private StringBuilder sbStdOut = new StringBuilder();

    /// <summary>
    /// Searched for in an error response body so that encrypted PDFs are reported without
    /// restarting the helper.
    /// </summary>
    private const string Error_PasswordProtected = "Cannot decrypt PDF, the password is incorrect";

    #region Implementation of IFileToText

    public ExtractInfo Extract(string filePath, List<string> supportedExtensions)
    {
      var extractedFiles = new List<string>();

      try
      {
        // URL-encoding keeps spaces, '&' and '#' in the path from breaking the query string.
        var b64Path = System.Web.HttpUtility.UrlEncode(filePath);
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(baseUrl + b64Path);
        request.ReadWriteTimeout = 1000 * (timeOutSeconds - 1);
        request.Timeout = 1000 * (timeOutSeconds - 1);
        request.Method = "GET";
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        {
          // The helper's body is decoded as UTF-16 (Encoding.Unicode), both for text and for image
          // path lists.
          var readStream = new StreamReader(response.GetResponseStream(), Encoding.Unicode);
          var sb = new StringBuilder();
          // This header marks a body made of image file paths, one per line, instead of extracted
          // text.
          if (string.Equals(response.Headers["X-NorneniaFullTextType"], "PathToImages", StringComparison.InvariantCultureIgnoreCase))
          {
            // Images are converted only if the caller accepts .tif; otherwise the path list is
            // skipped and Body comes back empty.
            if (supportedExtensions != null && supportedExtensions.Contains(".tif"))
            {
              var resolution = pdf2ImageResolution > 0 ? pdf2ImageResolution : 300;

              do
              {
                var pathToImage = readStream.ReadLine();
                // The TIFF is written beside the source image with '.tif' appended, e.g. page1.png
                // becomes page1.png.tif.
                var pathTif = pathToImage + ".tif";
                try
                {
                  using (var img = Image.FromFile(pathToImage))
                  {
                    var codecInfo = GetTiffCodecInfo();
                    EncoderParameters ps = null;
                    // CCITT Group 4 only encodes 1-bit images, which is why CreateFromImage is
                    // asked for a bitonal copy under the same flag; LZW keeps the original
                    // colours.
                    if (pdf2ImageUseGroup4Tiff)
                    {
                      var enc = System.Drawing.Imaging.Encoder.Compression;
                      ps = new EncoderParameters(1);
                      var p = new EncoderParameter(enc, (long)EncoderValue.CompressionCCITT4);
                      ps.Param[0] = p;
                    }
                    else
                    {
                      var enc = System.Drawing.Imaging.Encoder.Compression;
                      ps = new EncoderParameters(1);
                      var p = new EncoderParameter(enc, (long)EncoderValue.CompressionLZW);
                      ps.Param[0] = p;
                    }
                    using (var bmp = CreateFromImage(img, pdf2ImageUseGroup4Tiff))
                    {
                      // Only the DPI tag in the output changes; the pixels are not resampled.
                      bmp.SetResolution(resolution, resolution);
                      bmp.Save(pathTif, codecInfo, ps);
                      extractedFiles.Add(pathTif);
                    }
                  }
                }
                finally
                {
                  // The source image is deleted even when conversion fails, unless
                  // keepConvertedImages is set; the using block has already released its file
                  // handle.
                  if (!keepConvertedImages && File.Exists(pathToImage))
                  {
                    File.Delete(pathToImage);
                  }
                }
              } while (!readStream.EndOfStream);
            }
          }
          else
          {
            do
            {
              var newLine = readStream.ReadLine();
              // AppendLine gives every line of the response, the last one included, a trailing
              // newline in Body.
              sb.AppendLine(newLine);
            } while (!readStream.EndOfStream);
          }
          // A non-200 status that GetResponse did not already raise as WebException restarts the
          // helper and reports the body read above as the message.
          if (response.StatusCode != HttpStatusCode.OK)
          {
            Restart(false);
            throw new HttpException((int)response.StatusCode, sb.ToString());
          }

          return new ExtractInfo() 
          { 
            Body = sb.ToString(),
            ExtractedFiles = extractedFiles
          };
        }
      }
      catch (WebException ex)
      {
        // With no response at all, such as on a timeout or refused connection, the message stays
        // '<null>'.
        string message = "<null>";
        if (ex.Response != null)
        {
          message = new StreamReader(ex.Response.GetResponseStream(), Encoding.Unicode).ReadToEnd();
        }
        // A password error is raised with the last argument true and without restarting the
        // helper; every other web error restarts it and passes false.
        if (message.Contains(Error_PasswordProtected))
        {
          throw FileToTextFault.CreateFault(
            -0x7FFBE8F5,
            $"Error during convert: Status: {ex.Status}, Message: {message}", true);
        }
        else
        {
          Restart(false);
          throw FileToTextFault.CreateFault(
            -0x7FFFBFFB,
            $"Error during convert: Status: {ex.Status}, Message: {message}", false);
        }
      }
      catch (Exception)
      {
        // Any other failure, including image conversion errors, restarts the helper and is
        // rethrown unchanged.
        Restart(false);
        throw;
      }
    }

    /// <summary>
    /// Static cache shared by all instances; if no TIFF encoder is found it stays null and the
    /// lookup repeats on the next call.
    /// </summary>
    private static ImageCodecInfo tiffCodecInfo;
    private ImageCodecInfo GetTiffCodecInfo()
    {
      if (tiffCodecInfo == null)
        return tiffCodecInfo = GetEncoderInfo("image/tiff");

      return tiffCodecInfo;
    }

    /// <summary>
    /// Create bitmap from any type of image, bitonal if requested.
    /// </summary>
    private Bitmap CreateFromImage(Image img, bool toBitonal)
    {
      // Either branch returns a new Bitmap owned by the caller; img itself is not disposed here.
      Bitmap result;
      if (toBitonal)
        result = Converter.ConvertToBitonal(img);
      else
        result = new Bitmap(img);

      return result;
    }

    /// <summary>
    /// Linear scan of the installed GDI+ encoders for an exact, case-sensitive MIME type match;
    /// null if none matches.
    /// </summary>
    private static ImageCodecInfo GetEncoderInfo(string mimeType)
    {
      ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();

      for (int i = 0; i < encoders.Length; ++i)
      {
        if (encoders[i].MimeType == mimeType)
          return encoders[i];
      }
      return null;
    }

    /// <summary>
    /// Parses the plugin settings and then starts the helper, so a malformed value or a failed
    /// start makes Init throw.
    /// </summary>
    public void Init(IDictionary<string, string> arguments)
    {
      // set default args
      if (arguments == null)
      {
        arguments = new Dictionary<string, string>();
      }

      if (arguments.ContainsKey("Port"))
      {
        // Port is read first so that MinPort and MaxPort, applied afterwards, can override either
        // end; short.Parse rejects values above 32767.
        minPort = maxPort = short.Parse(arguments["Port"]);
      }
      if (arguments.ContainsKey("MaxPort"))
      {
        maxPort = short.Parse(arguments["MaxPort"]);
      }
      if (arguments.ContainsKey("MinPort"))
      {
        minPort = short.Parse(arguments["MinPort"]);
      }
      if (arguments.ContainsKey("CommandFile"))
      {
        commandFile = arguments["CommandFile"];
      }
      if (arguments.ContainsKey("CommandLine"))
      {
        commandLineConfigured = arguments["CommandLine"];
      }
      if (arguments.ContainsKey("pdf2ImageResolution"))
      {
        pdf2ImageResolution = int.Parse(arguments["pdf2ImageResolution"]);
      }
      if (arguments.ContainsKey("pdf2ImageUseGroup4Tiff"))
      {
        pdf2ImageUseGroup4Tiff = bool.Parse(arguments["pdf2ImageUseGroup4Tiff"]);
      }
      if (arguments.ContainsKey("keepConvertedImages"))
      {
        keepConvertedImages = bool.Parse(arguments["keepConvertedImages"]);
      }
      if (arguments.ContainsKey("KeepTempFiles"))
      {
        // Read after keepConvertedImages, so KeepTempFiles wins when both are given.
        keepConvertedImages = bool.Parse(arguments["KeepTempFiles"]);
      }
      if (arguments.ContainsKey("TimeOutSeconds"))
      {
        timeOutSeconds = int.Parse(arguments["TimeOutSeconds"]);
      }
      // WorkDir takes precedence over TempDir; without either, a folder under the system temp path
      // is used.
      if (arguments.ContainsKey("WorkDir"))
      {
        workDirectory = arguments["WorkDir"];
      }
      else if (arguments.ContainsKey("TempDir"))
      {
        workDirectory = arguments["TempDir"];
      }
      else
      {
        workDirectory =
          Path.Combine(Path.GetTempPath(), "inPointFT");
      }

      if (!Directory.Exists(workDirectory))
      { Directory.CreateDirectory(workDirectory); }

      // The directory must exist before PathHelper.GetExactPathName is called, and its result is
      // what the helper receives in %WORKDIR%.
      workDirectory = PathHelper.GetExactPathName(workDirectory);

      StartProcess();
    }

    public void Shutdown()
    {
      StopProcess();
    }

    #endregion

    #region start/stop/restart

    /// <summary>
    /// For each candidate port the command line and baseUrl are rebuilt, so a successful attempt
    /// leaves both pointing at the port in use.
    /// </summary>
    private void StartProcess()
    {
      for (int testPort = minPort; testPort <= maxPort; testPort++)
      {
        // Jumps to the next port that Helper.PortIsFree accepts and continues the loop from there,
        // e.g. with range 88 to 90 and 88 busy, 89 is tried.
        testPort = GetPortInRange(testPort, maxPort);
        commandLineCurrent = commandLineConfigured.Replace("%PORT%", testPort.ToString()).Replace("%WORKDIR%", workDirectory);
        if (pdf2ImageResolution > 0)
        {
          // Appends the setting as ' /resolution 150' when the DPI is 150.
          commandLineCurrent += string.Format(" /{0} {1}", "resolution", pdf2ImageResolution);
        }
        baseUrl = string.Format("http://localhost:{0}/Pdf2Text?", testPort);
        if (TryStartProcessWithPort())
          return;
      }   
      // not possible
      throw new Exception(
        $"Error starting the pdf-to-text converter:\r\n Command: {commandFile} {commandLineCurrent}\r\n" +
        $"Error: No port free in range {minPort} to {maxPort}");
    }

    private bool TryStartProcessWithPort()
    {
      // Fresh buffers per attempt, so a failed attempt's output does not mix into the next one's
      // error text.
      sbStdErr = new StringBuilder();
      sbStdOut = new StringBuilder();
      // Set before Start so that the earliest output lines are captured.
      threadStartup = true;
      ProcessStartInfo processStartInfo =
          new ProcessStartInfo
          {
            FileName = commandFile,
            Arguments = commandLineCurrent,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            ErrorDialog = false,
            WorkingDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)
          };
      // erstelle Prozess
      convertProcess = new Process
      {
        StartInfo = processStartInfo
      };
      convertProcess.ErrorDataReceived += ConvertProcess_ErrDataReceived;
      convertProcess.OutputDataReceived += ConvertProcess_OutDataReceived;
      if (!convertProcess.Start())
      {
        throw new Exception(
          $"Error starting the pdf-to-text converter:\r\n Command: {commandFile} {commandLineCurrent}\r\n" +
          $"Error:\r\n{"Unable to start the Process itself!"}");
      }

      FileToTextManager.AddProcessToJob(convertProcess);

      // The asynchronous reads must begin before polling; without them the buffers would never
      // fill.
      convertProcess.BeginErrorReadLine();
      convertProcess.BeginOutputReadLine();

      // Polls with no time limit, only yielding via Sleep(0), until the ready line appears or the
      // process exits.
      while (!convertProcess.HasExited)
      {
        // Prozess läuft noch, aber schon die ersten Ergebnisse? Dann ist er (wahrscheinlich) ok.
        Thread.Sleep(0);
        var output = string.Empty;
        lock (lockObjOutput)
        {
          output = sbStdOut.ToString();
        }
        if (output.Contains("Server running OK"))
        {
          // After startup the output is only traced, and the buffers are cleared.
          threadStartup = false;
          // Log löschen, brauchen wir im Normalfall nicht mehr
          lock (lockObjOutput)
          {
            sbStdErr.Length = 0;
            sbStdOut.Length = 0;
          }
          return true;
        }
      }
      // läuft nicht mehr? Das hat vielleicht verschiedene Gründe - z.B. der Port war noch nicht frei...
      string stderr = null;
      // On exit, stderr and stdout are combined so that either stream can reveal the bind error.
      lock (lockObjOutput)
      {
        if (sbStdErr.Length >= 0)
          stderr = sbStdErr.ToString();
        stderr += sbStdOut.ToString();
      }
      // A bind error means the port was taken, so false lets StartProcess try the next port.
      if (stderr.IndexOf("java.net.BindException", StringComparison.InvariantCultureIgnoreCase) >= 0)
      {
        // lasse den Port hoch zählen und versuche es erneut
        return false;
      }
      else
      {
        // hier liegt ein anderes Problem zugründe - wir werfen die Exc.
        throw new Exception(
          $"Error starting the pdf-to-text converter:\r\n Command: {commandFile} {commandLineCurrent}\r\n" +
          $"Error:\r\n{stderr}");
      }
    }

    /// <summary>
    /// Runs once per line on a background thread; lines are buffered only during startup but always
    /// written to Trace.
    /// </summary>
    private void ConvertProcess_ErrDataReceived(object sender, DataReceivedEventArgs e)
    {
      if (threadStartup)
      {
        lock (lockObjOutput)
        {
          sbStdErr.AppendLine(e.Data);
        }
      }
      Trace.WriteLine(e.Data);
    }

    private void ConvertProcess_OutDataReceived(object sender, DataReceivedEventArgs e)
    {
      if (threadStartup)
      {
        lock (lockObjOutput)
        {
          sbStdOut.AppendLine(e.Data);
        }
      }
      Trace.WriteLine(e.Data);
    }    

    /// <summary>
    /// Kills the tracked helper and forgets it either way; exceptions from Kill, such as for an
    /// exited process, are swallowed.
    /// </summary>
    private void StopProcess()
    {
      if (convertProcess != null)
      {
        try
        {
          convertProcess.Kill();
          convertProcess = null;
        }
        catch (Exception)
        {
          convertProcess = null;
        }
      }
    }

    /// <summary>
    /// With testForProcess set and the helper still running nothing happens; any exception from
    /// that check counts as a dead process. Every call in this class passes false, so the helper is
    /// always restarted.
    /// </summary>
    private void Restart(bool testForProcess)
    {
        lock (lockObj)
        {
            try
            {
                if (testForProcess && !convertProcess.HasExited) // Prozess läuft noch nicht weg.
                {
                    return;
                }
            }
            catch (Exception) { }// Prozess ist bereits weg, also restart
            StopProcess();
            StartProcess();
        }
    }

    /// <summary>
    /// Returns the first port from minPort up to maxPort that Helper.PortIsFree reports free, with
    /// maxPort 0 meaning 65535; when none is free StartProcess fails with this exception rather
    /// than its own.
    /// </summary>
    private static int GetPortInRange(int minPort, int maxPort)
    {
      if (maxPort == 0)
      { maxPort = 65535; }

      for (int testPort = minPort; testPort <= maxPort; testPort++)
      {
        if (Helper.PortIsFree(testPort))
          return testPort;
      }
      throw new Exception($"No free port in the range from {minPort} to {maxPort} found!");
    }
    #endregion

    // Class for converting between different image color formats.
    private static class Converter
    {
      // Converts bitmap to 32bppRGB format.
      public static Bitmap ConvertToRGB(Bitmap original)
      {
        // Redraws the original on a new 32bpp ARGB canvas with the same DPI; the caller owns the
        // result.
        var Result = new Bitmap(
          original.Width, original.Height,
          PixelFormat.Format32bppArgb);
        Result.SetResolution(
          original.HorizontalResolution,
          original.VerticalResolution);

        using (Graphics graphics = Graphics.FromImage(Result))
        {
          graphics.DrawImageUnscaled(original, 0, 0);
        }

        return Result;
      }

      // Converts bitmap to 1bppIndexed format.
      public static Bitmap ConvertToBitonal(Image original)
      {
        // source becomes a 32bpp ARGB bitmap: a converted copy, the original if it already is such
        // a Bitmap, or a new Bitmap of a non-Bitmap image.
        Bitmap source = null;

        // If original bitmap is not already in 32 BPP, ARGB format, then convert
        if (original.PixelFormat != PixelFormat.Format32bppArgb)
        {
          source = new Bitmap(original.Width, original.Height, PixelFormat.Format32bppArgb);
          source.SetResolution(original.HorizontalResolution, original.VerticalResolution);
          using (Graphics g = Graphics.FromImage(source))
          {
            g.DrawImageUnscaled(original, 0, 0);
          }
        }
        else
        {
          source = original as Bitmap;
          if (source == null) source = new Bitmap(original);
        }

        // Lock source bitmap in memory
        BitmapData sourceData = source.LockBits(new Rectangle(0, 0,
            source.Width, source.Height),
            ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

        // Copy image data to binary array
        int imageSize = sourceData.Stride * sourceData.Height;
        // Pixels are copied into managed memory for indexing; rows are Stride bytes apart, 4 bytes
        // per pixel.
        byte[] sourceBuffer = new byte[imageSize];
        Marshal.Copy(sourceData.Scan0, sourceBuffer, 0, imageSize);

        // Unlock source bitmap
        source.UnlockBits(sourceData);

        // Create destination bitmap
        Bitmap destination = new Bitmap(source.Width, source.Height,
            PixelFormat.Format1bppIndexed);
        destination.SetResolution(original.HorizontalResolution, original.VerticalResolution);

        // Lock destination bitmap in memory
        BitmapData destinationData = destination.LockBits(
            new Rectangle(0, 0, destination.Width, destination.Height),
            ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);

        // Create destination buffer
        imageSize = destinationData.Stride * destinationData.Height;
        // The buffer starts zeroed, so every bit not set stays index 0, black in the default 1bpp
        // palette.
        byte[] destinationBuffer = new byte[imageSize];

        int srcIndex = 0;
        int dstIndex = 0;
        byte pixel = 0;

        // Iterate lines
        int tMax = source.Height;
        int wMaxE = source.Width;
        // A pixel turns white when its three colour bytes sum to more than 500 out of 765, e.g.
        // (200,200,200) gives 600 and is white, while (150,150,150) gives 450 and is black; alpha
        // is ignored.
        const int level = 500;
        for (int y = 0; y < tMax; y++)
        {
          srcIndex = y * sourceData.Stride;
          dstIndex = y * destinationData.Stride;
          pixel = 0;
          // The first pixel of a row goes into the most significant bit, matching the
          // left-to-right layout of 1bpp rows.
          int bits = 128;

          // Iterate pixels
          for (int x = 0; x < wMaxE; x++)
          {
            // Compute pixel brightness (i.e. total of Red, Green, and Blue values)
            if ((sourceBuffer[srcIndex] + sourceBuffer[srcIndex + 1] + sourceBuffer[srcIndex + 2]) > level)
              pixel += (byte)bits;

            // Set mask according to current bit
            switch (bits)
            {
              // After eight pixels the byte is stored; a row whose width is not a multiple of 8
              // leaves a partial byte that is flushed after the loop, e.g. width 10 leaves 2 bits.
              case 1:
                // Save current byte, and modify pointer
                destinationBuffer[dstIndex] = pixel;
                dstIndex++;
                bits = 128;
                pixel = 0;
                break;

              default:
                // Set next bit
                bits >>= 1;
                break;
            }
            // Move to next pixel
            srcIndex += 4;

          }
          // Save remaining pixels in line
          if (bits != 128) destinationBuffer[dstIndex] = pixel;
        }

        // Copy binary data to destination bitmap
        Marshal.Copy(destinationBuffer, 0, destinationData.Scan0, imageSize);

        // Unlock destination bitmap
        destination.UnlockBits(destinationData);

        // Dispose temporary source bitmap copy
        if (!ReferenceEquals(source, original))
        {
          // Only the temporary copy is disposed; the caller's image is left intact.
          source.Dispose();
        }

        return destination;
      }
    }
  }
}
