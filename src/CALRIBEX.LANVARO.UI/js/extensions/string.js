// placeholder: js/extensions/string.js
