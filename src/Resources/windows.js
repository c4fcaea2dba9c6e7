// Links to an anchor of the document scroll the preview to it.
document.querySelectorAll('a[href^="#"]').forEach(function (link) {
    link.onclick = function (event) {
        var target = document.getElementById(decodeURIComponent(link.getAttribute('href').substring(1)));
        if (target != null)
            target.scrollIntoView();
        event.preventDefault();
    };
});
