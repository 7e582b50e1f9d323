/*
 * A Button that only adds Name and Url fields; nothing here uses them.
 */
using UnityEngine;

public class WebLink : Button
{
	public string Name;
	public string Url;
}
