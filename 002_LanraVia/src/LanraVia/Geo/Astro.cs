using System;
using System.Linq;
using LanraVia.Localization;

namespace LanraVia.Geo
{
	// This module computes the time of sunrise, sunset, twilight, moonrise and moonset
	// from latitude and longitude information, together with the phase of the moon.

	public class Astro
	{
		/// <summary>
		/// Builds a header line and then nautical twilight (object 3), sun (2) and moon (1,
		/// followed by its phase line). whichTimeZone is in hours, positive east of UTC.
		/// </summary>
		public static string CalcSunMoon(double wlat, double wlon, DateTime whichDate, double whichTimeZone)
		{
			string s = null;
			DateTime riseTime = default(DateTime);
			DateTime setTime = default(DateTime);
			double MoonAge = 0;

			// Only positive offsets get an explicit "+"; negative values carry their own sign, and
			// zero prints as "UTC0.0".
			s = whichDate.ToString("ddd ") + whichDate.ToString("d") + ", UTC" + (whichTimeZone > 0.0 ? "+" : "") + whichTimeZone.ToString("0.0") + "\n";

			// sun (2)
			s = s + calc_rise_set(3, wlat, wlon, whichDate, whichTimeZone, ref riseTime, ref setTime, ref MoonAge) + "\n";

			// sun (1)
			s = s + calc_rise_set(2, wlat, wlon, whichDate, whichTimeZone, ref riseTime, ref setTime, ref MoonAge) + "\n";

			// moon
			s = s + calc_rise_set(1, wlat, wlon, whichDate, whichTimeZone, ref riseTime, ref setTime, ref MoonAge) + "\n";

			return s;
		}

