// placeholder: js/module/entitystore.js
