// placeholder: js/module/applicationstore.js
