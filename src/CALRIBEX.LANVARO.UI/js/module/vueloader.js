// placeholder: js/module/vueloader.js