		/// <summary>
		/// Scans the local day from 0 to 24 h in 2-hour windows. Each window fits a parabola
		/// through the sine of altitude at hour-1, hour and hour+1, less the horizon for iobj. iobj
		/// must be 1, 2 or 3, since it indexes horiz and, as iobj-1, the parts of TextSunMoon.
		/// </summary>
		private static string calc_rise_set(int iobj, double glat, double glong, DateTime whichDate, double zone, ref DateTime retTimeRise, ref DateTime retTimeSet, ref double retMoonAge)
		{
			string s = null;

			double[] horiz = new double[4];

			// declare variables

			int numday, month, year;
			double tz, latitude, longitude;
			double t0, hour;
			int iflag;

			double sglat, cglat;
			double rise, set;
			double rise1 = 0;
			double set1 = 0;

			double xe, ye, z1, z2;
			int nz;
			double sinh1, sinh2, sinh3;

			string[] arrayBody = AppResources.TextSunMoon.Split('|');

			year = whichDate.Year;
			month = whichDate.Month;
			numday = whichDate.Day;

			// reverse sign convention for longitude
			longitude = -glong;
			// Subtracting zone from 0h UT of the date gives local midnight as an MJD.
			tz = zone;
			// *** timezone is given in hours, converted to days
			tz = tz / 24.0;

			// replace MIDNIGHT with PREVIOUS 12 UT
			t0 = mjd(year, month, numday, 0.0) - tz;

			// define latitude
			latitude = glat;
			sglat = sn(latitude);
			cglat = cn(latitude);

			// define the standard horizon and some constants
			horiz[1] = sn(0.133333333333333);
			// Horizons in degrees are +0.133 for the moon, -0.833 for the sun and -12 for nautical
			// twilight; horiz[0] is unused.
			horiz[2] = sn(-0.833333333333334);
			horiz[3] = sn(-12.0);

			xe = 0;
			ye = 0;
			z1 = 0;
			z2 = 0;
			rise = 0;
			set = 0;

			// initial hour
			hour = 1.0;
			// iflag records whether the object is above its horizon at local midnight. It only
			// picks the "always above/below" text when no crossing is found.
			sinh1 = sinalt(iobj, t0, hour - 1.0, longitude, cglat, sglat) - horiz[iobj];
			if (sinh1 > 0)
			{
				iflag = 1;
			}
			else
				iflag = 0;

			// loop starts

			do
			{

				sinh1 = sinalt(iobj, t0, hour - 1.0, longitude, cglat, sglat) - horiz[iobj];
				sinh2 = sinalt(iobj, t0, hour, longitude, cglat, sglat) - horiz[iobj];
				sinh3 = sinalt(iobj, t0, hour + 1.0, longitude, cglat, sglat) - horiz[iobj];

				// loop increments
				xe = 0;
				ye = 0;
				z1 = 0;
				z2 = 0;
				nz = 0;

				// quad returns crossings as offsets in [-1, 1] hours from hour, and z1 holds the
				// single one when nz is 1.
				quad(ref sinh1, ref sinh2, ref sinh3, ref xe, ref ye, ref z1, ref z2, ref nz);
				switch (nz)
				{
					case 1:
						// With one crossing, starting below the horizon means a rise, otherwise a
						// set.
						if (sinh1 < 0.0)
						{
							rise = hour + z1;
							rise1 = 1.0;
						}
						else
						{
							set = hour + z1;
							set1 = 1.0;
						}
						break;
					case 2:
						// ye is the parabola's extreme. A negative minimum means the object sets
						// first (z1) and rises again (z2).
						if (ye < 0.0)
						{
							rise = hour + z2;
							set = hour + z1;
						}
						else
						{
							rise = hour + z1;
							set = hour + z2;
						}
						rise1 = 1.0;
						set1 = 1.0;
						break;
					case 0:
						break;
				}

				// shift to next interval
				sinh1 = sinh3;
				// hour runs 1, 3, ..., 23, so the windows cover 0 to 24 h. The loop ends at 25 or
				// once both a rise and a set have been found.
				hour = hour + 2.0;

			}

			// loop ends

			while (!(hour == 25.0 || rise1 * set1 == 1.0));

			s = arrayBody[iobj - 1] +":";
			if (rise1 == 1.0 || set1 == 1.0)
			{
				if (rise1 == 1.0)
				{
					// rise is in local hours, so rise/24 is a fraction of a day. Only the time of
					// day is printed; the base date has no meaning.
					retTimeRise = (new System.DateTime(1899, 12, 30, 23, 59, 59)).AddDays(rise / 24);
					s = s + "  " + retTimeRise.ToString("HH:mm");
				}
				else
				{
					retTimeRise = new DateTime();
					s += "  ---";
				}
				if (set1 == 1.0)
				{
					retTimeSet = new System.DateTime(1899, 12, 30, 23, 59, 59).AddDays(set / 24);
					s = s + "  " + retTimeSet.ToString("HH:mm");
				}
				else
				{
					s += "  ---";
				}

			}
			else
			{
				// With no crossing all day, the state at midnight holds for the whole day.
				switch (iflag)
				{
					case 1:
						switch (iobj)
						{
							case 1:
							case 2:
								s += "  always above horizon";
								break;
							case 3:
								s += "  always bright";
								break;
						}

						break;
					default:
						switch (iobj)
						{
							case 1:
							case 2:
								s += "  always below horizon";
								break;
							case 3:
								s += "  always dark";
								break;
						}

						break;
				}
			}

			if (iobj == 1)
			{
				// Moon age depends only on the date, not on zone or time of day.
				retMoonAge = moon_age(year, month, numday);

				double timet = 0.0;
				String state = null;
				String[] moonphases = AppResources.TextMoonPhases.Split('|');
				// Convert.ToInt32 rounds to the nearest day, halves to even. Between the named
				// days the text counts down to day 7, 14, 22 or 29, e.g. age 3.2 gives "3.8".
				// TextMoonPhases needs at least six '|' parts.
				int timeInt = Convert.ToInt32(retMoonAge);
				switch (timeInt)
				{
					case 0 :
					case 29 :
						state = moonphases[2];
						break;
					case 1 :
					case 2 :
					case 3 :
					case 4 :
					case 5 :
					case 6 :
						timet = 7 - retMoonAge;
						state = timet.ToString("0.0") + moonphases[3] + moonphases[4] + " " + moonphases[1];
						break;
					case 7 :
						state = moonphases[4] + moonphases[1];
						break;
					case 8 :
					case 9 :
					case 10 :
					case 11 :
					case 12 :
					case 13 :
						timet = 14 - retMoonAge;
						state = timet.ToString("0.0") + moonphases[3] + moonphases[5];
						break;
					case 14 :
						state = moonphases[5];
						break;
					case 15 :
					case 16 :
					case 17 :
					case 18 :
					case 19 :
					case 20 :
					case 21 :
						timet = 22 - retMoonAge;
						state = timet.ToString("0.0") + moonphases[3] + moonphases[4] + " " + moonphases[0];
						break;
					case 22 :
						state = moonphases[4] + moonphases[0];
						break;
					case 23 :
					case 24 :
					case 25 :
					case 26 :
					case 27 :
					case 28 :
						timet = 29 - retMoonAge;
						state = timet.ToString("0.0") + moonphases[3] + moonphases[2];
						break;
				}

				s = s + "\n" + state;
			}
			else
			{
				retMoonAge = 0;
			}
			return s;
		}

