// Client for the web API (WebAPIAjaxServer, under /webapi/). The server puts its own address in
// place of <AAO_URL> when it hands out this file.
//
// One request carries a command object; every list in it is optional:
//   getvars / getstringvars     [{var}]          values come back in the answer
//   pulllvars / pullstringlvars [{var}]          cached values come back in the answer
//   setvars                     [{var, value}]   "(>X:..." written, or a (B: var stored
//   setstringvars               [{var, value}]
//   triggers                    [{evt, value}]   event or script name as "(>K:NAME)", e.g. "(>K:AP_MASTER)"
//   scripts                     [{code}]         RPN code
//   releasevars                 [{var}]
//   files                       [{fname, lvar, content, base64, isvirtual, part, of}]
//   buttons                     [{dev, chn, btn, bval}]   bval -1 (or missing) = press and release
//   axis                        [{dev, chn, axis, value, devMin, devMax}]
//   deviceId                    commands queued for this device come back in "commands" (and leave the queue)
var AaoWebApi = (function () {
    var api = {
        url: "<AAO_URL>/",
        deviceId: null
    };

    // Posts the command object; callback(answer) gets the object with the values filled in.
    api.send = function (cmd, callback) {
        var x = new XMLHttpRequest();
        x.open("POST", api.url, true);
        // plain text keeps cross-origin pages free of a preflight request, which the server does not answer
        // the server reads the body in the charset named here (else the system code page)
        x.setRequestHeader("Content-Type", "text/plain; charset=UTF-8");
        x.onload = function () {
            if (x.status == 200 && callback) {
                var answer = null;
                try { answer = JSON.parse(x.responseText); } catch (e) { }
                callback(answer);
            }
        };
        x.send(JSON.stringify(cmd));
    };

    // callback(true|false): whether the program answers. Asked with an empty command: the "?conn"
    // answer names Access-Control-Allow-Origin twice, which browsers refuse across origins.
    api.connected = function (callback) {
        var x = new XMLHttpRequest();
        x.open("POST", api.url, true);
        x.setRequestHeader("Content-Type", "text/plain; charset=UTF-8");
        x.onload = function () { callback(x.status == 200 && x.responseText.charAt(0) == "{"); };
        x.onerror = function () { callback(false); };
        x.send("{}");
    };

    function vars(names) {
        return names.map(function (n) { return { "var": n }; });
    }

    function values(list) {
        var result = {};
        if (list) list.forEach(function (v) { result[v["var"]] = v.value; });
        return result;
    }

    // callback({name: value, ...})
    api.getVars = function (names, callback) {
        api.send({ getvars: vars(names) }, function (a) { callback(values(a && a.getvars)); });
    };

    api.getStringVars = function (names, callback) {
        api.send({ getstringvars: vars(names) }, function (a) { callback(values(a && a.getstringvars)); });
    };

    api.pullLVars = function (names, callback) {
        api.send({ pulllvars: vars(names) }, function (a) { callback(values(a && a.pulllvars)); });
    };

    api.pullStringLVars = function (names, callback) {
        api.send({ pullstringlvars: vars(names) }, function (a) { callback(values(a && a.pullstringlvars)); });
    };

    api.setVar = function (name, value, callback) {
        api.send({ setvars: [{ "var": name, value: value }] }, callback);
    };

    api.setStringVar = function (name, value, callback) {
        api.send({ setstringvars: [{ "var": name, value: value }] }, callback);
    };

    api.trigger = function (evt, value, callback) {
        api.send({ triggers: [{ evt: evt, value: value || 0 }] }, callback);
    };

    api.runScript = function (code, callback) {
        api.send({ scripts: [{ code: code }] }, callback);
    };

    api.releaseVars = function (names, callback) {
        api.send({ releasevars: vars(names) }, callback);
    };

    api.sendFile = function (file, callback) {
        api.send({ files: [file] }, callback);
    };

    api.button = function (dev, chn, btn, bval, callback) {
        api.send({ buttons: [{ dev: dev, chn: chn, btn: btn, bval: (bval === undefined || bval === null) ? -1 : bval }] }, callback);
    };

    api.axis = function (dev, chn, axis, value, devMin, devMax, callback) {
        api.send({ axis: [{ dev: dev, chn: chn, axis: axis, value: value, devMin: devMin, devMax: devMax }] }, callback);
    };

    // callback([command, ...]): commands queued for api.deviceId.
    api.commands = function (callback) {
        api.send({ deviceId: api.deviceId }, function (a) { callback((a && a.commands) || []); });
    };

    return api;
})();
