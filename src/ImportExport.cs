/*
 * Gathers the app's non-browser import and export paths. Markdown can be rendered to HTML in
 * process, saved through a dialog as plain markdown or HTML text, or handed to an external
 * pandoc.exe for docx and epub files. The pandoc path goes through RunPandoc. It starts the tool
 * in the assembly folder, writes the text to its standard input as UTF-8, and returns its output
 * or error text; IsPandocInstalled checks first that the tool can be found. The dialog methods
 * catch exceptions and report through message boxes or empty return values.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml.Serialization;

namespace talnelor {
    internal static class ImportExport {
        /// <summary>
        /// UseShellExecute must be false for the output and error redirection to work. Both streams
        /// are decoded as UTF-8 to match the encoding written to standard input. Relative paths
        /// given in arguments resolve against the assembly folder.
        /// </summary>
        private static ProcessStartInfo PandocStartInfo(string arguments, bool redirectInput) {
            return new ProcessStartInfo {
                FileName = "pandoc.exe",
                Arguments = arguments,
                RedirectStandardInput = redirectInput,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8,
                StandardErrorEncoding = System.Text.Encoding.UTF8,
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = talnelor.Utility.AssemblyFolder(),
            };
        }

        /// <summary>
        /// convert needs an offsets map passed by ref, but the filled map is discarded here; only
        /// the HTML string is returned.
        /// </summary>
        public static string ToHtml(string input) {
            var renderer = new MarkDownConverter();
            var offsets = new OffsetsMappingManager();
            return renderer.convert(input, MarkdownConversionOptions.None, ref offsets, false);
        }

        private static string ExportToDocxInternal(string markdown, string path) {
            // The output path is quoted so a path with spaces stays one argument. markdown_mmd
            // makes pandoc read the input as MultiMarkdown.
            return RunPandoc(markdown, string.Format("-f markdown_mmd -t docx -o \"{0}\"", path));
        }

        private static string ExportToPdfInternal(string markdown, string path) {
            // There is no -t option, so pandoc picks the output format from the extension of path.
            return RunPandoc(markdown, string.Format("-f markdown_mmd -o \"{0}\"", path));
        }

        private static string ExportToEPubInternal(string markdown, string path) {
            return RunPandoc(markdown, string.Format("-f markdown_mmd -t epub -o \"{0}\"", path));
        }

        /// <summary>
        /// Canceling the dialog shows the error message rather than nothing. The string RunPandoc
        /// returns is not checked; pandoc failures surface only through RunPandoc's own error box.
        /// </summary>
        public static void ExportToEpub(string text) {
            try {
                var dlg = new Microsoft.Win32.SaveFileDialog() {
                    FileName = "Document",
                    DefaultExt = ".epub",
                    Filter = "EPub documents (.epub)|*.epub"
                };

                var result = dlg.ShowDialog();

                if (result == true) {
                    ExportToEPubInternal(text, dlg.FileName);

                    System.Windows.MessageBox.Show("Export Done");
                }
                else {
                    System.Windows.MessageBox.Show("Error during export");
                }
            }
            catch (Exception) {
                System.Windows.MessageBox.Show("An error occured saving your file", "iA Writer DocX Export", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes the text unchanged and returns the chosen path. Cancel and any exception both
        /// yield an empty string.
        /// </summary>
        public static string ExportToMarkdown(string text) {
            try {
                var dlg = new Microsoft.Win32.SaveFileDialog() {
                    FileName = SdApp.GetInstance().FileMngr.CurrentFileName(),

                    DefaultExt = ".md",
                    Filter = "Markdown documents (.md)|*.md"
                };

                var result = dlg.ShowDialog();

                if (result == true) {
                    System.IO.File.WriteAllText(dlg.FileName, text);

                    return dlg.FileName;
                }
            }
            catch (Exception) {
            }

            return "";
        }

        /// <summary>
        /// Same as ExportToMarkdown but with an .htm extension. The text is written as given, so
        /// the caller must pass finished HTML.
        /// </summary>
        public static string ExportToHtml(string text) {
            try {
                var dlg = new Microsoft.Win32.SaveFileDialog() {
                    FileName = SdApp.GetInstance().FileMngr.CurrentFileName(),

                    DefaultExt = ".htm",
                    Filter = "Html documents (.htm)|*.htm"
                };

                var result = dlg.ShowDialog();

                if (result == true) {
                    System.IO.File.WriteAllText(dlg.FileName, text);

                    return dlg.FileName;
                }
            }
            catch (Exception) {
            }

            return String.Empty;
        }

        /// <summary>
        /// Canceling does nothing; only exceptions show the error box, and the pandoc result is not
        /// checked.
        /// </summary>
        public static void ExportToDocX(string text) {
            try {
                var dlg = new Microsoft.Win32.SaveFileDialog() {
                    FileName = "Document", // Default file name
                    DefaultExt = ".docx", // Default file extension
                    Filter = "Word documents (.docx)|*.docx" // Filter files by extension
                };

                var result = dlg.ShowDialog();

                if (result == true) {
                    ExportToDocxInternal(text, dlg.FileName);

                    System.Windows.MessageBox.Show("Export Done");
                }
            }
            catch (Exception) {
                System.Windows.MessageBox.Show("An error occured saving your file", "iA Writer DocX Export", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs the Windows where command to search the path for pandoc.exe; where exits with 0
        /// only when it finds a match. Win32Exception covers failure to start where itself; other
        /// exceptions propagate.
        /// </summary>
        public static bool IsPandocInstalled() {
            try {
                var proc = new Process();
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.FileName = "where";
                proc.StartInfo.Arguments = "pandoc.exe";
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.RedirectStandardError = true;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.CreateNoWindow = true;
                proc.Start();
                proc.WaitForExit();
                return proc.ExitCode == 0;
            }
            catch (System.ComponentModel.Win32Exception) {
                return false;
            }
        }

        /// <summary>
        /// On a zero exit it returns pandoc's standard output, which is empty for the -o runs above
        /// because pandoc writes the file itself. On a nonzero exit it returns the error text, or a
        /// fixed placeholder when that is blank. If the process can't be started, the input text
        /// comes back. A null text leaves standard input unredirected, for runs where args name the
        /// input.
        /// </summary>
        public static string RunPandoc(string text, string args) {
            using (var proc = Process.Start(PandocStartInfo(args, text != null))) {
                if (proc == null) {
                    System.Windows.MessageBox.Show("Error starting Pandoc", "iA Writer", MessageBoxButton.OK, MessageBoxImage.Error);
                    return text;
                }
                if (text != null) {
                    // Closing the writer closes pandoc's stdin, which signals end of input.
                    // Without it pandoc would keep waiting and ReadToEnd below would never return.
                    var stream = new StreamWriter(proc.StandardInput.BaseStream, System.Text.Encoding.UTF8);
                    stream.Write(text);
                    stream.Close();
                }

                // Stderr is drained alongside stdout, and stdout is read fully before waiting for
                // exit, so neither full pipe can block the process.
                var errorsRead = proc.StandardError.ReadToEndAsync();
                var output = proc.StandardOutput.ReadToEnd();

                proc.WaitForExit();

                if (proc.ExitCode != 0) {
                    // Blocking on the task here does not hang, since the process has exited and
                    // its error stream has ended.
                    var errors = errorsRead.Result;
                    if (!string.IsNullOrEmpty(errors)) {
                        System.Windows.MessageBox.Show(errors, "An error occured during export", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    // Example: errors "bad input" are returned as-is. Whitespace-only errors give
                    // the placeholder, and the box above appears only for non-empty errors.
                    output = string.IsNullOrWhiteSpace(errors) ? "empty error response" : errors;
                }
                return output;
            }
        }
    }
}
