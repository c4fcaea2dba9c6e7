using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using ICSharpCode.AvalonEdit.Snippets;
using Newtonsoft.Json;

namespace talnelor
{
    /// <summary>
    /// Keeps the user's snippets (snippets.json in the settings folder) and turns snippet text
    /// into AvalonEdit snippets.
    /// </summary>
    public class SnippetManager : ISnippetManager
    {
        private const string SnippetsFileName = "snippets.json";

        // $name$, or $name("argument")$ as in $DATE("d")$
        private static readonly Regex PlaceholderRegex = new Regex(@"\$(\w+)(?:\(""([^""]*)""\))?\$");

        private readonly SnippetDefinitionCollection snippets = new SnippetDefinitionCollection();

        public SnippetDefinitionCollection Snippets
        {
            get { return snippets; }
        }

        private static string SnippetsFile()
        {
            return Path.Combine(Settings.UserSettings.SettingsFolder(), SnippetsFileName);
        }

        public void Initialize()
        {
            snippets.Clear();
            if (File.Exists(SnippetsFile()))
            {
                foreach (var snippet in JsonConvert.DeserializeObject<List<SnippetDefinition>>(File.ReadAllText(SnippetsFile())))
                {
                    snippets.Add(snippet);
                }
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Settings.UserSettings.SettingsFolder());
            File.WriteAllText(SnippetsFile(), JsonConvert.SerializeObject(snippets, Formatting.Indented));
        }

        /// <summary>
        /// $CARET$ places the caret, $CLIPBOARD$ the clipboard text, $DATE$ today's short date and
        /// $DATE("format")$ today in that format. Any other $name$ is a field to fill in; every
        /// further $name$ of the same name repeats what is typed in the first. A literal \n in the
        /// text becomes a line break.
        /// </summary>
        public Snippet BuildSnippet(string snippetText)
        {
            var snippet = new Snippet();
            var fields = new Dictionary<string, SnippetReplaceableTextElement>();
            int position = 0;
            foreach (Match match in PlaceholderRegex.Matches(snippetText))
            {
                AddText(snippet, snippetText.Substring(position, match.Index - position).Replace("\\n", "\n"));
                position = match.Index + match.Length;

                string name = match.Groups[1].Value;
                switch (name)
                {
                    case "CARET":
                        snippet.Elements.Add(new SnippetCaretElement());
                        break;
                    case "CLIPBOARD":
                        AddText(snippet, ClipboardText());
                        break;
                    case "DATE":
                        AddText(snippet, match.Groups[2].Success ? DateTime.Now.ToString(match.Groups[2].Value) : DateTime.Now.ToShortDateString());
                        break;
                    default:
                        SnippetReplaceableTextElement field;
                        if (fields.TryGetValue(name, out field))
                        {
                            snippet.Elements.Add(new SnippetBoundElement { TargetElement = field });
                        }
                        else
                        {
                            field = new SnippetReplaceableTextElement { Text = name };
                            fields[name] = field;
                            snippet.Elements.Add(field);
                        }
                        break;
                }
            }
            AddText(snippet, snippetText.Substring(position).Replace("\\n", "\n"));
            return snippet;
        }

        private static void AddText(Snippet snippet, string text)
        {
            if (text.Length > 0)
            {
                snippet.Elements.Add(new SnippetTextElement { Text = text });
            }
        }

        private static string ClipboardText()
        {
            return Clipboard.GetText();
        }
    }
}
