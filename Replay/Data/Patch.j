{
  "_": {
    "global::scrCountdown.Update": true,
    "global::scrFailBar.DidFail": true,
    "global::scrBarMaker.Start": false
  }
}
