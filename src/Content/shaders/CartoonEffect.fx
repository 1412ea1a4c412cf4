// Placeholder for the CartoonEffect effect: the stand-in draws nothing, so this file has no shader code.
