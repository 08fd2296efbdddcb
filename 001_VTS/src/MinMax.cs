// MinMax is the project's MinMaxValues under its other name.
global using MinMax = MinMaxValues;
