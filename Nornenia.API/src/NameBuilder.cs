/*
 * Splits file names into base and extension, and rebuilds names with an optional counter and a
 * length cap.
 */
using System;
using Nornenia.Unify.Common;
using A = inPoint.Common.L10n;

namespace Nornenia.API
{
	public class NameBuilder : INameBuilder
	{
		public string GetExtension(bool isDocument, string nameWithExtension)
		{
			if (nameWithExtension == null) return null;
			if (!isDocument) return String.Empty;
			// The extension starts at the last separator and includes it; a name with no separator
			// gives an empty string.
			int extensionIndex = nameWithExtension.LastIndexOf(A._("0124"));
			if (extensionIndex < 0) return "";
			return nameWithExtension.Substring(extensionIndex);
		}

		public string GetFileNameWithoutExtension(string nameWithExtension, string extension)
		{
			if (String.IsNullOrEmpty(extension)) return nameWithExtension;
			if (nameWithExtension == null || nameWithExtension.Length < extension.Length)
				throw new InvalidOperationException(A._("342A27433B095F5244441E0C1555") + nameWithExtension.ToStringEx() + A._("30072D42677F551339230466") + extension.ToStringEx());
			// Cuts by length only, without checking that the name ends with extension: a
			// 10-character name and a 4-character extension leave the first 6 characters.
			return nameWithExtension.Substring(0, nameWithExtension.Length - extension.Length);
		}

		public string BuildName(string baseName, int? counter = null, string ext = null, int maxLength = int.MaxValue)
		{
			if (baseName == null) return null;
			var suffix = counter == null
				? ext ?? ""
				: String.IsNullOrEmpty(baseName)
				? String.Format(A._("307603590032211A1C0B232E000856091D204C"), counter, ext)
				: String.Format(A._("3040040601190E0E2C2019052813595C5E6A4E"), counter, ext);
			// When the suffix alone reaches maxLength, the base is not cut and the result exceeds
			// the cap. Otherwise the base is cut to fit: a base of 8, a suffix of 4 and a cap of
			// 10 give a base of 6.
			var maxBaseNameLength = maxLength - suffix.Length;
			if (maxBaseNameLength > 0)
			{
				if (baseName.Length <= maxBaseNameLength) return baseName + suffix;
				return baseName.Substring(0, maxBaseNameLength) + suffix;
			}
			return baseName + suffix;
		}
	}
}
