// The extension methods of CalmeRel.Extensions serve the whole program.
global using CalmeRel.Extensions;
