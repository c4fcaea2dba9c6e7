/*
 * Turns the editor's markdown into a .docx file with the help of an embedded browser.
 * startExportProcessAsync converts the markdown to HTML and loads it into the browser.
 * runPostLoadScript then injects the template scripts, asks the page for its image list and final
 * HTML, and cleans that HTML into XML for a chain of XSLT stylesheets. It unpacks an embedded Word
 * template into tempDirectory, has an external converter write the template's document.xml, copies
 * the images into the template's media folder and zips the folder to finalFileName. The export
 * ends with NotifyExportDone or NotifyExportCanceled, and the static transform helpers also serve
 * the Word import.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using HtmlAgilityPack;
using System.Diagnostics;
using Ionic.Zip;
using System.Threading.Tasks;
using CefSharp;
using Newtonsoft.Json.Linq;
using CefSharp.Wpf;
using System.Windows;


namespace talnelor
{
	class WordExporter : BaseExporter
	{
		/// <summary>
		/// Milliseconds, 60 seconds, that the external converter may run before it is killed.
		/// </summary>
		const int timeout = 60000;

		public Boolean ExportInProgress { get; private set; }

		public WordExporter()
		{
		}

		protected override async Task startExportProcessAsync()
		{
			ExportInProgress = true;

			// The handler stays attached until runPostLoadScript's continuations finish or cancel
			// the export.
			browser.LoadingStateChanged += Browser_LoadingStateChanged;

			var mappings = new OffsetsMappingManager();
			var html = converter.convert(markdown, MarkdownConversionOptions.None, ref mappings, false);

			html = "<html><head>\n<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\" /><meta charset=\"utf-8\"></head><body>" + html + "</body></html>";
			await LoadHtmlAsync(browser, html);

			
		}

		/// <summary>
		/// Order matters here. The polyfills come first, then KaTeX, SmartTables and the template
		/// script, whose Template object the two calls below use. Word.js comes last, and its
		/// Word.preprocessImages is called later. A resource that is missing or empty is left out.
		/// </summary>
		private string getWordJsScript()
		{
			var sb = new StringBuilder();

			// inject url polyfill, some browsers do not support constructor "new url()" e.g. IE & phantomjs
			var urlPolyFills = getResource("talnelor.Resources.url.polyfill.min.js", true);
			if (urlPolyFills != string.Empty)
				sb.AppendLine(urlPolyFills);

			// inject misc polyfills
			var miscPolyFills = getResource("talnelor.Resources.misc.polyfill.js", true);
			if (miscPolyFills != string.Empty)
				sb.AppendLine(miscPolyFills);

			// KaTeX is read as plain text, while the other resources are decrypted.
			var katex = getResource("talnelor.Resources.KaTeX.js", false);
			if (katex != string.Empty)
				sb.AppendLine(katex);

			var smartTables = getResource("talnelor.Resources.SmartTables.js", true);
			if (smartTables != string.Empty)
				sb.AppendLine(smartTables);

			var templateJs = WebKitCommonHelpers.TemplateJs();
			if (templateJs != string.Empty)
				sb.AppendLine(templateJs);


			sb.AppendLine("Template.updateMath('mathml');");
			

			sb.AppendLine("Template.updateSmartTables();");

			var wordJs = getResource("talnelor.Resources.Word.js", true);
			if (wordJs != string.Empty)
				sb.AppendLine(wordJs);

			return sb.ToString();
		}

		protected override void runPostLoadScript()
		{

			string js = getWordJsScript();

			// Everything after the script runs in task continuations, so this method returns
			// before the export has finished.
			browser.GetMainFrame().EvaluateScriptAsync(js).ContinueWith(x =>
			{
				// A faulted or canceled script task is treated like a response with no result, and
				// the export is canceled.
				var responseAfterTemplateJs = x.Status == TaskStatus.RanToCompletion ? x.Result : null;
				string imageJson = string.Empty;

				if (responseAfterTemplateJs != null && responseAfterTemplateJs.Success && (responseAfterTemplateJs.Result != null))
				{
					
					//preprocess images only after template has been included
					var imageTask = browser.EvaluateScriptAsync("Word.preprocessImages();");
					// The image list is read alongside the document. imageRead.Wait below makes
					// sure imageJson is set before the images are copied.
					var imageRead = imageTask.ContinueWith(t =>
					{
						if (!imageTask.IsFaulted)
						{
							var response = imageTask.Result;

							if (response.Success && (response.Result != null))
							{
								imageJson = response.Result.ToString();

							}
						}

					});


					var htmlDocument = string.Empty;
					// ended records that a branch below has already sent a notification, so the
					// follow-up continuation does not cancel a second time.
					var ended = false;
					var getDocTask = browser.EvaluateScriptAsync("document.documentElement.innerHTML;");

					getDocTask.ContinueWith(t =>
					{
						if (!getDocTask.IsFaulted)
						{
							var response = getDocTask.Result;

							if (response.Success && (response.Result != null))
							{
								
								htmlDocument = response.Result.ToString();


								if (!string.IsNullOrEmpty(htmlDocument))
								{

										htmlDocument = cleanHtml(htmlDocument);
										htmlDocument = preTransform(htmlDocument);
										



										// The template is unpacked first because runFinalTransform
										// writes into its word folder.
										if (unzipWordTemplate() && runFinalTransform(htmlDocument))
										{
											imageRead.Wait();
											if (imageJson != string.Empty)
											{
												copyImages(imageJson);
											}

											zipWordDoc();

											ended = true;
											browser.LoadingStateChanged -= Browser_LoadingStateChanged;
											NotifyExportDone();
										}
										else
										{
											ended = true;
											browser.LoadingStateChanged -= Browser_LoadingStateChanged;
											NotifyExportCanceled();
										}

									
								}
							}
						}

					}).ContinueWith(t =>
					{
						// A document that could not be read, or a step that threw, stops the export too.
						if (!ended)
						{
							browser.LoadingStateChanged -= Browser_LoadingStateChanged;
							NotifyExportCanceled();
						}
					});



				}
				else
				{
					// The script failed: the export stops.
					browser.LoadingStateChanged -= Browser_LoadingStateChanged;
					NotifyExportCanceled();
				}

			});

			// This flag is cleared as soon as the script is dispatched, while the continuations
			// may still be running.
			this.ExportInProgress = false;
		}

		//load embedded resource content and decrypt it when it is encrypted
		private static string getResource(string resName, bool encrypted = true)
		{
			// An absent resource leaves the empty string, which callers treat as "skip".
			string result = string.Empty;
			using (System.IO.Stream stream = typeof(MdEditor).Assembly.GetManifestResourceStream(resName))
			{
				if (stream != null)
					using (System.IO.StreamReader sr = new System.IO.StreamReader(stream))
					{
						result = sr.ReadToEnd();
					}
			}



			if (encrypted)
			{
				if (!string.IsNullOrEmpty(result))
				{
					string key = "<resource-decryption-key>";
					result = XXTea.Decrypt(result, key);
				}

				// NUL characters in the result are replaced by spaces before the text is used as
				// script or stylesheet.
				result = result.Replace('\0', ' ');
			}

			return result;
		}

		/// <summary>
		/// Stylesheets are read through getResource with its default, so they are always decrypted.
		/// </summary>
		private static XmlReader getXslt(string xsltName)
		{
			string xsltString = getResource(xsltName);
			if (xsltString != null)
			{
				return XmlReader.Create(new StringReader(xsltString));
			}
			return null;
		}

		/// <summary>
		/// Runs an embedded stylesheet over an XML file and returns the result as a string.
		/// document() calls, which are allowed only with useDocFunctions, resolve through a
		/// LocalXmlResolver built from the input file's directory. On any error a message box is
		/// shown and an empty string is returned.
		/// </summary>
		public static string transformXmlFileToText(string inputFileName, string xsltName, bool useDocFunctions = false)
		{
			XslCompiledTransform xslTransform = new XslCompiledTransform();
			XmlReader xsltReader = getXslt(xsltName);
            string output = "";

			if (xsltReader != null)
			{
				StringBuilder outString = new StringBuilder();

				try
				{
					if (useDocFunctions)
					{
						xslTransform.Load(xsltReader, new XsltSettings(true, false), new XmlUrlResolver());
					}
					else
					{
						xslTransform.Load(xsltReader);
					}

					XmlUrlResolver local = new XmlUrlResolver();

					XmlReaderSettings settings = new XmlReaderSettings();
					settings.XmlResolver = local;
					// The writer takes the stylesheet's own output settings, so its xsl:output
					// method and indentation apply.
					using (XmlWriter writer = XmlWriter.Create(outString, xslTransform.OutputSettings))
					{

						using (XmlReader xmlReader = XmlReader.Create(inputFileName, settings))
						{
							xslTransform.Transform(xmlReader, null, writer, new LocalXmlResolver(Path.GetDirectoryName(inputFileName)));
						}
						output = outString.ToString();
					}

				}
				catch (Exception e)
				{
					MessageBox.Show(e.ToString());
				}

				return output;

			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns the stylesheet's text output. On an error a message box is shown and whatever
		/// the writer holds, possibly nothing, is returned.
		/// </summary>
		public static string transformStringToText(string input, string xsltName, bool useDocFunctions = false)
		{
			XslCompiledTransform xslTransform = new XslCompiledTransform();
			XmlReader xsltReader = getXslt(xsltName);

			if (xsltReader != null)
			{
				using (StringWriter outString = new StringWriter())
				{

					try
					{
						if (useDocFunctions)
						{
							xslTransform.Load(xsltReader, new XsltSettings(true, false), new XmlUrlResolver());
						}
						else
						{
							xslTransform.Load(xsltReader);
						}
						XmlReader xmlReader = XmlReader.Create(new StringReader(input));
						
						xslTransform.Transform(xmlReader, null, outString);
					}
					catch (Exception e)
					{
						MessageBox.Show(e.ToString());
					}

					return outString.ToString();
				}
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// preTransform chains these calls, and the XML written here is the input of the next
		/// stylesheet. On an error a message box is shown and the partial text is returned.
		/// </summary>
		public static string transformStringToXml(string input, string xsltName, bool useDocFunctions = false)
		{
			XslCompiledTransform xslTransform = new XslCompiledTransform();
			XmlReader xsltReader = getXslt(xsltName);

			if (xsltReader != null)
			{
				using (UTF8StringWriter outString = new UTF8StringWriter())
				{
					using (XmlWriter writer = XmlWriter.Create(outString))
					{
						try
						{
							if (useDocFunctions)
							{
								xslTransform.Load(xsltReader, new XsltSettings(true, false), new XmlUrlResolver());
							}
							else
							{
								xslTransform.Load(xsltReader);
							}

							XmlReader xmlReader = XmlReader.Create(new StringReader(input));

							xslTransform.Transform(xmlReader, writer);
						}
						catch (Exception e)
						{
							MessageBox.Show(e.ToString());
						}
						return outString.ToString();
					}
				}
			}
			else
			{
				return string.Empty;
			}
		}

		private string converterPath()
		{
			// The converter executable is expected beside the application. If it is missing the
			// user is told, but the path is still returned, and starting the process then fails
			// inside runIaConverter.
			var fullPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iacnv.exe");

			if (!System.IO.File.Exists(fullPath))
			{
				MessageBox.Show("Cannot find iA Converter console app: " + fullPath + "\nTry to reinstall the application");
			}

			return fullPath;
		}

		private Boolean runIaConverter(string inputPath, string outputPath)
		{
			Boolean converted = false;
			var sb = new StringBuilder();

			// Each path is quoted so that spaces in it do not split it into several arguments.
			sb.AppendFormat(" \"{0}\" ", inputPath);
			sb.AppendFormat(" \"{0}\" ", outputPath);
			

			using (var p = new Process())
			{
				p.StartInfo.FileName = converterPath();
				p.StartInfo.Arguments = sb.ToString();
				p.StartInfo.UseShellExecute = false;

				p.StartInfo.RedirectStandardOutput = false;
				p.StartInfo.RedirectStandardError = false;
				p.StartInfo.RedirectStandardInput = false;

				p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				p.StartInfo.CreateNoWindow = true;

				try
				{
					p.Start();
					
					// On timeout the process is killed and converted stays false.
					if (!p.WaitForExit(timeout))
					{
						if (!p.HasExited)
						{
							p.Kill();
						}
					}
					else
					{
						// Only a converter that finished cleanly has written the document part.
						converted = p.ExitCode == 0;
					}
				}
				catch (Exception e)
				{
					MessageBox.Show(e.ToString());
				}

			}

			

			return converted;
		}
		private void removeComments(HtmlNode node)
		{
			if (node.HasChildNodes)
			{
				// After a removal the index steps back, so the sibling that moved into slot i is
				// checked too. For children [comment, comment, p], both comments are removed and p
				// stays. The recursion then descends into the remaining children.
				for (int i = 0; i < node.ChildNodes.Count; i++)
				{
					if (node.ChildNodes[i].NodeType == HtmlNodeType.Comment)
					{
						node.ChildNodes.RemoveAt(i);
						i--;
					}
				}

				foreach (HtmlNode child in node.ChildNodes)
				{
					removeComments(child);
				}
			}
		}

		private string cleanHtml(string dirtyHtml)
		{
			// Named HTML entities are substituted first, because the XSLT steps parse the result
			// as XML, which predefines only five entities.
			dirtyHtml = StringHtmlEntities.SubstituteNamedEntities(dirtyHtml);

			HtmlDocument doc = new HtmlDocument();
			doc.OptionFixNestedTags = true;
			doc.OptionAutoCloseOnEnd = true;
			// Empty elements are written in XML style, such as <br />, so the output can be read
			// by XmlReader.
			doc.OptionWriteEmptyNodes = true;
			doc.LoadHtml(dirtyHtml);
			removeComments(doc.DocumentNode);

			// innerHTML leaves out the root element, so it is put back around the cleaned markup.
			return "<html>" + doc.DocumentNode.OuterHtml + "</html>";
		}

		private string preTransform(string input)
		{
			// Five stylesheets run in a fixed order, each reading the XML the previous one wrote.
			var postprocessed = transformStringToXml(input, "talnelor.Resources.html2wordml-preprocess.xsl");
			postprocessed = transformStringToXml(postprocessed, "talnelor.Resources.html2wordml-preprocess-wrap-spaces.xsl");
			postprocessed = transformStringToXml(postprocessed, "talnelor.Resources.html2wordml-preprocess-inline-elements.xsl");
			postprocessed = transformStringToXml(postprocessed, "talnelor.Resources.html2wordml-preprocess-unwrap-spaces.xsl");
			postprocessed = transformStringToXml(postprocessed, "talnelor.Resources.mathml2omml.xsl");

			return postprocessed;

		}

		private bool unzipWordTemplate()
		{
			bool result = false;
			// The archive's entries land under default.docx in tempDirectory, the folder the later
			// steps use. DoNotOverwrite keeps any file already there, and the method returns false
			// only when the resource is absent.
			using (System.IO.Stream stream = typeof(MdEditor).Assembly.GetManifestResourceStream("talnelor.Resources.default.docx.zip"))
			{
				if (stream != null)
				{
					using (ZipFile zip = ZipFile.Read(stream))
					{
						zip.ExtractAll(tempDirectory, ExtractExistingFileAction.DoNotOverwrite);
						result = true;
					}
				}
			}
			return result;
		}

		private bool runFinalTransform(string input)
		{
			// input.xml is the converter's input, and document.xml, the template's main document
			// part, is its output.
			string tempDocumentPath = Path.Combine(Path.Combine(tempDirectory, "default.docx\\word\\input.xml"));
			string tempOutputFile = Path.Combine(Path.Combine(tempDirectory, "default.docx\\word\\document.xml"));
			File.WriteAllText(tempDocumentPath, input);

			return runIaConverter(tempDocumentPath, tempOutputFile);
			

		}

		private void copyImages(string json)
		{
			try
			{
				// The media folder is emptied first so that only this export's images end up in
				// the archive. Errors, such as a missing folder, are ignored.
				var directoryInfo = new DirectoryInfo(Path.Combine(tempDirectory, "default.docx\\word\\media"));

				foreach (var file in directoryInfo.GetFiles())
				{
					file.Delete();
				}
			}
			catch (Exception e)
			{

			}



			var images = JArray.Parse(json);
			int imgCounter = 1;

			foreach (var img in images)
			{

				var imguri = new Uri((string)img);
				var imagePath = imguri.LocalPath;
				var destImage = Path.Combine(Path.Combine(tempDirectory, "default.docx\\word\\media"), "image" + imgCounter.ToString() + Path.GetExtension(imagePath).ToLower());
				try
				{
					System.IO.File.Copy(imagePath, destImage);
				}
				catch (Exception e)
				{

				}
				++imgCounter;
			}

		}

		private void zipWordDoc()
		{

			using (var zip = new ZipFile())
			{
				// create the zip
				// add the document folder to the zip
				zip.AddDirectory(Path.Combine(tempDirectory, "default.docx"), "");


				// save the zip
				zip.Save(finalFileName);

			}


		}
		void webBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
		{

		}
	}
	
}
