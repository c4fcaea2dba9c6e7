/*
 * Imports a .docx file chosen by the user as text. The file is copied to a temporary path and
 * unpacked into a temporary folder. WordExporter.transformXmlFileToText then runs its
 * word\document.xml through an embedded stylesheet. ImportWord returns that text, or an empty
 * string when the dialog is canceled or a step throws, after the error has been shown.
 */
using System;
using System.IO;
using Ionic.Zip;

namespace talnelor
{
	public class WordImporter
	{
		public WordImporter()
		{

		}

		static string GetTempWordFilePath()
		{
			return FileManager.CreateFileWithUniqueName(App.TempPath, "tmpword.docx", 2048);
		}

		private static string GetTempWordFolderFilePath()
		{
			return FileManager.CreateFileWithUniqueName(App.TempPath, "tmpword", 2048);
		}

		static string importWordInternal(string fileName)
		{
			var tempDirectory = App.TempPath;
			var tmpWord = GetTempWordFilePath();
			var tmpWordFolder = GetTempWordFolderFilePath();

			var tmpWordDocument = Path.Combine(tmpWordFolder, @"word\document.xml");

			File.Copy(fileName, tmpWord);
			using (ZipFile zip = ZipFile.Read(tmpWord))
			{
				// The archive is read from the temporary copy, and OverwriteSilently replaces any
				// file already in the target folder.
				zip.ExtractAll(tmpWordFolder, ExtractExistingFileAction.OverwriteSilently);
			}

			// true enables document() in the stylesheet, resolved relative to the word folder that
			// holds document.xml.
			return WordExporter.transformXmlFileToText(tmpWordDocument, "talnelor.Resources.wordml2markdown.xsl", true);
		}

		public static string ImportWord()
		{
			try
			{
				Microsoft.Win32.OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog();
				openFileDialog1.DefaultExt = ".docx";
				openFileDialog1.Filter = "MS Word Documents|*.docx|All files (*.*)|*.*";

				bool? result = openFileDialog1.ShowDialog();

				if (result == true)
				{

					return importWordInternal(openFileDialog1.FileName);

				}
			}
			catch (Exception e)
			{
				System.Windows.MessageBox.Show(e.ToString());
			}

			return string.Empty;
		}




	}
}
