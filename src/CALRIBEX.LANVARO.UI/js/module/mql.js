// placeholder: js/module/mql.js
