/*
 * Publishes a Markdown document to a blog through the MetaWeblog XML-RPC API. Local images in
 * Markdown image tags are uploaded first, and their paths are replaced by the returned URLs. The
 * text is then converted to HTML or stripped of metadata and comments, depending on the blog's
 * language, and sent as a new post or as an edit of an existing one. Publishing errors appear in
 * message boxes, and the caller gets back the post id and the rewritten document.
 */
using CookComputing.XmlRpc;
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace talnelor.blogging {
    /// <summary>
    /// Result of publishing: the post id and the document holding the uploaded image URLs.
    /// </summary>
    public class SaveResult {
        public string Id { get; set; }
        public string NewDocumentContent { get; set; }
    }

    internal class BlogManager {
        public static List<Uri> FetchLinksFromSource(string htmlSource) {
            List<Uri> links = new List<Uri>();
            // Captures the src value up to the next quote or space; <img src="pics/a.png"> gives
            // pics/a.png.
            string regexImgSrc = @"<img[^>]*?src\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>";
            MatchCollection matchesImgSrc = Regex.Matches(htmlSource, regexImgSrc, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            foreach (Match m in matchesImgSrc) {
                string href = m.Groups[1].Value;
                // The one-argument Uri constructor needs an absolute URI and throws
                // UriFormatException for a relative src such as pics/a.png.
                links.Add(new Uri(href));
            }
            return links;
        }

        static string checkAndUploadImages(string doc, MetaWeblogService proxy, BlogSetting blog) {
            // Each match is one inline image tag, such as ![cat](pics/cat.png); '.' does not cross
            // line breaks, so a tag must stay on one line.
            var imagesLines = new Regex(@"!\[.*?\]\(.*?\)").Matches(doc).Cast<Match>().Select(m => m.Value).ToList();

            foreach (var text in imagesLines) {
                if (TextPackExporter.isLocalImage(text)) {
                    var path = TextPackExporter.extractImgPath(text);
                    if (!String.IsNullOrEmpty(path)) {
                        try {
                            // The upload sends the whole file, names it by its path and gives its
                            // type as image/png.
                            var result = proxy.NewMediaObject(blog, new MediaObject { name = path, type = "image/png", bits = File.ReadAllBytes(path) });
                            // Replace changes every occurrence of the path in the document, not
                            // only the one inside this tag. If reading or uploading fails, the
                            // error is shown and the path stays as it was.
                            doc = doc.Replace(path, result.url);
                        } catch (Exception ex) {
                            MessageBox.Show(ex.ToString());
                        }
                    }
                }
            }
            return doc;
        }

        public static SaveResult CreateOrUpdateMetaWebLogPost(string document, string existingPostId, MarkDownConverter converter, string _title, string[] categories, BlogSetting blog, bool publish) {
            string doc = document;
            var proxy = new MetaWeblogService(blog.WebAPI);

            // Uploading first lets both new and edited posts carry the uploaded URLs.
            doc = checkAndUploadImages(doc, proxy, blog);
                
            OffsetsMappingManager offsetsMM = new OffsetsMappingManager();
            Post newPost = default(Post);
            try {
                if (String.IsNullOrWhiteSpace(existingPostId)) {
                    // The title also serves as the permalink.
                    var permalink = _title;
                    newPost = new Post {
                        permalink = permalink,
                        title = _title,
                        dateCreated = DateTime.Now,
                        description =  (blog.Language == "HTML" ? converter.convert(doc, MarkdownConversionOptions.None, ref offsetsMM, false) : converter.stripMetaDataAndComments(doc)),
                        categories = categories,
                        format = blog.Language
                    };
                    // NewPost returns the id of the created post, kept here so the result can
                    // report it.
                    newPost.postid = proxy.NewPost(blog, newPost, publish);
                } else {
                    // The edit starts from the server's copy, so fields not set below are sent
                    // back unchanged.
                    newPost = proxy.GetPost(existingPostId, blog);
                    newPost.title = _title;
                    newPost.description = (blog.Language == "HTML" ? converter.convert(doc, MarkdownConversionOptions.None, ref offsetsMM, false) : converter.stripMetaDataAndComments(doc));
                    newPost.categories = categories;
                    newPost.format = blog.Language;
                    proxy.EditPost(existingPostId, blog, newPost, publish);
                }
            } catch (WebException ex) {
                // Only web and XML-RPC errors are caught and shown; any other exception reaches
                // the caller.
                MessageBox.Show(ex.Message, "briroLio: Error when publishing");
            } catch (XmlRpcException ex) {
                MessageBox.Show(ex.Message, "briroLio: Error when publishing");
            } catch (XmlRpcFaultException ex) {
                MessageBox.Show(ex.Message, "briroLio: Error when publishing");
            }
            // When creating or fetching failed there is no post id, and the given one is kept.
            return new SaveResult { Id = newPost.postid?.ToString() ?? existingPostId, NewDocumentContent = doc };
        }
    }
}
