using System;

/// <summary>
/// Values shared by the forms: the chosen site file, the built address and the audio dialogs' work
/// folders and selection.
/// </summary>
static class SetData
{
	public static int Area = 0;
	public static int Cursor = 0;
	public static int Num = 0;
	public static string Param = "";
	public static string Param1 = "";
	public static string Param2 = "";
	public static string Param3 = "";
	public static string Source = "";
	public static string Submit = "";
	public static string tmpPath = "";
	public static string tmpBack = "";
	public static string[] SelectList = new string[0];
}
