// placeholder: template/app.js
