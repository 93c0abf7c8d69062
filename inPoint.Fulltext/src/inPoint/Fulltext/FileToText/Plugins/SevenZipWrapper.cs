/*
 * Lists and unpacks archive entries through the 7-Zip library. Extract calls ExtractZip once per
 * configured password, starting with none, and takes the first result that is not null; null
 * signals that the archive or an encrypted entry could not be read with that password. If every
 * password fails, a final names-only pass returns just the entry list. Entries with a supported
 * extension are written to an extraction folder as Part_NNN files with their MD5 hashes, and the
 * body lists every file entry's name. Init points the library at its native DLL and builds the
 * password list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using inPoint.Fulltext.API.FileToText;
using log4net;
using Nornenia.Archive;
using SevenZip;

namespace inPoint.Fulltext.FileToText.Plugins
{
  public class SevenZipWrapper : IFileToText
  {
    private string libraryPath;
    /// <summary>
    /// Always begins with null, so the first attempt uses no password; Init appends configured
    /// passwords after it.
    /// </summary>
    private List<string> passwordList = new List<string>() { null };
    private static readonly ILog log =
      LogManager.GetLogger("inPoint.Fulltext.FileToText.Plugins.SevenZip");

    #region Implementation of IFileToText

    public ExtractInfo Extract(string filePath, List<string> supportedExtensions)
    {
      try
      {
        string refDir = null;
        foreach (var password in passwordList)
        {
          var ret = ExtractZip(filePath, password, supportedExtensions, false, ref refDir);
          // A null result means this password failed on the archive or an encrypted entry, so the
          // next one is tried.
          if (!ReferenceEquals(ret, null))
          {
            return ret;
          }
        }
        // After all passwords fail, this pass opens without a password and only lists names,
        // extracting nothing.
        return ExtractZip(filePath, null, supportedExtensions, true, ref refDir);
      }
      catch (Exception ex) when (!(ex is System.ServiceModel.FaultException<FileToTextFault>))
      {
        // FileToTextFault exceptions pass through untouched; anything else is wrapped with its
        // HResult and the file path.
        throw FileToTextFault.CreateFaultExMessage(ex.HResult,
          $"The file '{filePath}' could not be extracted! {ex.Message}",
          ex.ToString(), false);
      }
    }

    private ExtractInfo ExtractZip(string filePath, string password, List<string> supportedExtensions, bool namesOnly, ref string refDir)
    {
      var ei = new ExtractInfo();
      var extractedFileHashes = new List<string>();
      var extractedFilePaths = new List<string>();
      var sbFiles = new StringBuilder();
      var dir = refDir;
      using (SevenZipExtractor extr =
        string.IsNullOrEmpty(password) 
        ? new SevenZipExtractor(filePath)
        : new SevenZipExtractor(filePath, password))
      { 
        // i counts every entry, directories included, so Part numbers follow archive order with
        // gaps, e.g. entries dir/, a.txt, b.pdf give Part_001.txt and Part_002.pdf.
        var i = -1;
        try
        {
          foreach (var afi in extr.ArchiveFileData)
          {
            i++;
            if (afi.IsDirectory)
              continue;

            // The lower-cased extension includes the dot and is empty for names without one; it is
            // matched exactly against supportedExtensions.
            var extension = Path.GetExtension(afi.FileName).ToLower();
            sbFiles.AppendLine(afi.FileName?.Replace('/', '\\'));

            // The comparison with true treats a null supportedExtensions as supporting nothing.
            if (!namesOnly && supportedExtensions?.Contains(extension) == true)
            {
              if (dir == null)
              {
                // The extraction path is obtained only when the first supported entry appears.
                dir = ZipDotNet.CreateExtractPath(filePath);
              }
              var extractedFilePath = Path.Combine(dir, $"Part_{i:000}{extension}");
              try
              {
                Md5Value md5; 
                using (var fileStream = File.Create(extractedFilePath))
                {
                  extr.ExtractFile(afi.Index, fileStream);
                  // An encrypted entry that produced no bytes is taken as a wrong password, and
                  // the whole attempt is abandoned.
                  if (afi.Encrypted && fileStream.Length == 0)
                  {
                    return null;
                  }
                }
                // The hash is computed after the stream is closed so that all written bytes are on
                // disk.
                md5 = Md5Value.CreateMD5(extractedFilePath);
                extractedFileHashes.Add(md5.AsString);
                extractedFilePaths.Add(extractedFilePath);
              }
              catch (ExtractionFailedException ex)
              {
                // For encrypted entries this message is read as a wrong password; otherwise the
                // entry is logged and skipped while the rest continue.
                if (afi.Encrypted 
                  && ex.Message.Contains("File is corrupted."))
                {
                    return null;
                }
                log.Warn(
                  $"Error reading the file '{afi.FileName}' of the zip '{filePath}'!",
                  ex);
              }
              catch (SevenZipExtractionFailedException ex)
              {
                if (afi.Encrypted
                  && ex.Message.Contains("File is corrupted."))
                {
                  return null;
                }
                log.Warn(
                  $"Error reading the file '{afi.FileName}' of the zip '{filePath}'!",
                  ex);
              }
              catch (InvalidDataException ex)
              {
                // Data errors skip only this entry, which is logged and left out of the hashes and
                // paths.
                log.Warn(
                  $"Error reading the file '{afi.FileName}' of the zip '{filePath}'!",
                  ex);
                // corrupt (ZipDownloadTest)
              }
            }
          }
          ei.FileHashes = extractedFileHashes;
          ei.ExtractedFiles = extractedFilePaths;
          ei.Body = sbFiles.ToString();
          return ei;
        }
        catch (SevenZipArchiveException ex)
        {
          // Only during password attempts does the library's wrong-password message on open yield
          // null; in the names-only pass, and for any other message, the error is logged and
          // rethrown.
          if (!namesOnly 
            && ex.Message.Contains("Invalid archive: open/read error! Is it encrypted and a wrong password was provided?\nIf your archive is an exotic one, it is possible that SevenZipSharp has no signature for its format and thus decided it is TAR by mistake."))
          {
            return null;
          }
          log.Warn(
            $"Error reading the zip '{filePath}'!",
            ex);
          throw;
        }
      }
    }

    public void Init(IDictionary<string, string> arguments)
    {
      // set default args
      if (arguments == null)
      {
        arguments = new Dictionary<string, string>();
      }

      log.InfoFormat("Init of 7Zip:");

      libraryPath = null;
      // Without LibraryPath, the default install under Program Files must exist; a configured path
      // is not checked here.
      if (!arguments.TryGetValue("LibraryPath", out libraryPath))
      {
        libraryPath = Path.Combine(
          Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
          @"7-Zip\7z.dll");
        if (!File.Exists(libraryPath))
        {
          throw new ArgumentException(
            "The library of 7-zip was not found in the default location of '"
            + libraryPath + "', use the setting: 'LibraryPath' to configure it!");
        }
      }
      // A static call, so the library path applies to every instance in the process.
      SevenZipCompressor.SetLibraryPath(libraryPath);
      log.InfoFormat("LibraryPath: '{0}'", libraryPath);

      // Reset so that a repeated Init does not accumulate passwords.
      passwordList = new List<string>() { null };
      
      if (arguments.TryGetValue("Password", out string pw))
      {
        passwordList.Add(pw);
      }
      if (arguments.TryGetValue("PasswordFile", out string pwFile))
      {
        // Each line is one password; duplicates within the file are dropped, but one equal to the
        // Password setting stays and is tried twice. An empty line opens without a password.
        passwordList.AddRange(File.ReadAllLines(pwFile).Distinct());
      }
      // The count excludes the leading null entry.
      log.InfoFormat("Passwords:   '{0}'", passwordList.Count - 1);
    }

    public void Shutdown()
    {
    }

    #endregion
  }
}
