// placeholder: js/module/reporting.js
