// document rule: http://awc.kansas.gov/aviation/aviation.fuel/rule3.asp
// wind speeds: http://www.srh.noaa.gov/bmx/include/forecast/wind_conv.htm
// degrees, windchill calculation: http://www.nws.noaa.gov/om/windchill/temperature.gif

using System;
using System.Drawing;
using System.Text.RegularExpressions;

namespace WindAlarm
{
	 /// <summary>
	 /// Decoded METAR or SPECI report. Numeric fields start as NaN and stay NaN when the report
	 /// does not carry that item.
	 /// </summary>
	 public class Metar
	{
		public bool Valid=false;
		/// <summary>
		/// True only after Decode has read a day-hour-minute group ending in Z.
		/// </summary>
		public bool HasTime { get { return TimeMetar!=DateTime.MinValue; } }
		public PointF Coordinates { get { return ptCoordinates; } set { ptCoordinates = value; } }
	
		/// <summary>
		/// Sixteen compass points 22.5 degrees apart, with N repeated at the end. Directions that
		/// round up to 360 still find an entry: 350 / 22.5 ≈ 15.6 rounds to 16, which is N.
		/// </summary>
		string[] windDirStrings = new string[] { "N", "NNE", "NE", "ENE", "E", "ESE", "SE", "SSE", "S", "SSW", "SW", "WSW", "W", "WNW", "NW", "NNW", "N" };
		public string type              = string.Empty;
		public string report_mod        = string.Empty;
		public string StationId         = string.Empty;
		public string StationName       = string.Empty;
		public string LastError         = string.Empty;
		public DateTime TimeMetar       = DateTime.MinValue;
		public DateTime TimeDownload    = DateTime.MinValue;
		/// <summary>
		/// -1 marks a variable (VRB) direction; NaN means no wind group was read.
		/// </summary>
		public double WindDirectionDeg  = double.NaN;
		public string WindDirectionText = "?";
		public double WindDirectionBegin  = double.NaN;
		public double WindDirectionEnd    = double.NaN;
		public double WindSpeed         = double.NaN;
		public double WindGusts         = double.NaN;
		public double Visibility        = double.NaN;
		public double Temperature       = double.NaN;
		public double TemperatureDewPoint = double.NaN;
		public double TemperatureWindChill = double.NaN;
		public double Pressure          = double.NaN;
		public double Precipitation     = double.NaN;
		public double Humidity          = double.NaN;
		public string WeatherProximity = string.Empty;
		public string WeatherIntensity = string.Empty;
		public string WeatherDescriptor = string.Empty;
		public string WeatherPrecipitation = string.Empty;
		public string WeatherObscuration = string.Empty;
		public string WeatherOther = string.Empty;
		public string WeatherCondition  = string.Empty;
		public string Clouds            = string.Empty;
		public string Remarks = string.Empty;
		public string Coded             = string.Empty;
		public string Decoded = string.Empty;
		private PointF ptCoordinates = Point.Empty;

