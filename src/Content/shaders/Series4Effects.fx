// Placeholder for the Series4Effects effect: the stand-in draws nothing, so this file has no shader code.
