/*
 * RGBColor: parses a CSS colour ("#rgb", "#rrggbb", "rgb(r,g,b)", "rgba(r,g,b,a)" or one of the
 * basic colour names) and gives it back as "rgb(r, g, b)" or "#rrggbb".
 */
function RGBColor(text) {
    "use strict";
    var names = {
        black: "000000", white: "ffffff", red: "ff0000", green: "008000", blue: "0000ff",
        yellow: "ffff00", gray: "808080", grey: "808080", silver: "c0c0c0", maroon: "800000",
        olive: "808000", lime: "00ff00", aqua: "00ffff", teal: "008080", navy: "000080",
        fuchsia: "ff00ff", purple: "800080", orange: "ffa500", transparent: "000000"
    };
    var s = String(text || "").replace(/\s+/g, "").toLowerCase();
    if (names.hasOwnProperty(s)) s = "#" + names[s];
    this.ok = false;
    this.r = this.g = this.b = 0;
    var m;
    if ((m = /^#([0-9a-f]{2})([0-9a-f]{2})([0-9a-f]{2})$/.exec(s))) {
        this.r = parseInt(m[1], 16); this.g = parseInt(m[2], 16); this.b = parseInt(m[3], 16); this.ok = true;
    } else if ((m = /^#([0-9a-f])([0-9a-f])([0-9a-f])$/.exec(s))) {
        this.r = parseInt(m[1] + m[1], 16); this.g = parseInt(m[2] + m[2], 16); this.b = parseInt(m[3] + m[3], 16); this.ok = true;
    } else if ((m = /^rgba?\((\d{1,3}),(\d{1,3}),(\d{1,3})(,[\d.]+)?\)$/.exec(s))) {
        this.r = Math.min(255, +m[1]); this.g = Math.min(255, +m[2]); this.b = Math.min(255, +m[3]); this.ok = true;
    }
    var hex = function (v) { var h = v.toString(16); return h.length === 1 ? "0" + h : h; };
    this.toRGB = function () { return "rgb(" + this.r + ", " + this.g + ", " + this.b + ")"; };
    this.toHex = function () { return "#" + hex(this.r) + hex(this.g) + hex(this.b); };
}
