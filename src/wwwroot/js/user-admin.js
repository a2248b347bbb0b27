// Page helpers the admin's components call through JS interop.
window.blazorAdmin = {
    // Goes to url; with reload the page is loaded anew even when url is the current address.
    redirectToUrl: function (reload, url) {
        if (reload && window.location.href === new URL(url, window.location.href).href)
            window.location.reload();
        else
            window.location.href = url;
    },
    reloadPage: function () {
        window.location.reload();
    }
};
