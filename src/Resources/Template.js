// Fills the template loaded in the preview or export page. Each element marked data-KEY receives
// the value of KEY: data-document the converted document, data-title, data-author, data-date,
// data-page-number and data-page-count the values of the cover, header and footer.
var Template = {
    elementsForKey: function (key) {
        return document.querySelectorAll('[data-' + key + ']');
    },

    // The html goes in as it is, or sanitised by DOMPurify when filter is true.
    updatePlainContentForKey: function (key, html, filter) {
        var content = filter ? DOMPurify.sanitize(html) : html;
        Template.elementsForKey(key).forEach(function (element) {
            element.innerHTML = content;
        });
        return true;
    },

    updateContentForKey: function (key, text) {
        Template.elementsForKey(key).forEach(function (element) {
            element.textContent = text;
        });
        return true;
    },

    // The formats the elements of key ask for (data-date="yyyy"), "default" where none is given,
    // as a JSON array.
    getFormatsForKey: function (key) {
        var formats = [];
        Template.elementsForKey(key).forEach(function (element) {
            var format = element.getAttribute('data-' + key) || 'default';
            if (formats.indexOf(format) < 0)
                formats.push(format);
        });
        return JSON.stringify(formats);
    },

    // json is a string: {"KEY": {"FORMAT": "text", ...}, ...}.
    updateContent: function (json) {
        var values = JSON.parse(json);
        Object.keys(values).forEach(function (key) {
            Template.elementsForKey(key).forEach(function (element) {
                element.textContent = values[key][element.getAttribute('data-' + key) || 'default'];
            });
        });
        return true;
    },

    // Typesets the math the converter marks with class "math": \(...\) inline, \[...\] as a
    // block. output is KaTeX's ("mathml" for Word); none gives KaTeX's default.
    updateMath: function (output) {
        if (typeof katex === 'undefined')
            return true;
        document.querySelectorAll('.math').forEach(function (element) {
            var tex = element.textContent.trim().replace(/^\\[\(\[]/, '').replace(/\\[\)\]]$/, '');
            katex.render(tex, element, {
                displayMode: element.tagName === 'DIV',
                output: output,
                throwOnError: false
            });
        });
        return true;
    },

    // Smart tables are laid out by the hidden SmartTables.js; without it tables stay as they are.
    updateSmartTables: function () {
        return true;
    }
};
true;
