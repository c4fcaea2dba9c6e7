using Markdig;
using Markdig.Syntax;
using System.ComponentModel;

namespace talnelor
{
    public class Ast
    {
        private MarkdownPipeline pipeline;

        public MarkdownDocument Document { get; set; }

        public Ast()
        {
            Document = null;
            // Precise source locations let the code block spans be used as editor offsets.
            var bld = new MarkdownPipelineBuilder().UsePreciseSourceLocation();
            pipeline = bld.Build();
        }
        
        /// <summary>
        /// Parses on a worker thread. Document keeps the previous tree until parsing ends, so
        /// readers may see a tree built from older text.
        /// </summary>
        public void UpdateAbstractSyntaxTree(string markdown)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += ((_, __) => {
                Document = Markdig.Markdown.Parse(markdown, pipeline);
            });
            worker.RunWorkerAsync();
        }
    }
}
