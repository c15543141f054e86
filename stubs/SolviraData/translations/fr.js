export default {
  "Limited duration": "Durée limitée",
  "Session duration": "Durée de la session",
  "Advanced settings": "Réglages avancés",
  "Scrolling speed": "Vitesse de défilement",
  "Duration": "Durée",
  "Completed": ""
}
