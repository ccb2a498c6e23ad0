// placeholder: js/module/mappingstore.js
