{"up": true, "online": 128}
