// Placeholder effect: the XNA stand-in runs no shaders.
