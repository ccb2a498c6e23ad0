// placeholder: js/extensions/date.js
