/*
 * fontdetect: tells whether a font is installed by comparing the width of a test string drawn in
 * that font (with a generic fallback) against the generic fallbacks alone.
 */
var fontdetect = (function () {
    "use strict";
    var sample = "mmmmmmmmmmlli", size = "72px", bases = ["monospace", "serif", "sans-serif"];
    function width(family) {
        var span = document.createElement("span");
        span.style.fontSize = size;
        span.style.position = "absolute";
        span.style.visibility = "hidden";
        span.style.fontFamily = family;
        span.textContent = sample;
        document.body.appendChild(span);
        var w = span.offsetWidth;
        document.body.removeChild(span);
        return w;
    }
    return {
        isFontLoaded: function (font) {
            return bases.some(function (b) { return width("'" + font + "'," + b) !== width(b); });
        }
    };
})();