		// compute cosine from deg
		private static double cn(double x)
		{
			// 0.0174532925199433 is pi/180.
			return Math.Cos(x * 0.0174532925199433);
		}

		// computes fractional part of X
		private static double fpart(double x)
		{
			// x - floor(x): 2.75 gives 0.75, and -0.25 gives 0.75.
			return x - Math.Floor(x);
		}

		// computes integer part of X
		private static double ipart(double x)
		{
			// Truncates toward zero, e.g. -2.7 gives -2.
			return Math.Sign(x) * Math.Floor(Math.Abs(x));
		}

		// compute local mean sidereal time (stars!)
		private static double lmst(double mjd, double glong)
		{
			double lmst = 0;
			double a = 0;
			double t = 0;
			double u = 0;

			a = ipart(mjd);
			u = (mjd - a) * 24.0;
			// 51544.5 is the MJD of J2000.0. t is Julian centuries to 0h UT of the day, and u is
			// the hours since that 0h.
			t = (a - 51544.500000000) / 36525.0;

			lmst = 6.6973745580 + 1.0027379093 * u;
			lmst = lmst + (8640184.812866 + (0.093104 - 0.0000062 * t) *t) * t / 3600.0;

			// glong is positive west here, hence the subtraction; the result is in sidereal hours.
			return 24.0 * fpart((lmst -glong / 15.00) / 24.0);

		}
		// computes the M.J.D. from an dte (year,month,day) at ut=h (hours) mod 24
		private static double mjd(int y, int m, int d, double h)
		{
			double b = 0;
			double dte = 0;

			// dte packs the date as yyyymmdd for comparison with 15821004, the last
			// Julian-calendar day.
			dte = 10000.0 * y + 100.0 * m + d;
			// There is no year 0, so negative years shift by one.
			if (y < 0)
			{
				y++;
			}
			// January and February count as months 13 and 14 of the previous year, so the leap day
			// falls at the end of the year.
			if (m <= 2)
			{
				m += 12;
				y--;
			}

			if (dte <= 15821004.1)
			{
				b = -2 + (y + 4716) / 4 - 1179;
			}
			else
			{
				// These are integer divisions giving the Gregorian leap-day count.
				b = y / 400 - y / 100 + y / 4;
			}

			dte = 365.0 * y - 679004.0;

			// For example, mjd(2000, 1, 1, 12) = 50631 + 484 + 428 + 1 + 0.5 = 51544.5.
			return dte + b + ipart(30.6001 * (m + 1)) + d + h / 24.0;

		}

		// given the date and time, computes the RA and DEC of Moon.

		// inputs: t (fraction of julian century since J2000.0 (mjd-51544.5)/36525)

