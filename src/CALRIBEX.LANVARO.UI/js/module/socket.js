// placeholder: js/module/socket.js