		// -------------------------------------------------
		/// <summary>
		/// Default ctor
		/// </summary>
		public Metar()  
		{
			Clear();
		}
		//--------------------------------------------------
		/// <summary>
		/// Second ctor, calls Decode for string argument
		/// </summary>
		/// <param name="strMetar"></param>
		public Metar(string strMetar) 
		{
			Decode(strMetar);
		}
		//--------------------------------------------------
		/// <summary>
		/// Clear
		/// </summary>
		public void Clear()  
		{
			// Resets the decoded values only; type, report_mod, StationId, StationName,
			// TimeDownload and Coordinates are left as they are.
			this.TimeMetar       = DateTime.MinValue;
			this.WindDirectionDeg  = double.NaN;
			this.WindDirectionText = "?";
			this.WindDirectionBegin  = double.NaN;
			this.WindDirectionEnd    = double.NaN;
			this.WindSpeed         = double.NaN;
			this.WindGusts         = double.NaN;
			this.TemperatureWindChill = double.NaN;
			this.Visibility        = double.NaN;
			this.Temperature       = double.NaN;
			this.TemperatureDewPoint = double.NaN;
			this.Pressure          = double.NaN;
			this.Precipitation     = double.NaN;
			this.Humidity          = double.NaN;
			this.WeatherProximity = string.Empty;
			this.WeatherIntensity = string.Empty;
			this.WeatherDescriptor = string.Empty;
			this.WeatherPrecipitation = string.Empty;
			this.WeatherObscuration = string.Empty;
			this.WeatherOther = string.Empty;
			this.WeatherCondition  = string.Empty;
			this.Clouds            = string.Empty;
			this.Remarks = string.Empty;
			this.Coded             = string.Empty;
			this.Decoded = string.Empty;
			this.LastError         = string.Empty;

			this.Valid = false;
		}
		//--------------------------------------------------
		/// <summary>
		/// Decode()
		/// takes metar-string as argument, instantiates
		/// local variables and calls the required function
		/// </summary>
		/// <param name="strMetar"></param>
		public void Decode(string strMetar) 
		{ 
			Clear();
			// An empty string leaves the instance cleared with Valid false. Any other string ends
			// with Valid true, even if no group in it was recognised.
			if( strMetar==string.Empty ) return;
			
			string strWholeMiles = "";
			Coded = strMetar;
			// Tokens are split on single spaces, and each token is tested against the chain below
			// in order. The first pattern that matches claims the token; a token that matches
			// nothing is appended to Remarks.
			string[] strParts = Coded.Split(' ');
			int iNoElems = strParts.Length;
			int iMonth = 1;
			int iYear = DateTime.UtcNow.Year;

			// Each successful ereg call replaces f, so every branch reads only the groups of its
			// own pattern.
			var f = new string[]{};
			string strPart;
			for (int i = 0; i<iNoElems;i ++) 
			{
				strPart = strParts[i];
					
				// The pattern is not anchored, so any token containing one of these words stops
				// decoding. Only that token is added to Remarks; the tokens after it are never
				// examined.
				if( ereg("RMK|TEMPO|BECMG|INTER", strPart) ) 
				{
					Remarks = Remarks + " " + strPart;
					break;
				}
				else if( strPart=="METAR" ) 
				{
					type = "METAR";
				}
				// testing for type code
				else if( strPart=="SPECI" ) 
				{
					type = "SPECI";
				}
				// testing for ICAO location identifiers
				else if( ereg("^[A-Z]{4}$", strPart) && StationId=="" ) 
				{ 
					// Only the first four-letter token is taken as the station.
					StationId = strPart; 
				}
				// testing for time of report
				else if( ereg("([0-9]{2})([0-9]{2})([0-9]{2})Z", strPart,ref f) ) 
				{
					// The report carries only day, hour and minute. A day later than today's UTC
					// day is taken as last month: "281230Z" read on day 3 gives day 28 of the
					// previous month at 12:30. In January the month wraps to December of the
					// previous year.
					if (Convert.ToInt32(f[1])>DateTime.UtcNow.Day)
					{
						// last month
						iMonth=DateTime.UtcNow.Month-1;
						if(iMonth<1)
						{
							iMonth=12;
							iYear=DateTime.UtcNow.Year-1;
						}
					}
					else
					{
						// actual month
						iMonth=DateTime.UtcNow.Month;
					}
					TimeMetar = new DateTime(iYear, iMonth, Convert.ToInt32(f[1]), Convert.ToInt32(f[2]), Convert.ToInt32(f[3]), 0);
				}
				// testing for nil or auto metar
				else if( ereg("(AUTO|COR|RTD|CC[A-Z]|RR[A-Z])", strPart,ref f) ) 
				{
					// Unanchored, so a token that merely contains one of these codes becomes the
					// report modifier.
					report_mod = f[1];
				}
				// testing for wind speed and direction
				else if( ereg("([0-9]{3}|VRB)([0-9]{2,3})G?([0-9]{2,3})?(KT|MPS|KMH)", strPart ,ref f) ) 
				{
					if (f[1]=="VRB") {
						WindDirectionDeg = -1; // this only seems to occur with very low wind speeds
						WindDirectionText = "VRB";
					}else{
						// For example, "27015G25KT" gives 270 degrees, and 270 / 22.5 = 12 selects
						// "W". Speed is 15 and gusts 25; gusts stay NaN when there is no G part.
						WindDirectionDeg = Convert.ToDouble(f[1]);
						WindDirectionText = windDirStrings[(int)Math.Round(WindDirectionDeg/22.5)];
					}
					WindSpeed = ConvertWindspeedToKnots(Convert.ToDouble(f[2]),f[4]);
					if (f[3] != "") {
						WindGusts = ConvertWindspeedToKnots(Convert.ToDouble(f[3]),f[4]);
					}
				}
				// testing for variable winddirection (BECMG BECMG FM14 190V260 06010KT=)
				else if ( ereg("^([0-9]{3})V([0-9]{3})$", strPart,ref f) ) 
				{
					WindDirectionBegin = Convert.ToDouble(f[1]);
					WindDirectionEnd = Convert.ToDouble(f[2]);
				}
				// testing for visibilty
				else if( ereg("^([0-9]{4})([NS]?[EW]?)$", strPart,ref f) ) 
				{ 
					// Four digits give the visibility directly, except that 0000 is stored as 50
					// and 9999 as 10000.
					Visibility = Convert.ToDouble(f[1]);
					if(f[1] == "0000") 
					{ 
						Visibility = 50; 
					}
					else if( f[1] == "9999") 
					{ 
						Visibility = 10000; 
					}	
					else
						Visibility = Convert.ToDouble(f[1]); 
				}
				// testing for visibility if not FMT compliant
				else if( ereg("^[0-9]$", strPart)) 
				{
					// A lone digit is held as the whole-mile part and joined to the next token, so
					// "1" followed by "1/2SM" is read as one value.
					strWholeMiles = strPart;
				}
				else if( ereg("^M?(([0-9]?)[ ]?([0-9])(/?)([0-9]*))SM$", strWholeMiles + " " + strPart, ref f) ) 
				{ 
					double vis = 0;
					if(f[4] == "/")
					{
						// For example, "1 1/2SM" gives 1 + 1 / 2 = 1.5. "1/2SM" has no whole-mile
						// part, which counts as 0.
						vis = Convert.ToDouble("0" + f[2]) + Convert.ToDouble(f[3]) / Convert.ToDouble(f[5]);
					}
					else
					{
						vis = Convert.ToDouble(f[1]);
					}
					// The mile figure is divided by 0.00062, so 1.5 gives about 2419. An M prefix
					// is matched but ignored.
					Visibility = vis / 0.00062;
				}
				// Ceiling and visibility OK
				else if (strPart == "CAVOK" ) 
				{
					Visibility=10000;
					WeatherCondition="CAVOK";
				}
				// testing for runways
				else if( ereg("^R([0-9]{2})([RLC]?)/([MP]?)([0-9]{4})([DNU]?)V?(P?)([0-9]{4})?([DNU]?)$", strPart, ref f) ) 
				{
				}
				// testing for weather
				else if( ereg("^(VC)?(-|\\+)?(MI|PR|BC|DR|BL|SH|TS|FZ)?((DZ|RA|SN|SG|IC|PL|GR|GS|UP)+)?(BR|FG|FU|VA|DU|SA|HZ|PY)?(PO|SQ|FC|SS)?$", strPart, ref f) ) 
				{
					// Group 4 holds the whole run of precipitation codes and group 5 only the
					// first of them, so obscuration and other phenomena are groups 6 and 7. For
					// example, "-SHRA" gives intensity "-", descriptor "SH" and precipitation
					// "RA".
					WeatherProximity = f[1];
					WeatherIntensity = f[2];
					WeatherDescriptor = f[3];
					WeatherPrecipitation = f[4];
					WeatherObscuration = f[6];
					WeatherOther = f[7];
				}
				// testing for sky condition
				else if( strPart == "SKC" || strPart == "CLR" ) 
				{
					Clouds=strPart;
				}
				// testing for cloud height
				else if( ereg("^(VV|FEW|SCT|BKN|OVC)([0-9]{3}|///)(CB|TCU)?$", strPart,ref f) ) 
				{
					// A layer group such as "BKN020CB" keeps only the cover code "BKN". Each sky
					// token overwrites Clouds, so the last one wins.
					Clouds=f[1];
				}
				// testing for temperature and dew point
				else if( ereg("^(M?[0-9]{2})/(M?[0-9]{2})?$", strPart,ref f) ) { 
					// M stands for a minus sign: "M05/M10" gives -5 and -10. The dew point may be
					// missing, as in "12/".
					Temperature = Convert.ToDouble(f[1].Replace("M","-"));
					if (f[2] != "") {
						TemperatureDewPoint = Convert.ToDouble(f[2].Replace("M","-"));
					}
				}
						
				// testing for altimeter
				else if( ereg("A([0-9]{4})", strPart, ref f) ) 
				{
					// "A2992" gives 2992 / 100 × 33.8653 ≈ 1013.2, on the same scale as a Q group,
					// which is taken as is. Both patterns are unanchored, so they also match
					// inside longer tokens.
					Pressure = Convert.ToDouble(f[1])/100*33.86530748663102; 
				}
				else if( ereg("Q([0-9]{4})", strPart, ref f) ) 
				{ 
					Pressure = Convert.ToDouble(f[1]); 
				}
					
				// testing for temperature and dew point
				else if( ereg("^T([0-9]{4})([0-9]{4})", strPart, ref f) ) 
				{
					// Each four-digit field is a sign digit followed by tenths. The value is
					// divided by 10 and truncated, so "1123" gives 112, whose leading 1 is dropped
					// and negated to -12, while "0256" gives 25.
					string s = ((int)(Convert.ToDouble(f[1])/10.0)).ToString();
					if(f[1].StartsWith("1"))
					{
						Temperature = -Convert.ToDouble(s.Substring(1));
					}
					else
					{
						Temperature = Convert.ToDouble(s);
					}
					s = ((int)(Convert.ToDouble(f[2])/10.0)).ToString();
					if(f[2].StartsWith("1"))
					{
						TemperatureDewPoint = -Convert.ToDouble(s.Substring(1));
					}
					else
					{
						TemperatureDewPoint = Convert.ToDouble(s);
					}
				}
				// testing for temperature
				else if( ereg("^T([0-9]{4}$)", strPart, ref f) ) 
				{
					string s = ((int)(Convert.ToDouble(f[1])/10.0)).ToString();
					if(f[1].StartsWith("1"))
					{
						Temperature = -Convert.ToDouble(s.Substring(1));
					}
					else
					{
						Temperature = Convert.ToDouble(s);
					}
				}
					
				// testing for temperature UK extension
				else if( ereg("^1([0-9]{4}$)", strPart, ref f) ) 
				{
				}
					
				// testing for temperature UK extension
				else if( ereg("^2([0-9]{4}$)", strPart, ref f) ) 
				{
				}
					
				// testing for temperature UK extension
				else if( ereg("^4([0-9]{4})([0-9]{4})$", strPart, ref f) ) 
				{
				}
					
				else if( ereg("^P([0-9]{4})", strPart, ref f) ) 
				{
					// P0000 is stored as -1. Otherwise "P0012" gives 12 / 100 × 0.254 = 0.03048.
					if(f[1] == "0000")
						Precipitation = -1;
					else
						Precipitation = Convert.ToDouble(f[1])/100*0.254; 
				}
					
				else if( ereg("^6([0-9]{4})", strPart, ref f) ) 
				{
					if(f[1] == "0000")
					{}
				}
					
				else if( ereg("^7([0-9]{4})", strPart, ref f) ) 
				{
					if(f[1] == "0000")
					{}
				}
					
				else if( ereg("^4/([0-9]{3})", strPart, ref f) ) 
				{
					if(f[1] == "0000")
					{}
				}
				else 
				{
					this.Remarks = Remarks + " " + strPart;
				}
			} // loop through words

			// calculate humidity
			if(!double.IsNaN(Temperature) && !double.IsNaN(TemperatureDewPoint)) 
			{
				// Temperature 20 and dew point 10 give 1779.75 × -10 / (257.3 × 247.3) + 2 ≈
				// 1.720. Then 10^1.720 ≈ 52.5, which rounds half away from zero to 53.
				double fHumidity = Math.Pow(10, ((1779.75 * (TemperatureDewPoint-Temperature)) / ((237.3 + TemperatureDewPoint) * (237.3 + Temperature))) + 2);
				Humidity = Convert.ToDouble(decimal.Round(Convert.ToDecimal(fHumidity), 0, MidpointRounding.AwayFromZero));
			}

			// calculate wind chill, converting knots to km/h
			if(!double.IsNaN(Temperature) && Temperature <= 10 && !double.IsNaN(WindSpeed) && WindSpeed > 3 ) 
			{
				// Applied only at 10 degrees or below with more than 3 knots. For 0 degrees and 10
				// knots: 18.52 km/h, 18.52^0.16 ≈ 1.595, and 13.12 - 11.37 × 1.595 ≈ -5.02, which
				// rounds to -5.
				double ret = 13.12 + .6215*Temperature - 11.37*Math.Pow((WindSpeed*1.852),0.16) + .3965*Temperature*Math.Pow((WindSpeed*1.852),0.16);               
				TemperatureWindChill = Convert.ToDouble(decimal.Round(Convert.ToDecimal(ret), 0, MidpointRounding.AwayFromZero));
			}

			this.Valid = true;
		}
		// ----------------------------------------------------
		private static bool ereg (string pattern, string input_string, ref string[] strregs) {
			// Empty input returns false and leaves the array untouched. On a match the array is
			// rebuilt with the whole match at index 0 and each group's first capture after it,
			// using "" for groups that took no part, so callers test against "" rather than null.
			if (input_string == "") {
				return false;
			}
			if (!Regex.IsMatch(input_string, pattern, RegexOptions.IgnoreCase)) {
				return false;
			}
			Match m = Regex.Match(input_string, pattern, RegexOptions.IgnoreCase);
			strregs = new string[m.Groups.Count];
			for(var i = 0; i < m.Groups.Count; i++) {
				if(m.Groups[i].Captures.Count > 0) {
					strregs[i] = m.Groups[i].Captures[0].Value;
				} else {
					strregs[i] = "";
				}
			}
			return true;
		}
		private static bool ereg (string pattern, string input_string) {
			return Regex.IsMatch(input_string, pattern, RegexOptions.IgnoreCase);
		}		
		/// <summary>
		/// 0.5144 is metres per second per knot. For example, 10 MPS gives 19.44 kt, and 36 KMH
		/// gives the same. Any other unit returns -1.
		/// </summary>
		public double ConvertWindspeedToKnots(double val, string unit)
		{
			switch(unit)
			{
				case "KT": return val;
				case "MPS": return val / 0.5144;
				case "KMH": return val / 3.6 / 0.5144;
				case "MIH": return val / 1.1508 / 0.5114;
				default: return -1;
			}
		}
	} // Metar class
	// ----------------------------------------------------
} // namespace WindAlarm
