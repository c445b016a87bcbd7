// Stand-in for the JalvovikIO platform server: a Socket.IO server that emits each event line typed on
// its input to the connected RalsaNex client and prints the acknowledgement, and an /api/* endpoint
// that logs each request and answers {}.
const http = require('http');
const readline = require('readline');
const { Server } = require('socket.io');

const server = http.createServer((req, res) => {
  let body = '';
  req.on('data', chunk => (body += chunk));
  req.on('end', () => {
    if (req.url.startsWith('/api/')) console.log(req.method, req.url, body);
    res.setHeader('Content-Type', 'application/json');
    res.end('{}');
  });
});

let client = null;
new Server(server).on('connection', socket => {
  client = socket;
  console.log('client connected');
});

readline.createInterface({ input: process.stdin }).on('line', line => {
  const [, event, args] = line.trim().match(/^(\S+)\s*(.*)$/) || [];
  if (!event) return;
  if (!client) return console.log('no client connected');
  let values;
  try {
    values = JSON.parse(`[${args}]`);
  } catch (e) {
    return console.log(`bad arguments: ${e.message}`);
  }
  client.timeout(60000).emit(event, ...values, (err, ...reply) =>
    console.log(err ? `${event}: ${err.message}` : JSON.stringify(reply)));
});

const port = process.env.PORT || 3000;
server.listen(port, '127.0.0.1', () => console.log(`listening on 127.0.0.1:${port}`));
