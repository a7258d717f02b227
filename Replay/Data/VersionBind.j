{
  "VersionContents": {
    "100": {
      "1.0.0": true
    }
  }
}
