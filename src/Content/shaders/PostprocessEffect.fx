// Placeholder for the PostprocessEffect effect: the stand-in draws nothing, so this file has no shader code.
