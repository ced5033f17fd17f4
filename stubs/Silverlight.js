// Stand-in for Microsoft's Silverlight.js helper, which the editor copies beside each book. It holds
// only what the page template calls from it: whether the browser has the Silverlight plug-in.
var Silverlight = {
    isInstalled: function () {
        if (navigator.plugins && navigator.plugins["Silverlight Plug-In"]) {
            return true;
        }
        try {
            return new ActiveXObject("AgControl.AgControl") != null;
        } catch (e) {
            return false;
        }
    }
};
