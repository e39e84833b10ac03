// Talks to a station console through the site's message endpoints.
function esniper(puesto) {
    var log = document.getElementById('mensajes');
    var img = document.getElementById('imagen');
    function send(comando, mensaje) {
        var body = 'comando=' + encodeURIComponent(comando) + '&mensaje=' + encodeURIComponent(mensaje);
        return fetch('/tiro/sendmessage/' + puesto, { method: 'POST', credentials: 'same-origin',
            headers: { 'Content-Type': 'application/x-www-form-urlencoded' }, body: body });
    }
    function poll() {
        fetch('/tiro/getmessages/' + puesto, { credentials: 'same-origin' }).then(function (r) { return r.json(); }).then(function (msgs) {
            msgs.forEach(function (m) {
                if (m.comando === 'end') return;
                var i = m.mensaje.indexOf('VIEWBMP:');
                if (i >= 0) {
                    var f = m.mensaje.substring(i + 8).split('|');
                    img.src = '/Consola/' + f[0] + '/bmp' + f[1] + '?' + Date.now();
                } else {
                    var li = document.createElement('li');
                    li.textContent = (m.comando ? m.comando + ': ' : '') + m.mensaje;
                    log.insertBefore(li, log.firstChild);
                }
            });
        }).catch(function () { }).then(function () { setTimeout(poll, 500); });
    }
    img.addEventListener('click', function (e) {
        var r = img.getBoundingClientRect();
        send('SIGHT', Math.round((e.clientX - r.left) * img.naturalWidth / r.width) + ';' + Math.round((e.clientY - r.top) * img.naturalHeight / r.height));
    });
    document.querySelectorAll('[data-cmd]').forEach(function (b) {
        b.addEventListener('click', function () {
            var v = b.getAttribute('data-val');
            if (v === null) {
                var inp = document.getElementById(b.getAttribute('data-from'));
                v = inp.type === 'checkbox' ? (inp.checked ? 'T' : 'F') : inp.value;
            }
            send(b.getAttribute('data-cmd'), v);
        });
    });
    poll();
    return send;
}
