// placeholder: js/boot/vue-website.js
