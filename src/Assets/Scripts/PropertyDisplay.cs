/*
 * Builds per-property display settings from XML. Each property node gives an ID, hex colours for
 * the values zero and one, and a ring mode. LoadFromXML keeps the first entry for each ID, so
 * Clear must run before a reload can replace any settings.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

public class PropertyDisplay : MonoBehaviour
{
	public List<Digital> Digitals = new List<Digital>();

	public class Digital
	{
		public Color Zero = new Color(0.9f, 0.1f, 0.1f, 0.8f);
		public Color One = new Color(0.1f, 0.9f, 0.1f, 0.8f);
		public int RingMode;
		public int ID;
	}

	public void Clear()
	{
		Digitals.Clear();
	}

	private string GetHex(int val)
	{
		// val must be 0 to 15. For example, 10 gives "A", and a value outside that range throws
		// IndexOutOfRangeException.
		var H = "0123456789ABCDEF";
		var Output = string.Empty+H[val];
		return Output;
	}

	private int HexToInt(char hex)
	{
		switch(hex)
		{
			case '0': return 0;
			case '1': return 1;
			case '2': return 2;
			case '3': return 3;
			case '4': return 4;
			case '5': return 5;
			case '6': return 6;
			case '7': return 7;
			case '8': return 8;
			case '9': return 9;
			case 'A': return 10;
			case 'B': return 11;
			case 'C': return 12;
			case 'D': return 13;
			case 'E': return 14;
			case 'F': return 15;
			// Lower-case letters and any other character map to 0, which is why LoadFromXML
			// upper-cases the colour strings first.
			default: return 0;
		}
	}

	private UnityEngine.Color HexToRGB(string color)
	{
		// Defaults To White
		if(color == string.Empty)
		{
			color = "FFFFFF";
		}
		
		// Strip Hash Symbol
		if (color[0] == '#')
		{
			color = color.Substring(1);
		}
 
		// Convert Pairs From Base16 To Base10, Then From 0 To 255 to 0 To 1
		float red = ((float)(this.HexToInt(color[1]) + (this.HexToInt(color[0]) * 16))) / 255;
		float green = ((float)(this.HexToInt(color[3]) + (this.HexToInt(color[2]) * 16))) / 255;
		float blue = ((float)(this.HexToInt(color[5]) + (this.HexToInt(color[4]) * 16))) / 255;

		// Return
		return new Color() { r = red, g = green, b = blue, a = 1 };
	}

	public void LoadFromXML(XmlNodeList Nl)
	{
		foreach (XmlNode L in Nl)
		{
			if (L.Name == "properties")
			{
				foreach (XmlNode SN in L.ChildNodes)
				{
					if (SN.Name == "property")
					{
						var D = new Digital();
						
						// A missing attribute throws NullReferenceException and a non-integer
						// throws FormatException. Either one ends the whole load.
						D.ID = int.Parse(SN.Attributes["id"].Value);
						
						var FoundIt = false;
						
						foreach(var Dig in Digitals)
						{
							if(Dig.ID == D.ID)
							{
								FoundIt = true;
								break;
							}
						}
						
						if(!FoundIt)
						{
							foreach (XmlNode C in SN.ChildNodes)
							{
								if (C.Name == "display")
								{
									foreach (XmlNode Child in C.ChildNodes)
									{
										if(Child.Name == "colours")
										{
											// Substring(1) drops the first character, such as a
											// leading '#', before parsing.
											D.Zero = this.HexToRGB(Child.Attributes["zero"].Value.Substring(1).ToUpper ());
											D.One = this.HexToRGB(Child.Attributes["one"].Value.Substring(1).ToUpper ());
										}
										
										if(Child.Name == "vering")
										{
											D.RingMode = int.Parse (Child.Attributes ["with"].Value);
										}
									}
								}
							}
							
							this.Digitals.Add(D);
						}
					}
				}
			}
		
		}
	}
}
