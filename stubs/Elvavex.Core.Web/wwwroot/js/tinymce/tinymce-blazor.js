// Stand-in for the TinyMCE Blazor bridge: copies a plain editor's text back to its .NET component on change.
(function () {
    window.tinymceBlazor = {
        init: function (element, dotNetRef) {
            if (!element || element._tinymceBlazor) return;
            element._tinymceBlazor = true;
            element.addEventListener("change", function () {
                if (dotNetRef) dotNetRef.invokeMethodAsync("UpdateModel", element.value);
            });
        },
        setValue: function (element, value) {
            if (element) element.value = value || "";
        },
        getValue: function (element) {
            return element ? element.value : "";
        }
    };
})();