		// Input:  t - Moment for which translation is requested.
		// Outputs: ra - Variable to recieve right ascension in HOURS
		// dec - Variable to receive declination in DEGREES
		private static void moon(double t, ref double ra, ref double dec)
		{

			// Here and in sun the variable pi holds two pi, so revolutions from fpart become
			// radians.
			double pi, B, c, s;
			double lp, m, mm, d, f;
			double theta, v, w, l, b;
			double cb, sc, ss, sb;
			double a, bb, cc;

			// two pi
			pi = 6.283185307;

			// Arc seconds per radian: 206264.8062
			B = 206264.8062;

			// cosine and sine of the obliquity of the ecliptic
			c = 0.91748;
			s = 0.39778;

			// Mean longitude of moon
			lp = fpart(0.606433 + 1336.855225 * t);

			// Mean anomaly of the moon
			m = pi * fpart(0.374897 + 1325.552410 * t);

			// Mean anomaly of the sun
			mm = pi * fpart(0.993133 + 99.997361 * t);

			// Moon's mean elongation from the sun
			d = pi * fpart(0.827361 + 1236.853086 * t);

			// Mean distance from moon's ascending node
			f = pi * fpart(0.259086 + 1342.227825 * t);

			// Main term of the longitude of the moon

			l = 22640.0 * Math.Sin(m);
			// The terms are in arcseconds, and 1296000 arcseconds make one revolution.
			l = l - 4586.0 * Math.Sin(m - 2.0 * d);
			l = l + 2370.0 * Math.Sin(2.0 * d);
			l = l + 769.0 * Math.Sin(2.0 * m);
			l = l - 668.0 * Math.Sin(mm);
			l = l - 412.0 * Math.Sin(2.0 * f);
			l = l - 212.0 * Math.Sin(2.0 * m - 2.0 * d);
			l = l - 206.0 * Math.Sin(m + mm - 2.0 * d);
			l = l + 192.0 * Math.Sin(m + 2.0 * d);
			l = l - 165.0 * Math.Sin(mm - 2.0 * d);
			l = l - 125.0 * Math.Sin(d);
			l = l - 110.0 * Math.Sin(m + mm);
			l = l + 148.0 * Math.Sin(m - mm);
			l = l - 55.0 * Math.Sin(2.0 * f - 2.0 * d);

			// Latitude of the moon
			theta = f + (l + 412.0 * Math.Sin(2.0 * f) + 541.0 * Math.Sin(mm)) / B;

			v = f - 2.0 * d;
			w = -526.0 * Math.Sin(v) + 44.0 * Math.Sin(m + v)  - 31.0 * Math.Sin(v - m) - 23.0 *  Math.Sin(mm + v);
			w = w + 11.0 * Math.Sin(v - mm)  - 25.0 * Math.Sin(f - 2.0 * m)  + 21.0 * Math.Sin(f - m);

			// Longitude of the moon
			l = pi * fpart(lp + l / 1296000.0);

			// Latitude of the moon
			b = (18520.0 * Math.Sin(theta) + w) / B;

			cb = Math.Cos(b);
			sc = cb * Math.Cos(l);
			ss = cb * Math.Sin(l);
			sb = Math.Sin(b);

			// convert from longitude, latitude to ascension, declination
			a = c * ss - s * sb;
			bb = s * ss + c * sb;
			// cc is cos(dec) and never negative. a / (sc + cc) is the half-angle form, so 48/pi
			// times the arctangent gives RA from -12 to 12 hours, folded into 0-24 below.
			cc = Math.Sqrt(1 - bb * bb);
			// RA in HOURS and DEC in DEGREES
			dec = 360.0 / pi * Math.Atan(bb / cc);
			ra = 48.0 / pi * Math.Atan(a / (sc + cc));
			if (ra < 0.0)
			{
				ra = ra + 24.0;
			}
		}
		// solves a quadratic eqn. looking for zeroes
		private static void quad(ref double ym, ref double y0, ref double yp, ref double xe, ref double ye, ref double z1, ref double z2, ref int nz)
		{
			double a, b, c, dx;
			double w = 0;

			nz = 0;

			// The parabola y = b*x^2 + a*x + c passes through (-1, ym), (0, y0) and (1, yp). xe
			// and ye give its vertex and w its discriminant; only roots inside [-1, 1] are
			// counted.
			b = 0.5 * (ym + yp) - y0;
			a = 0.5 * (yp - ym);
			c = y0;
			xe = -a / (2.0 * b);
			ye = (b * xe + a) * xe + c;
			w = a * a - 4 * b * c;
			if (w > 0)
			{
				dx = 0.5 * Math.Sqrt(w) / Math.Abs(b);
				z1 = xe - dx;
				z2 = xe + dx;
				if (Math.Abs(z1) <= 1.0)
				{
					nz = nz + 1;
				}
				if (Math.Abs(z2) <= 1)
				{
					nz = nz + 1;
				}
				// If z1 lies left of the window, only z2 can be inside, so it moves to z1.
				if (z1 < -1)
				{
					z1 = z2;
				}
			}
		}

