// Runs in the preview and export pages after DOMPurify and before Template.js.
