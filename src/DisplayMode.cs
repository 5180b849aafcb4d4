/*
 * Serializable value holding one mode's pixel size, color depth and frequency as plain fields.
 */
using System;
using System.Drawing;

[Serializable()]
public struct DisplayMode {
	public Size Resolution;
	public int ColorDepth;
	public int Frequency;
}
