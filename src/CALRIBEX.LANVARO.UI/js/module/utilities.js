// placeholder: js/module/utilities.js
