// placeholder: js/boot/lanvaro.js
