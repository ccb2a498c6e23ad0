// placeholder: js/module/resourceloader.js
