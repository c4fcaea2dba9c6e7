// Scroll sync between the editor and the preview. The converter marks each block with
// data-source-index, its offset in the source text.
function sourceIndexElements() {
    return document.querySelectorAll('[data-source-index]');
}

// Scrolls the block that holds index to the top, percent of its height above the view, then
// additionalOffset pixels back.
function smartScroll(index, percent, additionalOffset) {
    var elements = sourceIndexElements();
    var target = null;
    for (var i = 0; i < elements.length; i++) {
        if (parseInt(elements[i].getAttribute('data-source-index')) > index)
            break;
        target = elements[i];
    }
    if (target == null) {
        window.scrollTo(0, 0);
        return;
    }
    var top = target.getBoundingClientRect().top + window.pageYOffset;
    window.scrollTo(0, top + target.offsetHeight * percent / 100 - additionalOffset);
}

// The source index of the first block seen at the top of the view.
function closestSourceIndex() {
    var elements = sourceIndexElements();
    for (var i = 0; i < elements.length; i++) {
        if (elements[i].getBoundingClientRect().bottom > 0)
            return parseInt(elements[i].getAttribute('data-source-index'));
    }
    return 0;
}

CefSharp.BindObjectAsync('boundAsync');
window.addEventListener('scroll', function () {
    if (window.boundAsync)
        boundAsync.scrollChanged();
});
