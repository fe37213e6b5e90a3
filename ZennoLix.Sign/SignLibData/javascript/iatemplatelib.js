/*
 * Template library: the functions the editor calls on a template page (index.html).
 * Editable elements carry data-ia-type ("text", "playloop" or "logo"); optional attributes:
 *   data-ia-group   group name (text style group), defaults to the id
 *   data-ia-movable "true" when the user may move or resize the element
 *   data-ia-filter  space separated content filters of a playloop ("text", "media")
 *   data-ia-wrap    "false" when text must not wrap
 * Themes: <body data-ia-themes="Dark,Light" data-ia-theme="Dark">; the current theme is set as a
 * class "ia-theme-<name>" on the body. Group text styles are kept in a style element.
 */
(function (w, d) {
    "use strict";

    function editable() {
        return Array.prototype.slice.call(d.querySelectorAll("[data-ia-type]"));
    }

    function pos(id) {
        var e = d.getElementById(id), left = 0, top = 0, width = 0, height = 0;
        if (e && w.getComputedStyle(e).display !== "none") {
            var r = e.getBoundingClientRect();
            left = Math.round(r.left + w.pageXOffset);
            top = Math.round(r.top + w.pageYOffset);
            width = Math.round(r.width);
            height = Math.round(r.height);
        }
        return { id: id, left: left, top: top, width: width, height: height };
    }

    function themes() {
        var t = d.body.getAttribute("data-ia-themes");
        return t ? t.split(",").map(function (s) { return s.trim(); }).filter(function (s) { return s.length > 0; }) : [];
    }

    var groupStyles = {};

    function writeGroupStyles() {
        var s = d.getElementById("ia-group-styles");
        if (!s) {
            s = d.createElement("style");
            s.id = "ia-group-styles";
            d.head.appendChild(s);
        }
        var css = "";
        Object.keys(groupStyles).forEach(function (g) {
            var st = groupStyles[g];
            css += "[data-ia-group='" + g + "']{font-family:" + st.font + ";font-size:" + st.size + "px;color:" + st.color + ";}\n";
        });
        s.textContent = css;
    }

    w.ia_getEditableElementTypeString = function () {
        return editable().filter(function (e) { return e.id; })
            .map(function (e) { return e.id + ":" + e.getAttribute("data-ia-type"); }).join(",");
    };

    w.ia_getMultiElementInfo = function (ids) {
        return JSON.stringify(ids.map(function (id) {
            var e = d.getElementById(id);
            var filter = e && e.getAttribute("data-ia-filter");
            return {
                id: id,
                zIndex: e ? (parseInt(w.getComputedStyle(e).zIndex, 10) || 0) : -1,
                groupname: e ? (e.getAttribute("data-ia-group") || id) : "",
                enableChangePos: !!e && e.getAttribute("data-ia-movable") === "true",
                contentFilter: filter ? filter.split(/\s+/).filter(function (s) { return s.length > 0; }) : []
            };
        }));
    };

    w.ia_getAbsolutePos = function (id) { return JSON.stringify(pos(id)); };
    w.ia_getMultiAbsolutePos = function (ids) { return JSON.stringify(ids.map(pos)); };

    w.ia_initialtheme = function () {
        var all = themes();
        var current = d.body.getAttribute("data-ia-theme") || (all.length > 0 ? all[0] : "");
        if (current) w.ia_switch_theme(current);
    };
    w.ia_getalltheme = function () { return themes().join(","); };
    w.ia_getcurrenttheme = function () { return d.body.getAttribute("data-ia-theme") || ""; };
    w.ia_switch_theme = function (name) {
        themes().forEach(function (t) { d.body.classList.remove("ia-theme-" + t); });
        d.body.classList.add("ia-theme-" + name);
        d.body.setAttribute("data-ia-theme", name);
    };

    w.ia_isWrapEnable = function (id) {
        var e = d.getElementById(id);
        return !!e && e.getAttribute("data-ia-wrap") !== "false";
    };

    w.ia_getgroup = function (id) {
        var e = d.getElementById(id);
        return e ? (e.getAttribute("data-ia-group") || id) : "";
    };
    w.ia_setgroup = function (id, group) {
        var e = d.getElementById(id);
        if (e) e.setAttribute("data-ia-group", group);
        return true;
    };

    w.ia_gettextstyle = function (group) {
        var st = groupStyles[group];
        if (st) return st.font.replace(/,/g, " ") + "," + st.size + "," + st.color;
        var e = d.querySelector("[data-ia-group='" + group + "']") || d.getElementById(group);
        if (!e) return undefined;
        var cs = w.getComputedStyle(e);
        var rgb = new RGBColor(cs.color);
        return cs.fontFamily.split(",")[0].trim() + "," + parseFloat(cs.fontSize) + "," + rgb.toHex();
    };
    w.ia_settextstyle = function (group, font, size, color) {
        groupStyles[group] = { font: font, size: size, color: color };
        writeGroupStyles();
    };
    w.ia_isgroupstyleexist = function (group) { return groupStyles.hasOwnProperty(group); };
    w.ia_removegroupstyle = function (group) {
        delete groupStyles[group];
        writeGroupStyles();
    };
})(window, document);
