// Runs the page scripts of src/Resources/String_CN.resx against a small fake window and document.
const test = require('node:test');
const assert = require('node:assert');
const fs = require('node:fs');
const path = require('node:path');
const vm = require('node:vm');

const resx = fs.readFileSync(path.join(__dirname, '../src/Resources/String_CN.resx'), 'utf8');
const script = (name) => resx.match(new RegExp(`<data name="${name}"[^>]*>\\s*<value>([\\s\\S]*?)</value>`))[1]
  .replace(/&lt;/g, '<').replace(/&gt;/g, '>').replace(/&amp;/g, '&');

function page(...names) {
  const sent = [];
  const dispatched = [];
  const window = { external: { notify: (text) => sent.push(text) } };
  window.window = window;
  window.document = {
    getElementById: (id) => ({ dispatchEvent: (e) => dispatched.push(`${id} ${e.type} ${e.clientX} ${e.clientY}`) }),
    createEvent: () => ({
      initMouseEvent(type, bubbles, cancelable, view, detail, screenX, screenY, clientX, clientY) {
        Object.assign(this, { type, clientX, clientY });
      },
    }),
  };
  vm.createContext(window);
  names.forEach((name) => vm.runInContext(script(name), window));
  return { window, sent, dispatched };
}

test('console.log reaches native code', () => {
  const { window, sent } = page('InitConsoleLogScript');
  vm.runInContext("console.log('ready')", window);
  assert.deepStrictEqual(sent, ['CL,ready']);
});

test('a page WebSocket talks through notify and hears back through the page function', () => {
  const { window, sent } = page('InitWebSocketScript', 'WebSocketCallback');
  const heard = [];
  const a = vm.runInContext("new WebSocket('ws://127.0.0.1:8181/')", window);
  const b = vm.runInContext("new WebSocket('ws://127.0.0.1:8181/')", window);
  a.onopen = () => heard.push(`open ${a.readyState}`);
  a.onmessage = (e) => heard.push(`message ${e.data}`);
  a.onclose = () => heard.push(`close ${a.readyState}`);
  b.onerror = () => heard.push('b error');
  a.send('hello, world');
  a.close();
  assert.notStrictEqual(a.id, b.id);
  assert.deepStrictEqual(sent, [`WS,new,${a.id},ws://127.0.0.1:8181/`, `WS,new,${b.id},ws://127.0.0.1:8181/`,
    `WS,send,${a.id},hello, world`, `WS,close,${a.id}`]);

  for (const [id, type, data] of [[a.id, 'open', ''], [a.id, 'message', 'hi'], [b.id, 'error', ''],
    [a.id, 'close', ''], [a.id, 'message', 'late'], ['unknown', 'open', '']]) {
    window.ObnoViaWebSocketEvent(id, type, data);
  }
  assert.deepStrictEqual(heard, ['open 1', 'message hi', 'b error', 'close 3']);
});

test('touches go to registered elements only', () => {
  const { window, dispatched } = page('RegAndUnregScript', 'RegDownScript', 'RegMoveScript', 'RegUpScript');
  window.ObnoViaDispatchDown('hero', '15', '30');
  window.ObnoViaRegMove('hero');
  window.ObnoViaDispatchDown('hero', '15', '30');
  window.ObnoViaDispatchMove('hero', '20', '31');
  window.ObnoViaDispatchUp('hero', '20', '31');
  window.ObnoViaUnRegMove('hero');
  window.ObnoViaDispatchUp('hero', '1', '1');
  assert.deepStrictEqual(dispatched, ['hero mousedown 15 30', 'hero mousemove 20 31', 'hero mouseup 20 31']);
});