		// computes the sine of the altitude
		private static double sinalt(int iobj, double mjd0, double hour, double glong, double cphi, double sphi)
		{
			double ra = 0;
			double dec = 0;
			double t,tut;

			double tsid;

			ra = 0;
			dec = 0;

			// hour is hours after mjd0, and t is Julian centuries from J2000.0.
			tut = mjd0 + hour / 24.0;

			t = (tut - 51544.5) / 36525.0;

			if (iobj == 1)
			{
				moon(t, ref ra, ref dec);
			}
			else
			{
				sun(ref t, ref ra, ref dec);
			}

			tsid = lmst(tut, glong);

			// This is the sine of altitude from latitude, declination and the hour angle 15*(tsid
			// - ra) in degrees.
			return sphi * sn(dec) + cphi * cn(dec) * cn(15.0 * (tsid - ra));
		}

		// compute sin from deg
		private static double sn(double x)
		{
			return Math.Sin(x * 0.0174532925199433);
		}

		// compute solar RA and DEC

		// inputs: t (fraction of julian century since J2000.0 (mjd-51544.5)/36525)
		private static void sun(ref double t, ref double ra, ref double dec)
		{
			double pi, epsilon, s, m, ls;
			double h;
			double sh, ch, y, z, L;

			// two pi
			pi = 6.2831853070;

			// cosine and sine of the obliquity of the ecliptic
			epsilon = 0.91748;
			s = 0.39778;
			m = fpart(0.993133 + 99.997361 * t);

			m = pi * m;
			// m is the sun's mean anomaly in radians, and ls is the equation of centre in
			// arcseconds, giving ecliptic longitude h.
			ls = 6893.0 * Math.Sin(m) + 72.0 * Math.Sin(2.0 * m);
			//Longitude
			h = pi * fpart(0.7859453 + m / pi + (6191.2 * t + ls) / 1296000.0);
			sh = Math.Sin(h);
			ch = Math.Cos(h);
			y = epsilon * sh;
			z = s * sh;
			L = Math.Sqrt(1 - z * z);
			dec = 360.0 / pi * Math.Atan(z / L);
			// This uses the same half-angle form as moon, with L as cos(dec).
			ra = 48.0 / pi * Math.Atan(y / (ch + L));
			//Fold back into a value btw 0 and 24 hrs
			if (ra < 0.0)
			{
				ra = ra + 24.0;
			}
		}
		// computes the age of the moon in days
		private static double moon_age(int y, int m, int d)
		{
			double moon_age_result = 0;
			double YY = 0;
			double MM = 0;
			double K1 = 0;
			double K2 = 0;
			double K3 = 0;
			double JD = 0;
			double IP = 0;
			double NP = 0;

			// The year starts in March. MM is 0 for March and 10 or 11 for January or February of
			// year YY.
			YY = (y - Math.Floor((12 - m) / 10.0));
			MM = m + 9;
			if (MM >= 12.0)
			{
				MM = MM - 12.0;
			}

			K1 = Math.Floor(365.25 * (YY + 4712.0));
			K2 = Math.Floor(30.6 * MM + 0.5);
			K3 = Math.Floor(Math.Floor((YY / 100.0) + 49) * 0.75) - 38;

			// This is a Julian day number; above 2299160 the Gregorian correction K3 applies.
			JD = K1 + K2 + d + 59;
			if (JD > 2299160.0)
			{
				JD = JD - K3;
			}

			// 29.530588853 days is the mean synodic month. Age is 0 at JD 2451550.1, and the
			// result lies in [0, 29.53).
			NP = (JD - 2451550.1) / 29.530588853;
			IP = Fraction(NP);
			IP = IP * 29.53;
			moon_age_result = IP;
			return moon_age_result;
		}

		// computes the fraction of a number
		private static double Fraction(double V)
		{
			// Returns a fraction in [0, 1), e.g. -0.25 becomes 0.75.
			V = V - Math.Floor(V);
			if (V < 0)
			{
				V++;
			}
			return V;
		}

	}
}
