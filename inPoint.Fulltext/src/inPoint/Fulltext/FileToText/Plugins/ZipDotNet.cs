/*
 * Extracts text and embedded files from ZIP and GZip archives, choosing the format from the first
 * bytes of the file rather than its extension. For ZIP, the body lists every entry's path, and
 * entries whose extension is in the supported list are copied into a sibling .tmp directory. For
 * GZip, the body is the inner file name, and the single stream is decompressed the same way when
 * its extension is supported. Each copy goes through CopyWithMD5, so the returned hashes line up
 * with the extracted files. Any failure other than an existing FileToTextFault is rewrapped as
 * one.
 */
using System;
using System.IO;
using System.Collections.Generic;
using log4net;
using Nornenia.Archive;
using Nornenia.Unify.Common;
using inPoint.Fulltext.API.FileToText;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Security.Cryptography;

namespace inPoint.Fulltext.FileToText.Plugins
{
	/// <summary>
	/// Plugin to extract the data of Zip files.
	/// </summary>
	public class ZipDotNet : IFileToText
	{
		static readonly log4net.ILog log = log4net.LogManager.GetLogger("inPoint.Fulltext.FileToText.Plugins.ZipDotNet");

		/// <summary>
		/// Recognizes GZip only by its two leading bytes and a length of at least 10 bytes.
		/// </summary>
		private bool IsGZ(byte[] header, long totalLength)
		{
			if (totalLength >= 10)
			{
				if (header[0] == 0x1F && header[1] == 0x8B) //'1F,8b,..
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Requires the PK 03 04 signature and a length of at least 22 bytes.
		/// </summary>
		private bool IsZip(byte[] header, long totalLength)
		{
			if (totalLength >= 22)
			{
				if (header[0] == 'P' && header[1] == 'K' && header[2] == 0x03 && header[3] == 0x04) //'PK'+0x03+0x04
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Extract the text content of the file defined by <paramref name="filePath"/> and
		/// return it with extracted properties.
		/// </summary>
		/// <param name="filePath">An absolute path to the document which should be processed.</param>
		/// <returns>The extracted data.</returns>
		/// <exception cref="FaultException{FileToTextFault}">Could not extract the document.</exception>
		public ExtractInfo Extract(string filePath, List<string> supportedExtensions)
		{
			try
			{
				// Opened with read, write and delete sharing, so files still held open by other
				// processes can be read.
				using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
				{
					var header = new byte[4];
					fs.Read(header, 0, 4);
					// Rewinds after sniffing the header so the archive readers start at byte 0.
					fs.Position = 0;
					if (IsZip(header, fs.Length))
					{
						return ExtractZip(fs, filePath, supportedExtensions);
					}
					else if (IsGZ(header, fs.Length))
					{
						return ExtractGZ(fs, filePath, supportedExtensions);
					}
					var hexValue = string.Join(",", header.Select(x => x.ToString("X2")));
					throw FileToTextFault.CreateFault(unchecked((int)0x80070057),
						$"The file '{filePath}' is not a valid GZ or ZIP File (Header: {hexValue}, Size: {fs.Length}) ",
						true, nameof(Extract));
				}
			}
			catch (Exception ex) when (ex is not FaultException<FileToTextFault>)
			{
				// Wraps unexpected exceptions, keeping their HResult and full text; the filter
				// lets faults raised above pass through unchanged.
				throw FileToTextFault.CreateFaultExMessage(ex.HResult, "The file '" + filePath + "' could not be extracted! " + ex.Message, ex.ToString(), false, nameof(Extract));
			}
		}

		/// <summary>
		/// Combines the archive's directory with its file name plus .tmp, e.g. a.zip gives
		/// a.zip.tmp; CreateDirectory does nothing if the directory already exists.
		/// </summary>
		internal static string CreateExtractPath(string filePath)
		{
			var dir = Path.GetDirectoryName(filePath);
			var mainPart = Path.GetFileName(filePath);
			var result = PathHelper.BuildPath(dir, mainPart + ".tmp", 200);
			Directory.CreateDirectory(result);
			return result;
		}

		private ExtractInfo ExtractZip(FileStream fs, string filePath, List<string> supportedExtensions)
		{
			var result = new ExtractInfo();
			var hashes = new List<string>();
			var fileList = new List<string>();

			var content = new StringBuilder();

			using (var za = new ZipArchive(fs))
			{
				string extractPath = null;

				// Counts every entry, skipped ones too, so part names follow the archive position:
				// a third entry doc.pdf becomes Part_002.pdf.
				var i = -1;
				foreach (var entry in za.Entries)
				{
					i++;
					// Directory entries, which have an empty Name, and empty entries are skipped
					// entirely.
					if (entry.Length > 0 && !string.IsNullOrEmpty(entry.Name))
					{
						var ext = Path.GetExtension(entry.Name).ToLower();
						content.AppendLine(entry.FullName?.Replace('/', '\\'));

						// Extensions are lowercased and include the dot, so the supported list
						// must hold values like .pdf.
						if (supportedExtensions != null && supportedExtensions.Contains(ext))
						{
							// Created lazily, so an archive with no supported entries creates no
							// directory.
							if (extractPath == null)
								extractPath = CreateExtractPath(filePath);
							var path = Path.Combine(extractPath, $"Part_{i:000}{ext}");
							try
							{
								using (var fsTarget = File.Create(path))
								using (var reader = entry.Open())
								{
									var total = 0L;
									var md5 = CopyWithMD5(reader, fsTarget, out total);
									// An entry that yields no bytes is left out of both lists,
									// though its empty part file stays on disk.
									if (total == 0)
									{
										log.Warn("Error reading the file '" + entry.Name + "' of the zip '" + filePath + "' - no data was read!");
										continue;
									}
									// The hash and the path are added only on success, which keeps
									// FileHashes and ExtractedFiles aligned by index.
									hashes.Add(md5.AsString);
								}
								fileList.Add(path);
							}
							catch (InvalidDataException ex)
							{
								log.Warn("Error reading the file '" + entry.Name + "' of the zip '" + filePath + "'!", ex);
							}
						}

					}
				}

				result.FileHashes = hashes;
				result.ExtractedFiles = fileList;
				result.Body = content.ToString();

				return result;
			}
		}

		private ExtractInfo ExtractGZ(FileStream fs, string filePath, List<string> supportedExtensions)
		{
			// Uses the archive name without its last extension: report.pdf.gz gives report.pdf and
			// the extension .pdf.
			var fileName = Path.GetFileNameWithoutExtension(fs.Name);
			var ext = Path.GetExtension(fileName).ToLowerInvariant();

			var result = new ExtractInfo();
			if (supportedExtensions != null && supportedExtensions.Contains(Path.GetExtension(ext)))
			{
				var path = Path.Combine(CreateExtractPath(filePath), "Part_000_" + ext);
				// leaveOpen keeps fs alive for the caller's using block.
				using (var gzipStream = new GZipStream(fs, CompressionMode.Decompress, true))
				using (var fsTarget = File.Create(path))
				{
					var total = 0L;
					var md5 = CopyWithMD5(gzipStream, fsTarget, out total);
					result.FileHashes = new List<string>() { md5.AsString };
				}
				result.ExtractedFiles = new List<string>() { path };
			}
			// The body is just the inner file name, whether or not the file was extracted.
			result.Body = fileName + "\r\n";
			return result;
		}

		/// <summary>
		/// Copies in 32 KB blocks while feeding the same bytes to MD5, so the hash covers exactly
		/// what was written; the final zero-length read ends the loop, and TransformFinalBlock
		/// finishes the hash.
		/// </summary>
		internal static Md5Value CopyWithMD5(Stream source, Stream target, out long copied)
		{
			MD5 md5Hash = MD5.Create();
			byte[] data = new byte[32 * 1024];//32KB
			int read = 0;
			copied = 0;
			do
			{
				read = source.Read(data, 0, data.Length);
				copied += read;
				target.Write(data, 0, read);
				md5Hash.TransformBlock(data, 0, read, data, 0);
			}
			while (read > 0);
			md5Hash.TransformFinalBlock(data, 0, 0);
			return (Md5Value)md5Hash.Hash;
		}

		/// <summary>
		/// Called just after the instance of this object was created.
		/// Please see the general description of the class <see cref="IFileToText"/> for further details.
		/// </summary>
		/// <param name="arguments">The arguments for this plugin.</param>
		public void Init(IDictionary<string, string> arguments)
		{
		}

		public void Shutdown()
		{
		}
	}
}
