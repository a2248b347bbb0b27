// Stand-in for Blazorise: the script functions src calls (file picker opening, rich text toolbar).
window.blazorise = window.blazorise || {};

window.blazorise.fileEdit = {
    // Callers pass other arguments first; the element id of the file input is always the last one.
    open: function () {
        var elementId = arguments[arguments.length - 1];
        var input = elementId ? document.getElementById(elementId) : null;
        if (input && input.tagName !== "INPUT") input = input.querySelector("input[type=file]");
        if (input) input.click();
    }
};

window.blazorise.richTextEdit = {
    // Wraps the selected text of the textarea in before/after and returns the new content.
    wrap: function (elementId, before, after) {
        var ta = document.getElementById(elementId);
        if (!ta) return "";
        var start = ta.selectionStart, end = ta.selectionEnd, v = ta.value;
        ta.value = v.substring(0, start) + before + v.substring(start, end) + after + v.substring(end);
        ta.focus();
        ta.setSelectionRange(start + before.length, end + before.length);
        return ta.value;
    }
};
