// placeholder: template/app/app.js
