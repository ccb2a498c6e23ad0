// placeholder: js/extensions/array.js
