using Markdig;
using Markdig.Syntax;
using System.ComponentModel;

namespace talnelor
{
    public class Ast
    {
        private MarkdownPipeline pipeline;
        private int version;

        public MarkdownDocument Document { get; set; }

        public Ast()
        {
            Document = null;
            // Precise source locations let the code block spans be used as editor offsets.
            var builder = new MarkdownPipelineBuilder().UsePreciseSourceLocation();
            pipeline = builder.Build();
        }
        
        /// <summary>
        /// Parses on a worker thread. Document keeps the previous tree until parsing ends, so
        /// readers may see a tree built from older text; a parse that an older call finishes
        /// after a newer one is dropped.
        /// </summary>
        public void UpdateAbstractSyntaxTree(string markdown)
        {
            int requested;
            lock (pipeline) {
                requested = ++version;
            }
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += ((_, __) => {
                var document = Markdig.Markdown.Parse(markdown, pipeline);
                lock (pipeline) {
                    if (requested == version) {
                        Document = document;
                    }
                }
            });
            worker.RunWorkerAsync();
        }
    }
}
